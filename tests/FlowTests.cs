using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class FlowTests : Game
{
	[Fact]
	public void J1_BootOpensMainMenu_ContinueOnlyWithSavegame()
	{
		Frames();
		PopupMainmenu menu = Popup<PopupMainmenu>();
		Assert.NotNull(menu);
		Assert.False(Panel_Nation_Code.Instance.gameObject.activeSelf);
		Assert.False(menu.ContinuePanel.activeSelf);

		File.WriteAllText(SavegameManager.SavegamePath, "<savegame/>");
		Loader.Instance.GoBackToMainMenu();
		Frames(2);
		Assert.True(Popup<PopupMainmenu>().ContinuePanel.activeSelf);
	}

	[Fact]
	public void J2_NewWorld_SlidersSetProvincesAndNations()
	{
		PopupNewGame popup = NewWorld(8, 0.1f);
		Assert.Equal(new[] { "64 Provinces", "6 Nations" }, new[] { popup.TxtSlider1.text, popup.TxtSlider2.text });
		Assert.Equal(64, WorldController.Instance.Provinces.Count);
		Assert.Equal(6, WorldController.Instance.Nations.Count);
		Assert.Contains(WorldController.Instance.Provinces, p => p.Terrain.Water);
		Assert.Equal(WorldController.Instance.MapmodeNationPicking, WorldController.Instance.CurrentMapmode);
		float bound = CameraBound();
		Assert.True(bound > 0f);

		popup.Slider1.value = 12;
		Frames();
		popup.Generate_Click();
		Settle();
		Assert.Equal("144 Provinces", popup.TxtSlider1.text);
		Assert.Equal(144, WorldController.Instance.Provinces.Count);
		Assert.Equal(14, WorldController.Instance.Nations.Count);
		Assert.True(CameraBound() > bound);
	}

	[Fact]
	public void J3_Scenario_DescriptionOrLiteRefusal()
	{
		Popup<PopupMainmenu>().NewScenario_Click();
		Frames(2);
		PopupNewGame popup = Popup<PopupNewGame>();
		ScenarioEntry[] entries = popup.ScenarioPanel.GetComponentsInChildren<ScenarioEntry>();
		Assert.Equal(new[] { "Three Islands", "Four Realms" }, entries.Select(e => e.Caption.text));

		popup.ScenarioEntry_Click(entries[0]);
		Settle();
		Assert.Equal("Three nations share a small sea. Cross it or stay home.", popup.TxtDescription.text);
		Assert.Equal(3, WorldController.Instance.Nations.Count);
		Assert.True(CameraBound() > 0f);

		popup.ScenarioEntry_Click(entries[1]);
		Settle();
		Assert.Equal("This scenario is not available in the Lite version of this game.", popup.TxtDescription.text);
		Assert.Equal(4, WorldController.Instance.Nations.Count);
		Click(Land(WorldController.Instance.Nations[0]));
		Assert.False(popup.PlayButton.interactable);
	}

	[Fact]
	public void J4_PickNation_WaterIgnored_ReclickDeselects()
	{
		PopupNewGame popup = NewWorld();
		Nation first = WorldController.Instance.Nations[0], second = WorldController.Instance.Nations[1];
		Click(WorldController.Instance.Provinces.First(p => p.Terrain.Water));
		Assert.False(popup.PlayButton.interactable);
		Assert.True(popup.InfoPanelPick.activeSelf);

		Click(Land(first));
		Assert.True(popup.PlayButton.interactable);
		Assert.Equal(first.Flag, popup.InfoPanelPickedImage.sprite);
		Click(Land(second));
		Assert.Equal(second.Flag, popup.InfoPanelPickedImage.sprite);
		Click(Land(second));
		Assert.False(popup.PlayButton.interactable);
		Assert.True(popup.InfoPanelPick.activeSelf);
	}

	[Fact]
	public void J5_Play_PlayerControlsNation_WinningConditions()
	{
		PopupNewGame popup = NewWorld();
		Nation nation = WorldController.Instance.Nations[1];
		Click(Land(nation));
		popup.Play_Click();
		Frames();
		PopupInfo info = Popup<PopupInfo>();
		Assert.Equal("Winning conditions", info.Title.text);
		Assert.Equal("The last nation that is left will win the game.", info.Content.text);
		Assert.Same(nation, Player.Instance.Controlling);
		Assert.False(nation.GetComponent<AIMain>().enabled);
		Assert.True(Panel_Nation_Code.Instance.gameObject.activeSelf);
		Assert.True(Panel_Mapmode_Code.Instance.gameObject.activeSelf);
		Assert.Equal("Round 0", Can_Game_UI_Code.Instance.Text_Round.text);
		Assert.Equal(WorldController.Instance.MapmodePolitical, WorldController.Instance.CurrentMapmode);
	}

	[Fact]
	public void J6_Back_ReturnsToMainMenu()
	{
		PopupNewGame popup = NewWorld();
		popup.Back_Click();
		Frames(2);
		Assert.NotNull(Popup<PopupMainmenu>());
		Assert.Null(Popup<PopupNewGame>());
		Assert.True(WorldController.Instance == null);
	}

	[Fact]
	public void J7_NextRound_RoundLabelFollows()
	{
		Play();
		NextRound();
		CloseInfos();
		Assert.Equal("Round 1", Can_Game_UI_Code.Instance.Text_Round.text);
		NextRound();
		CloseInfos();
		Assert.Equal("Round 2", Can_Game_UI_Code.Instance.Text_Round.text);
		Assert.True(Panel_Mapmode_Code.Instance.TurnButton.interactable);
	}

	[Fact]
	public void J8_SaveAndQuit_NoOnlyCloses_YesWritesSavegame()
	{
		Play();
		NextRound();
		CloseInfos();
		Can_Game_UI_Code.Instance.Btn_Exit_Click();
		Frames();
		PopupYesNo ask = Popup<PopupYesNo>();
		Assert.Equal("Save & quit", ask.Title.text);
		ask.Btn_No_Click();
		Frames();
		Assert.Null(Popup<PopupYesNo>());
		Assert.False(File.Exists(SavegameManager.SavegamePath));
		Assert.True(Panel_Nation_Code.Instance.gameObject.activeSelf);

		Can_Game_UI_Code.Instance.Btn_Exit_Click();
		Frames();
		Popup<PopupYesNo>().Btn_Yes_Click();
		Frames(2);
		Assert.Contains("round=\"1\"", File.ReadAllText(SavegameManager.SavegamePath));
		Assert.True(Popup<PopupMainmenu>().ContinuePanel.activeSelf);
		Assert.False(Panel_Nation_Code.Instance.gameObject.activeSelf);
	}

	[Fact]
	public void J9_Continue_LoadsTheSavedWorld()
	{
		Nation player = Play();
		player.Diplomacy.Send(WorldController.Instance.PrefabContractWar, WorldController.Instance.Nations[1]);
		for (int i = 0; i < 4; i++)
		{
			NextRound();
			CloseInfos();
		}
		string before = Snapshot();
		Assert.Contains("corps ", before);
		Assert.Contains("contract ", before);
		Can_Game_UI_Code.Instance.Btn_Exit_Click();
		Frames();
		Popup<PopupYesNo>().Btn_Yes_Click();
		Frames(2);

		Scene.Build(DataPath); // the game is started again
		Frames();
		Assert.Equal(0f, CameraBound());
		Popup<PopupMainmenu>().Continue_Click();
		Frames();
		Assert.Equal(before, Snapshot());
		Assert.True(CameraBound() > 0f);
		Assert.Equal(player.GetComponent<UIDContainer>().UID, Player.Instance.Controlling.GetComponent<UIDContainer>().UID);
		Assert.Equal("Round 4", Can_Game_UI_Code.Instance.Text_Round.text);
		NextRound();
	}

	/// <summary>The round, nations, province owners, corps and contracts, by UID.</summary>
	static string Snapshot()
	{
		WorldController wc = WorldController.Instance;
		Func<Component, string> uid = c => c == null ? "-" : c.GetComponent<UIDContainer>().UID;
		return string.Join("\n", new[] { "round " + wc.Round }
			.Concat(wc.Nations.Select(n => "nation " + uid(n) + " " + n.NationColor))
			.Concat(wc.Provinces.Select(p => "province " + uid(p) + " " + uid(p.OwnedBy) + " " + uid(p.ControlledBy) + " " + p.Terrain.Name))
			.Concat(wc.CorpsList.Select(c => "corps " + uid(c) + " " + uid(c.OwnedBy) + " " + uid(c.GetPlace()) + " " + c.Divisions.Count))
			.Concat(wc.GetAllContracts().Where(c => c.Members.Count > 1).Select(c => "contract " + c.ContractName + " " + string.Join(",", c.Members.Select(uid).OrderBy(s => s))))
			.OrderBy(s => s));
	}

	[Fact]
	public void J10_Surrender_StatsThenMainMenu()
	{
		Play();
		Can_Game_UI_Code.Instance.Btn_Surr_Click();
		Frames();
		Assert.Equal("Surrender", Popup<PopupYesNo>().Title.text);
		Popup<PopupYesNo>().Btn_Yes_Click();
		Frames();
		PopupStats stats = Popup<PopupStats>();
		Assert.NotNull(stats);
		stats.Ok_Click();
		Frames(2);
		Assert.NotNull(Popup<PopupMainmenu>());
		Assert.False(Popup<PopupMainmenu>().ContinuePanel.activeSelf);
		Assert.True(WorldController.Instance == null);
	}

	[Fact]
	public void J11_GameEnd_VictoryAndDefeat()
	{
		Nation player = Play();
		foreach (Province p in WorldController.Instance.Provinces.Where(p => p.OwnedBy != null))
			Give(p, player);
		Panel_Mapmode_Code.Instance.Btn_Turn_Click();
		Settle();
		PopupInfo end = Popup<PopupInfo>();
		Assert.Equal(new[] { "Game has ended", "Congratulations!\n\nYou gained world domination!" }, new[] { end.Title.text, end.Content.text });
		end.Ok_Click();
		Frames();
		Popup<PopupStats>().Ok_Click();
		Frames(2);
		Assert.NotNull(Popup<PopupMainmenu>());

		player = Play();
		foreach (Province p in WorldController.Instance.GetOwnedProvinces(player))
			Give(p, WorldController.Instance.Nations[1]);
		Panel_Mapmode_Code.Instance.Btn_Turn_Click();
		Settle();
		end = Popup<PopupInfo>();
		Assert.Equal("Your nation got exterminated.\n\nGame over.", end.Content.text);
		end.Ok_Click();
		Frames();
		Assert.NotNull(Popup<PopupStats>());
	}

	static void Give(Province province, Nation nation)
	{
		WorldController.Instance.SetProvinceOwner(province, nation);
		WorldController.Instance.SetProvinceController(province, nation);
	}

	[Fact]
	public void J12_Statistics_OwnRowShown_OthersHidden_RankedByRating()
	{
		Nation player = Play();
		NextRound();
		CloseInfos();
		Can_Game_UI_Code.Instance.Btn_Stats_Click();
		Frames();
		PopupStats stats = Popup<PopupStats>();
		StatisticEntry[] rows = stats.ScrollRectObj.GetComponentsInChildren<StatisticEntry>().Where(e => e.LabelPlace.text != "Rank").ToArray();
		Assert.Equal(WorldController.Instance.Nations.Count, rows.Length);
		StatisticEntry own = rows.Single(e => e.LinkedNation == player);
		Assert.NotEqual("?", own.LabelPoints.text);
		Assert.All(rows.Where(e => e != own), e => Assert.Equal("?", e.LabelPoints.text));
		Assert.Equal(Enumerable.Range(1, rows.Length).Select(i => i + "."), rows.OrderByDescending(e => e.Rating).Select(e => e.LabelPlace.text));

		Assert.Equal(new[] { "?", "?", "?" }, Columns(rows.First(e => e != own)).Take(3));

		stats.Territory_Click(stats.BtnTerritory);
		Frames();
		int owned = WorldController.Instance.CountOwnedProvinces(player);
		Assert.Equal(new[] { owned.ToString(), owned.ToString() }, Columns(own));
		Assert.Equal(owned.ToString("0.0"), own.LabelPoints.text);
	}

	static IEnumerable<string> Columns(StatisticEntry entry)
	{
		return entry.PrefabColumn.transform.parent.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text);
	}

	/// <summary>How far the main camera may scroll from the map's centre (set by CamTouchScrolling.DetectBounds).</summary>
	static float CameraBound()
	{
		CamTouchScrolling scrolling = MainCamera.Instance.GetComponent<CamTouchScrolling>();
		return (float)typeof(CamTouchScrolling).GetField("MaxDistanceFromCenter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(scrolling);
	}
}
