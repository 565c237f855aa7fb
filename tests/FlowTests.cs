using System.IO;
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
}
