/*
 * Tests the game's user flows by calling UI click handlers directly: main menu, world generation,
 * scenarios, nation picking, play, rounds, save and continue, surrender, game end, statistics, map
 * modes, panels, news, tooltips, debug control and exit. Most steps call a handler and then
 * advance frames before asserting, so the popups and panels have their effects in place when
 * checked. Tests share state through the singleton Instance objects and through the savegame file
 * at SavegamePath, which decides whether the main menu offers Continue. The helpers at the end
 * give provinces to nations, reduce the world to sorted text for comparison across a save and
 * load, and read the camera's scroll limit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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
		Assert.False(Can_Game_UI_Code.Instance.BtnTakeControl.gameObject.activeSelf);

		// A savegame file with minimal content is what the second half adds, so its presence alone
		// is what must make the Continue panel appear after returning to the menu.
		File.WriteAllText(SavegameManager.SavegamePath, "<savegame/>");
		Loader.Instance.GoBackToMainMenu();
		Frames(2);
		Assert.True(Popup<PopupMainmenu>().ContinuePanel.activeSelf);
	}

	[Fact]
	public void J2_NewWorld_SlidersSetProvincesAndNations()
	{
		// Slider value 8 gives 8 × 8 = 64 provinces, and 12 below gives 144, so the province count
		// is the square of the first slider.
		PopupNewGame popup = NewWorld(8, 0.1f);
		Assert.Equal(new[] { "64 Provinces", "6 Nations" }, new[] { popup.TxtSlider1.text, popup.TxtSlider2.text });
		Assert.Equal(64, WorldController.Instance.Provinces.Count);
		Assert.Equal(6, WorldController.Instance.Nations.Count);
		Assert.Contains(WorldController.Instance.Provinces, p => p.Terrain.Water);
		Assert.Equal(WorldController.Instance.MapmodeNationPicking, WorldController.Instance.CurrentMapmode);
		// The bound for the small map is kept so that regenerating with more provinces can be
		// shown to widen how far the camera may scroll.
		float bound = CameraBound();
		Assert.True(bound > 0f);

		popup.Slider1.value = 12;
		// A frame passes after moving the slider so its label and value are in place before
		// Generate_Click reads them.
		Frames();
		popup.Generate_Click();
		Settle();
		Assert.Equal("144 Provinces", popup.TxtSlider1.text);
		Assert.Equal(144, WorldController.Instance.Provinces.Count);
		Assert.Equal(14, WorldController.Instance.Nations.Count);
		// Distinct names are sorted alphabetically, so the expected array is in alphabetical order
		// and all five terrain types must appear at 144 provinces.
		Assert.Equal(new[] { "Desert", "Forest", "Mountains", "Plane", "Water" }, WorldController.Instance.Provinces.Select(p => p.Terrain.Name).Distinct().OrderBy(n => n));
		Assert.Contains(WorldController.Instance.Provinces, p => p.ResourceMetal.ProductionPerRound > 0);
		Assert.True(CameraBound() > bound);
	}

	[Fact]
	public void J3_Scenario_DescriptionOrLiteRefusal()
	{
		Popup<PopupMainmenu>().NewScenario_Click();
		Frames(2);
		PopupNewGame popup = Popup<PopupNewGame>();
		ScenarioEntry[] entries = popup.ScenarioPanel.GetComponentsInChildren<ScenarioEntry>();
		// Scenario entries are compared in the order they appear under the panel, so the first
		// entry must be the three-nation scenario used next.
		Assert.Equal(new[] { "Three Islands", "Four Realms" }, entries.Select(e => e.Caption.text));

		popup.ScenarioEntry_Click(entries[0]);
		Settle();
		Assert.Equal("Three nations share a small sea. Cross it or stay home.", popup.TxtDescription.text);
		Assert.Equal(3, WorldController.Instance.Nations.Count);
		Assert.Contains(WorldController.Instance.Provinces, p => p.Terrain.Mountains); // from the terrain map
		Assert.Contains(WorldController.Instance.Provinces, p => p.Terrain.Desert);
		Assert.True(CameraBound() > 0f);

		// The second scenario still loads its world (four nations) while its description refuses
		// it in the Lite version.
		popup.ScenarioEntry_Click(entries[1]);
		Settle();
		Assert.Equal("This scenario is not available in the Lite version of this game.", popup.TxtDescription.text);
		Assert.Equal(4, WorldController.Instance.Nations.Count);
		// Even with a nation picked, the refused scenario must keep Play disabled.
		Click(Land(WorldController.Instance.Nations[0]));
		Assert.False(popup.PlayButton.interactable);
	}

	[Fact]
	public void CompressMap_AddsEachCivilStructureLevelOnce_AlsoInMountains()
	{
		NewWorld();
		// Finds the neighbour whose x differs from p's by dx (within 0.01) and whose y is lower;
		// with dx of +0.25 and -0.25 this yields the two provinces below p on each side.
		Province Below(Province p, float dx) => p.Neighbours.FirstOrDefault(n => Mathf.Abs(n.transform.position.x - p.transform.position.x - dx) < 0.01f && n.transform.position.y < p.transform.position.y);
		// The first province with a neighbour below on both sides gives three touching provinces
		// to merge.
		Province one = WorldController.Instance.Provinces.First(p => Below(p, 0.25f) != null && Below(p, -0.25f) != null);
		Province[] three = { one, Below(one, 0.25f), Below(one, -0.25f) };
		foreach (Province p in three)
		{
			// All three become mountains, belong to the first nation and carry civil structure
			// level 1 before compressing.
			WorldGenerator.Instance.CreateTerrainType(WorldGenerator.Instance.TerrainMountainsPrefab, p);
			Give(p, WorldController.Instance.Nations[0]);
			p.EnhancementCS.Level = 1;
		}
		// After compressing the three at scale level 1 exactly one of them has ScaleLevel 1,
		// otherwise Single throws; its level must be 1 + 1 + 1 = 3, each merged level counted
		// once, mountains included.
		WorldGenerator.Instance.CompressMap(three, 1);
		Assert.Equal(3, three.Single(p => p.ScaleLevel == 1).EnhancementCS.Level);
	}

	[Fact]
	public void J4_PickNation_WaterIgnored_ReclickDeselects()
	{
		PopupNewGame popup = NewWorld();
		Nation first = WorldController.Instance.Nations[0], second = WorldController.Instance.Nations[1];
		// A water province has no nation, so clicking it must leave Play disabled and the pick
		// hint visible.
		Click(WorldController.Instance.Provinces.First(p => p.Terrain.Water));
		Assert.False(popup.PlayButton.interactable);
		Assert.True(popup.InfoPanelPick.activeSelf);

		Click(Land(first));
		Assert.True(popup.PlayButton.interactable);
		Assert.Equal(first.Flag, popup.InfoPanelPickedImage.sprite);
		// Clicking another nation switches the pick, and clicking the same nation again clears it.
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
		// Play_Click hands the clicked nation to the player, turns off its AIMain and switches to
		// the political map at round 0.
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
		// Uses == rather than Assert.Null because UnityEngine.Object overloads == so a destroyed
		// object compares equal to null, which Assert.Null would not see.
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
		// After two rounds the turn button must be usable again, so the round flow hands control
		// back to the player.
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
		// Answering No only closes the question: no savegame is written and the game panel stays
		// active.
		ask.Btn_No_Click();
		Frames();
		Assert.Null(Popup<PopupYesNo>());
		Assert.False(File.Exists(SavegameManager.SavegamePath));
		Assert.True(Panel_Nation_Code.Instance.gameObject.activeSelf);

		Can_Game_UI_Code.Instance.Btn_Exit_Click();
		Frames();
		Popup<PopupYesNo>().Btn_Yes_Click();
		Frames(2);
		// One round was played before saving, so the file records round="1".
		Assert.Contains("round=\"1\"", File.ReadAllText(SavegameManager.SavegamePath));
		Assert.True(Popup<PopupMainmenu>().ContinuePanel.activeSelf);
		Assert.False(Panel_Nation_Code.Instance.gameObject.activeSelf);
	}

	[Fact]
	public void J8_Save_WritesToTheGivenPath()
	{
		Play();
		string slot = Path.Combine(DataPath, "slot2.xml");
		// CreateSavegame writes to the path passed in, and the default savegame path stays without
		// a file.
		SavegameManager.Instance.CreateSavegame(slot);
		Assert.Contains("<savegame>", File.ReadAllText(slot));
		Assert.False(File.Exists(SavegameManager.SavegamePath));
	}

	[Fact]
	public void J9_Continue_LoadsTheSavedWorld()
	{
		Nation player = Play();
		Nation enemy = WorldController.Instance.Nations[1];
		// A war contract and four rounds give the snapshot corps and contract lines, asserted
		// below so the comparison after loading covers them.
		player.Diplomacy.Send(WorldController.Instance.PrefabContractWar, enemy);
		for (int i = 0; i < 4; i++)
		{
			NextRound();
			CloseInfos();
		}
		WorldController.Instance.SetProvinceController(Land(player), enemy); // the enemy holds our only province
		string before = Snapshot();
		Assert.Contains("corps ", before);
		Assert.Contains("contract ", before);
		Can_Game_UI_Code.Instance.Btn_Exit_Click();
		Frames();
		Popup<PopupYesNo>().Btn_Yes_Click();
		Frames(2);

		// Rebuilding the scene from DataPath starts the game afresh, so the camera bound is 0
		// until a world is loaded again.
		Scene.Build(DataPath); // the game is started again
		Frames();
		Assert.Equal(0f, CameraBound());
		Popup<PopupMainmenu>().Continue_Click();
		Frames();
		// Objects after loading are new instances, so equality is checked through the snapshot
		// text and UIDs rather than object identity.
		Assert.Equal(before, Snapshot());
		Assert.True(CameraBound() > 0f);
		Assert.Equal(player.GetComponent<UIDContainer>().UID, Player.Instance.Controlling.GetComponent<UIDContainer>().UID);
		Assert.Equal("Round 4", Can_Game_UI_Code.Instance.Text_Round.text);
		// A further round after loading must run on the restored world.
		NextRound();
	}

	[Fact]
	public void J9_Continue_SavedUnderACommaDecimalLocale()
	{
		Play();
		// Province positions are joined into one string so any change in placement after loading
		// shows up in a single comparison.
		Func<string> positions = () => string.Join(" ", WorldController.Instance.Provinces.Select(p => p.transform.position));
		string before = Snapshot(), places = positions();
		CultureInfo culture = CultureInfo.CurrentCulture;
		// de-DE writes decimals with a comma, so the savegame is written under that culture and
		// must still load to the same world.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			Can_Game_UI_Code.Instance.Btn_Exit_Click();
			Frames();
			Popup<PopupYesNo>().Btn_Yes_Click();
			Frames(2);
		}
		finally
		{
			// The original culture is restored in finally so loading below, and later tests, run
			// under it even if saving throws.
			CultureInfo.CurrentCulture = culture;
		}

		Scene.Build(DataPath);
		Frames();
		Popup<PopupMainmenu>().Continue_Click();
		Frames();
		Assert.Equal(before, Snapshot()); // with the nations' colours
		Assert.Equal(places, positions());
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
		// After surrender no statistics row is hidden with "?", so every nation's rating is shown.
		Assert.DoesNotContain("?", stats.ScrollRectObj.GetComponentsInChildren<StatisticEntry>().Select(e => e.LabelPoints.text));
		stats.Ok_Click();
		Frames(2);
		Assert.NotNull(Popup<PopupMainmenu>());
		// Surrender leaves nothing to continue, so the menu offers no Continue panel.
		Assert.False(Popup<PopupMainmenu>().ContinuePanel.activeSelf);
		Assert.True(WorldController.Instance == null);
	}

	[Fact]
	public void J11_GameEnd_VictoryAndDefeat()
	{
		Nation player = Play();
		// Every owned province goes to the player, leaving one nation, so the next turn ends the
		// game in victory.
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
		// The player loses every province to the second nation, so the next turn ends the game in
		// defeat and the statistics follow the end popup.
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

	[Fact]
	public void J12_Statistics_OwnRowShown_OthersHidden_RankedByRating()
	{
		Nation player = Play();
		NextRound();
		CloseInfos();
		Can_Game_UI_Code.Instance.Btn_Stats_Click();
		Frames();
		PopupStats stats = Popup<PopupStats>();
		// On screen: the title row first, above the list, then the nations by rank.
		StatisticEntry title = stats.GetComponentsInChildren<StatisticEntry>().First();
		Assert.Equal(new[] { "Rank", "Rating" }, new[] { title.LabelPlace.text, title.LabelPoints.text });
		StatisticEntry[] rows = stats.ScrollRectObj.GetComponentsInChildren<StatisticEntry>();
		// Rows inside the scroll rect equal all entries after the first, so the title row sits
		// outside the list and the list holds one row per nation.
		Assert.Equal(stats.GetComponentsInChildren<StatisticEntry>().Skip(1), rows);
		Assert.Equal(WorldController.Instance.Nations.Count, rows.Length);
		StatisticEntry own = rows.Single(e => e.LinkedNation == player);
		Assert.NotEqual("?", own.LabelPoints.text);
		Assert.All(rows.Where(e => e != own), e => Assert.Equal("?", e.LabelPoints.text));
		Assert.Equal(Enumerable.Range(1, rows.Length).Select(i => i + "."), rows.Select(e => e.LabelPlace.text));
		// OrderByDescending is stable, so this holds only if the rows are already sorted by
		// Rating, highest first.
		Assert.Equal(rows.OrderByDescending(e => e.Rating), rows);

		// A hidden row shows "?" in its first three columns as well as in its rating.
		Assert.Equal(new[] { "?", "?", "?" }, Columns(rows.First(e => e != own)).Take(3));

		// Each tab button switches the title columns: military has three, economy two.
		stats.Military_Click(stats.BtnMilitary);
		Frames();
		Assert.Equal(new[] { "Infantry", "Vehicles", "Divisions" }, Columns(title));
		stats.Eco_Click(stats.BtnEco);
		Frames();
		Assert.Equal(new[] { "Resources", "Industry" }, Columns(title));
		stats.Territory_Click(stats.BtnTerritory);
		Frames();
		int owned = WorldController.Instance.CountOwnedProvinces(player);
		// On the territory tab the own row shows the owned count in both columns and as rating
		// with one decimal, for example 7 provinces giving "7.0".
		Assert.Equal(new[] { owned.ToString(), owned.ToString() }, Columns(own));
		Assert.Equal(owned.ToString("0.0"), own.LabelPoints.text);
	}

	[Fact]
	public void J13_MapModes_DiplomacyColours_EcoView_FogOfWar()
	{
		Nation player = Play();
		Nation enemy = WorldController.Instance.Nations[1];
		player.Diplomacy.Send(WorldController.Instance.PrefabContractWar, enemy);
		// A round after declaring war makes fog appear on some provinces, never on the player's
		// own.
		NextRound();
		CloseInfos();
		Province own = Land(player), theirs = Land(enemy);
		Assert.False(own.Fogged);
		Assert.Contains(WorldController.Instance.Provinces, p => p.Fogged);

		Panel_Mapmode_Code.Instance.Btn_DiplomacyMap_Click();
		// With the diplomacy map on, clicking the own province colours it green and the enemy at
		// war red.
		Click(own);
		Assert.Equal(new Color(0, 0.75f, 0), own.GetColor());
		Assert.Equal(new Color(0.75f, 0, 0), theirs.GetColor());

		Province rich = WorldController.Instance.Provinces.First(p => !p.Terrain.Water && p.ResourceMetal.ProductionPerRound > 0);
		Panel_Mapmode_Code.Instance.Btn_ResourcesMap_Click();
		Assert.True(rich.ResourceMetal.GetComponent<SpriteRenderer>().enabled);
		// The resources map button toggles: a second click hides the metal sprites again.
		Panel_Mapmode_Code.Instance.Btn_ResourcesMap_Click();
		Assert.False(rich.ResourceMetal.GetComponent<SpriteRenderer>().enabled);

		Panel_Mapmode_Code.Instance.Btn_PoliticalMap_Click();
		Assert.Equal(WorldController.Instance.MapmodePolitical, WorldController.Instance.CurrentMapmode);
		Assert.Equal(player.NationColor, own.GetColor());
	}

	[Fact]
	public void J14_ProvinceInfo_OwnAndForeign_ReclickAndWaterHide()
	{
		Nation player = Play();
		Province own = Land(player), foreign = Land(WorldController.Instance.Nations[2]);
		Click(own);
		Panel_Province_Code panel = Panel_Province_Code.Instance;
		Assert.True(panel.gameObject.activeInHierarchy);
		Assert.Equal(player.Flag, panel.BtnNation.GetComponent<UnityEngine.UI.Image>().sprite);
		Assert.Equal(own.Terrain.Name, Panel_Sidemenu_Code.Instance.TerrainTypeTxt.text);
		// The metal rate is shown with two decimals, and the oil amount with two decimals in
		// brackets.
		Assert.Equal(own.ResourceMetal.ProductionPerRound.ToString("0.00"), panel.Text_Res_Metal_Rate.text);
		Assert.Equal("(" + own.ResourceOil.Amount.ToString("0.00") + ")", panel.Text_Res_Oil_Amount.text);
		Assert.True(panel.BtnBuildStructure.transform.parent.gameObject.activeSelf);

		Click(foreign);
		Assert.Equal(WorldController.Instance.Nations[2].Flag, panel.BtnNation.GetComponent<UnityEngine.UI.Image>().sprite);
		// Build controls are shown for the player's own provinces only.
		Assert.False(panel.BtnBuildStructure.transform.parent.gameObject.activeSelf);
		// Clicking the shown province again closes the side menu.
		Click(foreign);
		Assert.False(Panel_Sidemenu_Code.Instance.gameObject.activeSelf);

		Click(own);
		// Clicking water also closes the side menu opened for the own province.
		Click(WorldController.Instance.Provinces.First(p => p.Terrain.Water));
		Assert.False(Panel_Sidemenu_Code.Instance.gameObject.activeSelf);
	}

	[Fact]
	public void J15_ControlMenu_WarnsOfIndustryAndResearch()
	{
		Nation player = Play();
		Can_Game_UI_Code.Instance.Btn_Menu_Click();
		Panel_Controlmenu menu = Panel_Controlmenu.Instance;
		Assert.True(menu.gameObject.activeSelf);
		// With nothing built and nothing researched neither warning is shown.
		Assert.False(menu.WarnIconIndustry.gameObject.activeSelf || menu.WarnIconResearch.gameObject.activeSelf);
		Can_Game_UI_Code.Instance.Btn_Menu_Click();
		Assert.False(menu.gameObject.activeSelf);

		Division tanks = player.Production.BuildableDivisions.Single(d => d.GetComponent<Division>().DivisionName == "Heavy Tanks").GetComponent<Division>();
		// Two heavy tank divisions and two active techs must bring up both the industry and
		// research warnings when the menu opens again.
		player.Production.BuildDivision(tanks);
		player.Production.BuildDivision(tanks);
		player.Research.GetTech<TechVehicles>().Active = true;
		player.Research.GetTech<TechICBM>().Active = true;
		Can_Game_UI_Code.Instance.Btn_Menu_Click();
		Assert.True(menu.WarnIconIndustry.gameObject.activeSelf && menu.WarnIconResearch.gameObject.activeSelf);
	}

	[Fact]
	public void J16_Tutorial_HiddenForGood()
	{
		Nation player = Play();
		player.Research.GetTech<TechVehicles>().Active = true; // 2 + 1.5 + 1.5: the 5 money the player has
		player.Research.GetTech<TechInfantry>().Active = true;
		player.Research.GetTech<TechOffensive>().Active = true;
		// Three rounds pass before the tutorial advice appears.
		for (int round = 1; round <= 3; round++) // a tutorial waits three rounds
		{
			NextRound();
			CloseInfos();
		}
		PopupAdvice advice = Popup<PopupAdvice>();
		Assert.Equal(new[] { "Tutorial", "We have no money. Put industry points into the civil economy." }, new[] { advice.Title.text, advice.Content.text });
		// Ticking the hide toggle before Ok must stop this tutorial for good.
		advice.ToggleHide.isOn = true;
		advice.Ok_Click();
		Frames();

		for (int round = 4; round <= 6; round++) // round 5: a tip; round 6: the tutorial again, were it not hidden
		{
			NextRound();
			CloseInfos();
			PopupAdvice shown = Popup<PopupAdvice>();
			// Only round 5 shows an advice popup; rounds 4 and 6 show none, so the hidden tutorial
			// does not return.
			Assert.Equal(round == 5 ? "Did you know..." : null, shown?.Title.text);
			shown?.Ok_Click();
			Frames();
		}
		Can_Game_UI_Code.Instance.Btn_Exit_Click();
		Frames();
		Popup<PopupYesNo>().Btn_Yes_Click();
		// The file is read without advancing frames, so the save must be written within
		// Btn_Yes_Click; the hidden tutorial is stored with hide="True".
		Assert.Contains("hide=\"True\" id=\"industry1\"", File.ReadAllText(SavegameManager.SavegamePath));
	}

	[Fact]
	public void J17_News_PlacableDivisionsAndContracts_FadeOut()
	{
		Nation player = Play();
		Nation giver = WorldController.Instance.Nations[1];
		// One Border Guard division built, then a gift contract from the second nation, gives the
		// news items checked below.
		player.Production.BuildDivision(player.Production.BuildableDivisions.Single(d => d.GetComponent<Division>().DivisionName == "Border Guard").GetComponent<Division>());
		NextRound();
		giver.Diplomacy.Send(WorldController.Instance.PrefabContractGift, player);
		NextRound();
		CloseInfos();
		// The true argument includes inactive items.
		NewsItem[] items = Panel_News.Instance.GetComponentsInChildren<NewsItem>(true);
		Assert.Equal(new[] { "A nation (right) sent us a contract:\nGift", "We have 1 divisions that can be placed.", "A nation (right) sent us a contract:\nGift" }, items.Select(i => i.Caption.text));
		Assert.Equal("News: 2", Panel_News.Instance.Caption.text);
		Assert.Contains(giver.Flag, items[0].FlagPrefab.transform.parent.GetComponentsInChildren<UnityEngine.UI.Image>(true).Select(i => i.sprite));
		// The divisions item has no flag, so the flag's container is inactive.
		Assert.False(items[1].FlagPrefab.transform.parent.parent.gameObject.activeSelf);

		// After 400 frames all news items have faded out and the counter reads zero.
		Frames(400);
		Assert.Empty(Panel_News.Instance.GetComponentsInChildren<NewsItem>(true));
		Assert.Equal("News: 0", Panel_News.Instance.Caption.text);
	}

	[Fact]
	public void J18_Tooltips_MapModeFadesOut_TerrainStaysUntilClicked()
	{
		Play();
		Panel_Mapmode_Code.Instance.Btn_DiplomacyMap_Click();
		// Switching to the diplomacy map shows exactly one tooltip, otherwise Single throws.
		Tooltip mapmode = Can_Tooltips.Instance.GetComponentsInChildren<Tooltip>().Single();
		Assert.Equal("Diplomatic map: click a nation to see its allies, partners and enemies.", mapmode.Content.text);

		Panel_Province_Code.Instance.Terrain_Click();
		// The tooltip text is split at "|"; the second and third parts set the size, 300 by 120.
		Can_Tooltips.Instance.CreateTooltip2("Orders move your corps each round.|300|120|1");
		Tooltip[] tips = Can_Tooltips.Instance.GetComponentsInChildren<Tooltip>();
		Assert.StartsWith("Terrain types", tips[1].Content.text);
		Assert.Equal(new Vector2(300, 120), tips[2].GetComponent<RectTransform>().sizeDelta);

		// After 200 frames the map mode and order tooltips have faded, while the terrain tooltip
		// stays until clicked.
		Frames(200);
		Assert.Equal(new[] { tips[1] }, Can_Tooltips.Instance.GetComponentsInChildren<Tooltip>());
		tips[1].Click();
		// Thirty frames after the click the terrain tooltip is gone.
		Frames(30);
		Assert.Empty(Can_Tooltips.Instance.GetComponentsInChildren<Tooltip>());
	}

	[Fact]
	public void J19_TakeControl_OnlyInDebugMode()
	{
		Nation player = Play();
		Assert.False(Can_Game_UI_Code.Instance.BtnTakeControl.gameObject.activeSelf);
		// Setting debug mode shows the take-control button after a frame.
		WorldSettings.Instance.Debug_Mode = true;
		Frames();
		Assert.True(Can_Game_UI_Code.Instance.BtnTakeControl.gameObject.activeSelf);

		Nation other = WorldController.Instance.Nations[3];
		Click(Land(other));
		// Taking control moves the player to the clicked nation, turns its AIMain off and turns it
		// back on for the previous nation.
		Can_Game_UI_Code.Instance.Btn_Control_Click();
		Assert.Same(other, Player.Instance.Controlling);
		Assert.False(other.GetComponent<AIMain>().enabled);
		Assert.True(player.GetComponent<AIMain>().enabled);
		Assert.Equal(other.Flag, Panel_Nation_Code.Instance.NationImg.sprite);
		NextRound();
	}

	[Fact]
	public void J20_Exit_QuitsTheStart()
	{
		Popup<PopupMainmenu>().Exit_Click();
		// Exit on the main menu must set QuitRequested.
		Assert.True(Application.QuitRequested);
	}

	// ------------------------------------------------------------------------------------------------
	// The rules these jobs rest on

	[Fact]
	public void Rule_BeatenNationIsDeleted_GameGoesOn_StatsStillShowIt()
	{
		Nation player = Play();
		Nation beaten = WorldController.Instance.Nations[1];
		foreach (Province p in WorldController.Instance.GetOwnedProvinces(beaten))
			Give(p, player);
		// After a round the beaten nation is removed from Nations, but with other nations left no
		// game-end popup appears.
		NextRound();
		Assert.DoesNotContain(beaten, WorldController.Instance.Nations);
		Assert.DoesNotContain("Game has ended", Can_Popups_Code.Instance.ActivePopups.OfType<PopupInfo>().Select(p => p.Title.text));
		CloseInfos();

		Can_Game_UI_Code.Instance.Btn_Stats_Click();
		Frames();
		StatisticEntry row = Popup<PopupStats>().ScrollRectObj.GetComponentsInChildren<StatisticEntry>().Single(e => e.LinkedNation == beaten);
		// The removed nation keeps a statistics row showing its highest rating with one decimal.
		Assert.Equal(beaten.GetComponent<Statistics>().HighestRating.ToString("0.0"), row.LabelPoints.text);
	}

	[Fact]
	public void Rule_StatisticsShowAllies_HideOthers()
	{
		Nation player = Play();
		Nation ally = WorldController.Instance.Nations[1], other = WorldController.Instance.Nations[2];
		player.Diplomacy.Send(WorldController.Instance.PrefabContractAlliance, ally);
		// The ally accepts the last incoming message, the alliance just sent, which makes its
		// rating visible while other nations stay hidden.
		ally.Diplomacy.Accept(ally.Diplomacy.IncomingMessages.Last());

		Can_Game_UI_Code.Instance.Btn_Stats_Click();
		Frames();
		StatisticEntry[] rows = Popup<PopupStats>().ScrollRectObj.GetComponentsInChildren<StatisticEntry>();
		Assert.NotEqual("?", rows.Single(e => e.LinkedNation == ally).LabelPoints.text);
		Assert.Equal("?", rows.Single(e => e.LinkedNation == other).LabelPoints.text);
	}

	[Fact]
	public void Rule_GridAutosizer_RowsCoverEveryChild()
	{
		GameObject grid = new GameObject("Grid");
		// A 100 by 100 grid with three cells in two columns needs ceil(3 / 2) = 2 rows, so each
		// cell is 100 / 2 = 50 wide and 100 / 2 = 50 high.
		grid.AddComponent<RectTransform>().sizeDelta = new Vector2(100f, 100f);
		UnityEngine.UI.GridLayoutGroup layout = grid.AddComponent<UnityEngine.UI.GridLayoutGroup>();
		layout.constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount; // two columns
		grid.AddComponent<GridAutosizer>();
		for (int i = 0; i < 3; i++)
			new GameObject("Cell").transform.SetParent(grid.transform);
		Frames();
		Assert.Equal(new Vector2(50f, 50f), layout.cellSize); // three cells: two rows
	}

	[Fact]
	public void Rule_MapClickIgnoredAfterDragOrUnderPopup()
	{
		Nation player = Play();
		// A scroll distance of 0.5 makes the next press count as a drag, so the click must not
		// open the side menu.
		MainCamera.Instance.GetComponent<CamTouchScrolling>().CurrentScrollDistance = 0.5f; // the press dragged the map
		Click(Land(player));
		Assert.False(Panel_Sidemenu_Code.Instance.gameObject.activeSelf);

		Can_Game_UI_Code.Instance.Btn_Stats_Click();
		Frames();
		// With the statistics popup open, map clicks are ignored too; after closing it the same
		// click opens the side menu.
		Click(Land(player));
		Assert.False(Panel_Sidemenu_Code.Instance.gameObject.activeSelf);

		Popup<PopupStats>().Ok_Click();
		Frames();
		Click(Land(player));
		Assert.True(Panel_Sidemenu_Code.Instance.gameObject.activeSelf);
	}

	// ------------------------------------------------------------------------------------------------
	// Helpers

	/// <summary>The nation takes the province (owner and controller).</summary>
	static void Give(Province province, Nation nation)
	{
		// Owner and controller are set separately, so both are set here; the continue test sets
		// the controller alone to hold a province the nation does not own.
		WorldController.Instance.SetProvinceOwner(province, nation);
		WorldController.Instance.SetProvinceController(province, nation);
	}

	/// <summary>The round, nations, province owners, corps and contracts, by UID.</summary>
	static string Snapshot()
	{
		WorldController wc = WorldController.Instance;
		// Components are named by UID so the text matches across a save and load; null, such as an
		// unowned province, becomes "-".
		Func<Component, string> uid = c => c == null ? "-" : c.GetComponent<UIDContainer>().UID;
		return string.Join("\n", new[] { "round " + wc.Round }
			.Concat(wc.Nations.Select(n => "nation " + uid(n) + " " + n.NationColor))
			.Concat(wc.Provinces.Select(p => "province " + uid(p) + " " + uid(p.OwnedBy) + " " + uid(p.ControlledBy) + " " + p.Terrain.Name))
			.Concat(wc.CorpsList.Select(c => "corps " + uid(c) + " " + uid(c.OwnedBy) + " " + uid(c.GetPlace()) + " " + c.Divisions.Count))
			.Concat(wc.GetAllContracts().Where(c => c.Members.Count > 1).Select(c => "contract " + c.ContractName + " " + string.Join(",", c.Members.Select(uid).OrderBy(s => s))))
			.OrderBy(s => s));
	}

	/// <summary>The texts of a statistics row's columns.</summary>
	static IEnumerable<string> Columns(StatisticEntry entry)
	{
		// The columns are the Text components under the parent of PrefabColumn, read in hierarchy
		// order.
		return entry.PrefabColumn.transform.parent.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text);
	}

	/// <summary>How far the main camera may scroll from the map's centre (set by CamTouchScrolling.DetectBounds).</summary>
	static float CameraBound()
	{
		CamTouchScrolling scrolling = MainCamera.Instance.GetComponent<CamTouchScrolling>();
		// MaxDistanceFromCenter is a private instance field read by reflection, so renaming it
		// makes GetField return null and this line throw.
		return (float)typeof(CamTouchScrolling).GetField("MaxDistanceFromCenter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(scrolling);
	}
}
