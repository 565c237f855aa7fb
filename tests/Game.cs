using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test boots the start's scene (data folder in a fresh temp folder, Random seeded) and plays
/// it as a player would: a click is a call of the handler the scene's button calls.
/// </summary>
public abstract class Game : IDisposable
{
	/// <summary>
	/// xUnit creates a new instance for each test, so every test gets its own empty data folder.
	/// </summary>
	protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));

	protected Game()
	{
		Directory.CreateDirectory(DataPath);
		// A fixed seed makes the generated maps repeat, and the counts asserted in the tests
		// depend on it.
		UnityEngine.Random.InitState(7);
		Scene.Build(DataPath);
		// One frame is run so that the main menu exists before the test starts.
		PlayerLoop.Frame();
	}

	public void Dispose()
	{
		PlayerLoop.Reset();
		Directory.Delete(DataPath, true);
	}

	protected static void Frames(int n = 1)
	{
		for (int i = 0; i < n; i++)
			PlayerLoop.Frame();
	}

	/// <summary>Runs frames until the loading popup is gone (the coroutine behind it has ended).</summary>
	protected static void Settle()
	{
		// At least two frames are run, because the loading popup may appear a frame late. It gives
		// up after 100 frames.
		for (int i = 0; i < 100 && (i < 2 || PopupLoading.Instance != null); i++)
			PlayerLoop.Frame();
		Assert.True(PopupLoading.Instance == null, "still loading");
	}

	protected static T Popup<T>() where T : PopupGeneral
	{
		// LastOrDefault returns the most recently opened popup of that type, or null if none is
		// open.
		return Can_Popups_Code.Instance.ActivePopups.OfType<T>().LastOrDefault();
	}

	protected static List<string> Texts(Component c)
	{
		return c.GetComponentsInChildren<UnityEngine.UI.Text>(true).Select(t => t.text).ToList();
	}

	/// <summary>Closes every info popup with Ok, as the player would.</summary>
	protected static void CloseInfos()
	{
		// Closing one info popup can reveal another, so this loops until none is left.
		while (Popup<PopupInfo>() != null)
		{
			Popup<PopupInfo>().Ok_Click();
			Frames();
		}
	}

	/// <summary>Main menu -> New game -> sliders -> Generate: a random world in the preview.</summary>
	protected static PopupNewGame NewWorld(int size = 6, float nationsPerProvince = 0.1f)
	{
		Popup<PopupMainmenu>().NewGame_Click();
		Frames();
		PopupNewGame popup = Popup<PopupNewGame>();
		popup.Slider1.value = size;
		popup.Slider2.value = nationsPerProvince;
		Frames();
		popup.Generate_Click();
		Settle();
		return popup;
	}

	/// <summary>A map click, as ProvinceMouseController passes it to the current map mode.</summary>
	protected static void Click(Province province)
	{
		WorldController.Instance.CurrentMapmode.GetComponent<Mapmode>().OnProvinceClick(province);
		Frames();
	}

	protected static Province Land(Nation nation)
	{
		// The leftmost province, so the choice is repeatable. First throws if the nation owns
		// nothing.
		return WorldController.Instance.GetOwnedProvinces_Internal(nation).OrderBy(p => p.transform.position.x).First();
	}

	/// <summary>A new random world, the first nation picked and played; the winning conditions closed.</summary>
	protected static Nation Play(int size = 6, float nationsPerProvince = 0.1f)
	{
		PopupNewGame popup = NewWorld(size, nationsPerProvince);
		Nation nation = WorldController.Instance.Nations[0];
		Click(Land(nation));
		popup.Play_Click();
		Frames();
		CloseInfos();
		return nation;
	}

	/// <summary>The turn button, then frames until the round is done.</summary>
	protected static void NextRound()
	{
		int round = WorldController.Instance.Round;
		Panel_Mapmode_Code.Instance.Btn_Turn_Click();
		Settle();
		// Exactly one round must have passed.
		Assert.Equal(round + 1, WorldController.Instance.Round);
	}
}
