/*
 * Drives the demo scenario as the player would and checks the military jobs and the rules under
 * them. Each test starts from Islands, which goes through the menus into the scenario and plays
 * one nation. Corps are then created with Place, moved by map clicks or by direct move orders, and
 * rounds are run with NextRound. The state between steps is the singleton controllers and the
 * scene objects. Provinces are found by map position with At, and a new corps always belongs to
 * the owner of the province it is placed in, so a test's coordinates decide whose corps it is.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The military jobs J21-J32 on the demo scenario "Three Islands" (nation 0: the south island,
/// bordering nation 2 in the north-east; nation 1 alone on the north-west island), and the rules they rest on.</summary>
public class MilitaryTests : Game
{
	/// <summary>Main menu -> Scenarios -> the demo scenario -> one of its nations picked and played (tutorials off).</summary>
	static Nation Islands(int played = 0)
	{
		// The scenario list lives in the same popup as new games; the first entry that is
		// available in the demo is the one chosen.
		Popup<PopupMainmenu>().NewScenario_Click();
		Frames();
		PopupNewGame popup = Popup<PopupNewGame>();
		popup.ScenarioEntry_Click(popup.GetComponentsInChildren<ScenarioEntry>().First(e => e.InDemoAvailable));
		Settle();
		Nation nation = WorldController.Instance.Nations[played];
		// A click in the preview map picks the nation that owns that province as the player's
		// nation.
		Click(Land(nation));
		popup.ToggleTutorial.isOn = false;
		popup.Play_Click();
		Frames();
		// Closes the info popups shown at game start, so the next Popup lookup finds the game's
		// popups and not one of these.
		CloseInfos();
		return nation;
	}

	static Nation N(int i) => WorldController.Instance.Nations[i];

	/// <summary>The province at the given map position.</summary>
	static Province At(float x, float y)
	{
		// Takes the province whose centre is nearest to the point, so the coordinates need not be
		// exact centres.
		return WorldController.Instance.Provinces.OrderBy(p => Vector2.Distance(p.transform.position, new Vector2(x, y))).First();
	}

	/// <summary>A new corps of the province's owner with divisions of the given type (index into BuildableDivisions).</summary>
	static Corps Place(Province province, int divisions = 1, int type = 0)
	{
		Nation owner = province.OwnedBy;
		// PlaceNewCorps gets a fresh copy of the prefab, so the nation's prefab is left unchanged,
		// and the new corps is expected to be the last one in CorpsList.
		MilitaryController.Instance.PlaceNewCorps(Object.Instantiate(owner.Production.BuildableDivisions[type]).GetComponent<Division>(), province);
		Corps corps = WorldController.Instance.CorpsList.Last();
		for (int i = 1; i < divisions; i++)
			MilitaryController.Instance.UniteCorps(corps, Place(province, 1, type));
		return corps;
	}

	/// <summary>A click on the province with the player's corps, then a press on each corps' entry in the corps panel.</summary>
	static void Select(params Corps[] corps)
	{
		CloseInfos();
		// Clicking the province lists its corps in the corps panel; a down and up on an entry is a
		// press.
		Click(corps[0].GetPlace());
		foreach (CorpsListEntry entry in Panel_Corps_Code.Instance.CorpsListUI.GetComponentsInChildren<CorpsListEntry>())
			if (corps.Contains(entry.Corps.GetComponent<Corps>()))
			{
				entry.PointerDown();
				entry.PointerUp();
			}
		Frames();
		Assert.True(corps.All(c => c.Selected));
	}

	/// <summary>The nation declares war (a war offer cannot be refused) on a nation that plays no AI: its corps do
	/// only what they are told. Both give half their industry to supplies.</summary>
	static void War(Nation a, Nation b)
	{
		a.Diplomacy.Send(WorldController.Instance.PrefabContractWar, b);
		// Only the attacked nation loses its AI; the declaring nation keeps whatever it had.
		b.SetAI(false);
		a.Industry.SliderSupplies = a.Industry.SliderProduction = 0.5f;
		b.Industry.SliderSupplies = b.Industry.SliderProduction = 0.5f;
	}

	[Fact]
	public void J21_CorpsPanel_ListsOwnCorps_SelectsThem()
	{
		Islands();
		Province home = At(3.00f, 0.72f);
		Corps a = Place(home, 2), b = Place(home);
		Click(home);
		CorpsListEntry[] entries = Panel_Corps_Code.Instance.CorpsListUI.GetComponentsInChildren<CorpsListEntry>();
		Assert.Equal(2, entries.Length);
		Assert.Contains("2 Divisions", Texts(entries[0]));
		Assert.Contains("Standing", Texts(entries[0]));
		// A fresh corps stands still and starts at full organisation.
		Assert.Contains("Organisation: 120/120", Texts(entries[0]));

		entries[0].PointerDown();
		entries[0].PointerUp();
		Frames();
		// A press on one entry selects only that corps; select-all then takes every listed corps.
		Assert.Equal(new[] { a }, Player.Instance.GetSelectedCorps());
		Panel_Corps_Code.Instance.Btn_SelectAll_Click();
		Assert.Equal(2, Player.Instance.GetSelectedCorps().Count);
	}

	[Fact]
	public void J22_Move_OneProvinceARound_OwnProvinceCancels()
	{
		Islands();
		Corps corps = Place(At(2.75f, 0.36f));
		Select(corps);
		Click(At(4.75f, 1.08f));
		Assert.True(corps.HasMoveOrder());
		NextRound();
		NextRound();
		// After two rounds the corps stands on a province along the way, not yet at the clicked
		// target.
		Assert.Equal(At(3.50f, 0.72f), corps.GetPlace());

		Select(corps);
		// A click on the corps' own province while it is selected drops the move order, and the
		// corps stays where it is.
		Click(corps.GetPlace());
		NextRound();
		Assert.False(corps.HasMoveOrder());
		Assert.Equal(At(3.50f, 0.72f), corps.GetPlace());
	}

	[Fact]
	public void J23_Battles_BeatenDefenderSurrendersAndRetreats_BeatenLanderIsDestroyed()
	{
		// Nation 2 is played here, so the defender placed on its front province and the lander are
		// its corps, and the attacker is nation 0's.
		Nation me = Islands(2), enemy = N(0); // nation 2 has no metal for supplies: its corps cannot hurt
		War(me, enemy);
		NextRound(); // the war offer is accepted
		Province front = At(4.75f, 1.80f), beach = At(3.75f, 1.08f);
		// The attacker moves by a direct order; the lander is sent through the map so that it goes
		// by sea.
		Corps defender = Place(front), attacker = Place(At(4.50f, 1.44f), 3), lander = Place(At(4.50f, 2.16f));
		MilitaryController.Instance.GiveOrderMove(attacker, front);
		Select(lander);
		Click(beach); // by sea, three rounds
		NextRound();
		Battle battle = MilitaryController.Instance.Battles.Single();
		Assert.Equal((attacker, defender), (battle.Attackers.Single(), battle.Defenders.Single()));
		// The battle is fought while the attacker still stands in its own province.
		Assert.Equal(At(4.50f, 1.44f), attacker.GetPlace());
		NextRound();
		NextRound();
		// After three rounds the lander has reached the beach and holds it; a three-division corps
		// of that province's owner is then ordered onto the beach to beat it.
		Assert.Equal(me, beach.ControlledBy);
		MilitaryController.Instance.GiveOrderMove(Place(At(4.25f, 1.08f), 3), beach);

		for (int i = 0; i < 10 && defender.GetOrg() > 0; i++)
			NextRound();
		// The beaten defender surrenders and falls back into its land; it takes no orders then.
		Assert.True(defender.Surrendered);
		// The retreat goes to a province of its own nation.
		Assert.Equal(me, defender.GetMoveTarget().OwnedBy);
		Select(defender);
		Click(At(5.75f, 2.52f));
		// The clicked province does not become the target: a surrendered corps ignores new orders.
		Assert.NotEqual(At(5.75f, 2.52f), defender.GetMoveTarget());
		// Unity's == reports a destroyed object as null, so the loop ends once the lander is gone.
		for (int i = 0; i < 10 && lander != null; i++)
			NextRound();
		// The beaten lander has only the sea behind it: it is destroyed.
		Assert.True(lander == null);
	}

	[Fact]
	public void J24_Capture_ControllerTakesTheStock_News()
	{
		Nation me = Islands(), enemy = N(2);
		War(me, enemy);
		Province target = At(4.75f, 1.80f);
		Corps corps = Place(At(4.50f, 1.44f));
		Select(corps);
		Click(target);
		NextRound();
		Assert.Equal(me, target.ControlledBy);
		// Capturing changes who controls the province, not who owns it.
		Assert.Equal(enemy, target.OwnedBy);
		Assert.Contains(Texts(Panel_News.Instance), t => t.StartsWith("We captured:\n") && t.Contains(" Manpower"));
		// The nation's stock is that of the provinces it controls: the captured one's manpower counts for us now.
		Assert.True(target.ResourceManpower.Amount > 0);
		float manpower = WorldController.Instance.GetControlledProvinces_Internal(me).Sum(p => p.ResourceManpower.Amount);
		// Summed over every province nation 0 controls, the captured one included, within three
		// decimal places.
		Assert.Equal(manpower, me.ResourceManpower.GetComponent<Resource>().Amount, 3);
	}

	[Fact]
	public void J25_Sea_CorpsBoardShips_AndLandAgain()
	{
		Islands();
		Province beach = At(4.50f, 1.44f), sea = At(4.25f, 1.80f);
		Corps corps = Place(beach, 2);
		Select(corps);
		Click(sea);
		NextRound();
		Assert.Equal(sea, corps.GetPlace());
		// At sea the division takes ship values: organisation 50, attack 1, defence 0, and the
		// passenger ship icon.
		Assert.Equal((50f, 1f, 0f), (corps.Divisions[0].MaxOrganisation, corps.Divisions[0].SoftAttack, corps.Divisions[0].Defense));
		Assert.Equal(WorldController.Instance.PassengerShipSprite, corps.ArmySymbol.Icon.sprite);

		Select(corps);
		Click(beach);
		NextRound();
		Assert.Equal(beach, corps.GetPlace());
		// Landing gives back the land values, 60, 10 and 6.
		Assert.Equal((60f, 10f, 6f), (corps.Divisions[0].MaxOrganisation, corps.Divisions[0].SoftAttack, corps.Divisions[0].Defense));
		Assert.NotEqual(WorldController.Instance.PassengerShipSprite, corps.ArmySymbol.Icon.sprite);
	}

	[Fact]
	public void Sea_LanderBeatenBackToItsSea_IsAShipAgain()
	{
		Nation me = Islands(), enemy = N(2);
		War(me, enemy);
		Province beach = At(4.50f, 1.44f), sea = At(4.25f, 1.80f), front = At(4.75f, 1.80f);
		Corps corps = Place(beach);
		Place(front); // the enemy stands where we land
		MilitaryController.Instance.GiveOrderMove(corps, sea);
		NextRound();
		// The landing onto a province held by an enemy corps fails, and the corps stays at sea
		// with the ship maximum of 50.
		MilitaryController.Instance.GiveOrderMove(corps, front);
		NextRound();
		Assert.Equal(sea, corps.GetPlace());
		Assert.Equal(50f, corps.Divisions[0].MaxOrganisation);
	}

	[Fact]
	public void J26_Split_MovesTheChosenDivisionsToANewCorps()
	{
		Islands();
		Province home = At(3.00f, 0.72f);
		Corps corps = Place(home, 3);
		Select(corps);
		Panel_Corps_Code.Instance.Btn_Split_Click();
		PopupSplitCorps popup = Popup<PopupSplitCorps>();
		// Clicking the first division's entry marks it for the new corps.
		popup.ListCurrentCorps.GetComponentsInChildren<DivisionListEntry>()[0].Click();
		popup.Btn_Split_Click();
		Frames();
		Assert.Null(Popup<PopupSplitCorps>());
		// The old corps keeps two divisions and the new corps gets the one that was clicked.
		Assert.Equal(new[] { 2, 1 }, home.GetCorpsArray().Select(c => c.Divisions.Count));
		Assert.Equal(2, Panel_Corps_Code.Instance.CorpsListUI.GetComponentsInChildren<CorpsListEntry>().Length);
	}

	[Fact]
	public void J27_Unite_JoinsTheSelectedCorps()
	{
		Islands();
		Province home = At(3.00f, 0.72f);
		Corps a = Place(home, 2), b = Place(home);
		Select(a, b);
		Panel_Corps_Code.Instance.Btn_Unite_Click();
		Frames();
		// The first selected corps survives and takes in the other's division, 2 + 1 = 3.
		Assert.Equal(new[] { a }, home.GetCorpsArray());
		Assert.Equal(3, a.Divisions.Count);
		Assert.Single(Panel_Corps_Code.Instance.CorpsListUI.GetComponentsInChildren<CorpsListEntry>());
	}

	[Fact]
	public void J28_Suspend_RefundsTheManpower()
	{
		Nation me = Islands();
		Province home = At(3.00f, 0.72f);
		Corps corps = Place(home, 3);
		Resource manpower = me.ResourceManpower.GetComponent<Resource>();
		float before = manpower.Amount;
		Select(corps);
		Panel_Corps_Code.Instance.Btn_Suspend_Click();
		Popup<PopupYesNo>().Btn_Yes_Click();
		Frames();
		Assert.Empty(home.GetCorpsArray());
		// Three divisions suspended give back 3 * 2 = 6 manpower, two for each division.
		Assert.Equal(before + 3 * 2, manpower.Amount, 3);
	}

	static RequestEntry Request(string label)
	{
		// First throws if no shown request has that label, so a missing request fails the test
		// right there.
		return Panel_Requests.Instance.GetShownRequests().First(e => e.Label.text == label);
	}

	[Fact]
	public void J29_PlaceDivisions_OneOnItsOwn_ThenAll_OnlyOnOwnLand()
	{
		Nation me = Islands();
		Division infantry = me.Production.BuildableDivisions[0].GetComponent<Division>();
		for (int i = 0; i < 3; i++)
			me.Production.BuildDivision(infantry);
		for (int i = 0; i < 3; i++)
			NextRound();
		Assert.Contains("We have 3 divisions that can be placed.", Texts(Panel_News.Instance));

		Request("Infantry").Click();
		Frames();
		Assert.Equal(WorldController.Instance.MapmodePlacing, WorldController.Instance.CurrentMapmode);
		// Nation 2's province refuses the placement, and the placing mode stays on.
		Click(At(4.75f, 1.80f)); // not ours: nothing happens
		Assert.Equal(WorldController.Instance.MapmodePlacing, WorldController.Instance.CurrentMapmode);
		Province home = At(3.00f, 0.72f);
		Click(home);
		// One placed division ends the placing mode.
		Assert.Equal(WorldController.Instance.MapmodePolitical, WorldController.Instance.CurrentMapmode);
		Assert.Single(home.GetCorpsArray());
		Assert.Empty(At(4.75f, 1.80f).GetCorpsArray());

		Request("Place all divisions").Click();
		Frames();
		Province other = At(3.50f, 0.72f);
		Click(other);
		// Place all puts the two remaining divisions on the clicked province, each as a corps of
		// its own.
		Assert.Equal(2, other.GetCorpsArray().Length);
		Assert.Empty(me.Production.PlacableDivisions);
		Assert.Equal(me, other.GetCorpsArray()[0].OwnedBy);
	}

	[Fact]
	public void J30_StrategicOrder_CentralizesTroops_ASecondIsRefused()
	{
		Nation me = Islands();
		Province centre = WorldController.Instance.GetCentralProvince(me);
		Corps corps = Place(At(1.00f, 0.72f), 2);
		Can_Game_UI_Code.Instance.Btn_Command_Click();
		PopupCommand popup = Popup<PopupCommand>();
		popup.Add_Click();
		popup.OrderBtn_Click(popup.PanelCreation.GetComponentInChildren<OrderCentralizeTroops>().gameObject);
		// The first Add opens the choice of order; the second Add adds the order chosen, so the
		// table holds one entry.
		popup.Add_Click();
		Assert.Single(popup.PanelTable.GetComponentsInChildren<OrderEntry>());
		popup.Close_Click();
		Frames();

		NextRound();
		// The order gives its move target after one round; eight more rounds bring the corps to
		// the central province.
		Assert.Equal(centre, corps.GetMoveTarget());
		for (int i = 0; i < 8; i++)
			NextRound();
		Assert.Equal(centre, corps.GetPlace());

		Can_Game_UI_Code.Instance.Btn_Command_Click();
		popup = Popup<PopupCommand>();
		popup.Add_Click();
		popup.OrderBtn_Click(popup.PanelCreation.GetComponentInChildren<OrderCentralizeTroops>().gameObject);
		// A second centralize order is refused with an info popup, and the player still has only
		// one order.
		Assert.Contains("You cannot add this order now because a similar one already exists.", Texts(Popup<PopupInfo>()));
		Assert.Single(Player.Instance.GetComponents<StrategicOrder>());
	}

	[Fact]
	public void J30_StrategicOrder_ACorpsThatFitsNoOrder_DoesNotHoldBackTheNext()
	{
		Islands();
		Province province = At(1.00f, 0.72f);
		// Index 4 into BuildableDivisions is the guard type.
		Place(province, 1, 4); // a guard corps, first in the pool
		Corps mixed = Place(province, 2, 4);
		MilitaryController.Instance.UniteCorps(mixed, Place(province)); // two guards and an infantry
		Can_Game_UI_Code.Instance.Btn_Command_Click();
		PopupCommand popup = Popup<PopupCommand>();
		popup.Add_Click();
		popup.OrderBtn_Click(popup.PanelCreation.GetComponentInChildren<OrderCentralizeTroops>().gameObject);
		popup.ToggleTypeAll.isOn = false;
		popup.ToggleTypeNoGuards.isOn = true;
		// With the no-guards filter, the lone guard corps fits no order; it must not stop the
		// corps after it from being taken.
		popup.Add_Click();
		popup.Close_Click();
		Frames();
		NextRound();
		StrategicOrder order = Player.Instance.GetComponent<StrategicOrder>();
		// The mixed corps has an infantry division, so it is the one taken.
		Assert.Equal(new[] { mixed }, order.CorpsSet);
		// The infantry is the third division; splitting it off leaves the two guards in the
		// order's corps.
		MilitaryController.Instance.SplitCorps(mixed.Divisions[2]); // its guards stay in the order
		NextRound();
		// In the next round the new infantry corps joins the order too.
		Assert.Contains(WorldController.Instance.CorpsList.Last(), order.CorpsSet);
	}

	[Fact]
	public void J31_ICBM_UnlockedByResearch_StrikesAWarEnemysProvinceOnly()
	{
		Nation me = Islands(), enemy = N(2);
		TechICBM tech = me.Research.GetTech<TechICBM>();
		tech.Level = tech.MaxLevel;
		// The level alone does not unlock the ICBM; ActivateEffects applies what the level grants.
		tech.ActivateEffects();
		Assert.False(me.Production.PrefabICBM.GetComponent<Buildable>().Locked);
		me.Production.BuildElse(me.Production.PrefabICBM.GetComponent<Buildable>());
		for (int i = 0; i < 5; i++)
			NextRound();
		Assert.Equal(1, me.ICBMs);
		War(me, enemy);
		NextRound();
		// Once a war enemy exists, the ICBM panel is shown.
		Assert.True(Panel_ICBMs.Instance.gameObject.activeSelf);

		Province target = At(6.00f, 2.16f), neutral = At(1.25f, 1.80f);
		Panel_ICBMs.Instance.CloseOpen_Click();
		Panel_ICBMs.Instance.Red_Click();
		// A province of a nation not at war with us is no target, so nothing is added.
		Click(neutral);
		Assert.Empty(me.ICBMTargets);
		Assert.Equal((1f, 1f), (target.ResourceIndustry.Amount, target.ResourceCivilStructures.Amount));
		Click(target);
		Assert.Equal(new[] { target }, me.ICBMTargets);
		NextRound();
		Assert.Equal(0, me.ICBMs);
		Assert.Equal((0f, 0f), (target.ResourceIndustry.Amount, target.ResourceCivilStructures.Amount));
		// The strike empties industry and civil structures and sets manpower to 0, which then
		// grows back by less than 1 in a round.
		Assert.True(target.ResourceManpower.Amount < 1); // 7.5 before, regrowing from 0
	}

	[Fact]
	public void J32_InfantryResearch_ModernisesDivisions_TheyRegenerateToTheNewMaximum()
	{
		Nation me = Islands();
		me.Industry.SliderSupplies = me.Industry.SliderProduction = 0.5f;
		Corps corps = Place(At(3.00f, 0.72f));
		Division division = corps.Divisions[0];
		// A new infantry division starts at attack 10 and organisation 60 out of 60.
		Assert.Equal((10f, 60f, 60f), (division.SoftAttack, division.MaxOrganisation, division.Organisation));
		TechInfantry tech = me.Research.GetTech<TechInfantry>();
		tech.Active = true;
		for (int i = 0; i < tech.NeededTime; i++)
			NextRound();
		Assert.Equal(2, tech.Level);
		// At level 2 it has attack 12 and maximum 67, and its organisation has regrown to that new
		// maximum.
		Assert.Equal((12f, 67f, 67f), (division.SoftAttack, division.MaxOrganisation, division.Organisation));
	}

	// ---- The rules the jobs rest on ----

	[Fact]
	public void Pathfinding_GoesAroundNeutralLand()
	{
		Nation me = Islands();
		Province from = At(0.25f, 1.62f), to = At(3.25f, 3.06f); // the seas west and north-east of nation 1's island
		// The map is set up for the player's nation before any path is asked for.
		Pathfinder.InitializeMap(me, true);
		List<Province> path = Pathfinder.GetPath(from, to);
		Assert.Equal((from, to), (path.First(), path.Last()));
		Assert.All(path, p => Assert.True(p.Terrain.Water));
		// Each step of the path goes from a province to one of its neighbours.
		Assert.All(path.Zip(path.Skip(1)), step => Assert.Contains(step.Second, step.First.Neighbours));
		Province beach = At(0.75f, 1.80f);
		Assert.Contains(beach, from.Neighbours);
		// The beach touches the starting sea, yet no path leads there: nation 1's land is closed
		// to us, and the answer is an empty list.
		Assert.Empty(Pathfinder.GetPath(from, beach)); // nation 1's land itself is out of reach
	}

	[Fact]
	public void Pathfinding_TakesTheShortestWay()
	{
		Nation me = Islands();
		Pathfinder.InitializeMap(me, true);
		List<Province> path = Pathfinder.GetPath(At(0.25f, 0.18f), At(4.25f, 1.08f));
		// 4.272 is the shortest way the map's links allow
		Assert.Equal(4.272f, path.Zip(path.Skip(1)).Sum(s => Vector2.Distance(s.First.transform.position, s.Second.transform.position)), 3);
	}

	[Fact]
	public void Blockade_SendsTheCorpsFromLandBack()
	{
		Nation me = Islands(), enemy = N(2);
		War(me, enemy);
		Province sea = At(4.25f, 1.80f), beach = At(4.50f, 1.44f);
		Corps ship = Place(At(4.50f, 2.16f));
		// The enemy ship moves first into a neighbouring sea, so that next round both sides enter
		// the same sea.
		MilitaryController.Instance.GiveOrderMove(ship, At(3.75f, 2.34f));
		NextRound();
		// Into the same sea in one round: the enemy from its sea, ours from the beach.
		MilitaryController.Instance.GiveOrderMove(ship, sea);
		Corps corps = Place(beach, 2);
		Select(corps);
		Click(sea);
		NextRound();
		Assert.Equal(sea, ship.GetPlace());
		// The enemy ship holds the sea, and our corps goes back to its beach with land values.
		Assert.Equal(beach, corps.GetPlace());
		Assert.Equal(60f, corps.Divisions[0].MaxOrganisation); // a land corps again
	}

	[Fact]
	public void AILanding_OnlyItsOwnCorpsAtSeaCount()
	{
		Nation me = Islands(), ai = N(1);
		// Here the AI nation declares war, so the player's nation loses its AI and the AI keeps
		// its own.
		War(ai, me);
		NextRound(); // the war starts
		Province sea = At(2.00f, 1.44f);
		Place(At(1.75f, 1.08f), 1, 4);
		Place(At(2.25f, 0.90f), 1, 4); // both beaches at that sea guarded
		// Our nine divisions sit on our beach, and the AI's single corps is on its own beach.
		Corps ours = Place(At(2.25f, 0.90f), 9), theirs = Place(At(2.25f, 1.80f));
		Enter(ours, sea);
		Enter(theirs, sea);
		// Our corps only passes through that sea and does not land.
		MilitaryController.Instance.GiveOrderMove(ours, At(1.50f, 1.44f)); // passing by
		NextRound();
		// The AI must not count our corps at sea as its own landing force, so its corps gets no
		// move order; the message describes the failure.
		Assert.False(theirs.HasMoveOrder(), "the AI sends its corps to land");
	}

	/// <summary>The corps stands in the province now, as a move puts it there.</summary>
	static void Enter(Corps corps, Province province)
	{
		// Being a child of a province's transform is what puts a corps in that province.
		corps.transform.SetParent(province.transform);
		// Control is worked out again from the corps that now stand there.
		province.UpdateControllingNation();
	}

	[Fact]
	public void Capture_ByWarEnemiesOnly_FreedForTheOwnerByItsOwnAndByTheOccupiersEnemies()
	{
		Nation me = Islands(), owner = N(2), third = N(1);
		Province province = At(4.75f, 1.80f);
		Corps mine = Place(At(4.50f, 1.44f)), theirs = Place(At(1.25f, 1.80f)), owners = Place(At(5.00f, 2.16f));
		// Without a war, our corps passes through and the owner keeps control.
		Enter(mine, province); // no war: it passes through
		Assert.Equal(owner, province.ControlledBy);
		War(me, owner);
		// The same corps takes control once the war has begun.
		province.UpdateControllingNation(); // a war enemy takes it
		Assert.Equal(me, province.ControlledBy);

		Enter(mine, At(4.50f, 1.44f));
		Enter(owners, province); // the owner's corps take it back
		Assert.Equal(owner, province.ControlledBy);

		Enter(owners, At(5.00f, 2.16f));
		Enter(mine, province);
		// Our control stays after our corps leaves.
		Enter(mine, At(4.50f, 1.44f)); // ours again, left empty
		War(third, me);
		Enter(theirs, province); // at war with the occupier, not with the owner: it frees it for the owner
		// Nation 1 is at war with us but not with nation 2, so it hands the province back to its
		// owner.
		Assert.Equal(owner, province.ControlledBy);
	}

	[Fact]
	public void BattleAction_DefendersSufferLessInForestsAndBehindFortresses()
	{
		Nation me = Islands(), enemy = N(2);
		War(me, enemy);
		// One round gives the corps their supplies before the battle is set up by hand.
		NextRound(); // the supplies of the round
		Province province = At(4.75f, 1.80f);
		Corps attacker = Place(At(4.50f, 1.44f), 3), defender = Place(province);
		Battle battle = MilitaryController.Instance.CreateBattle();
		battle.LetJoinAsAttacker(attacker);
		battle.LetJoinAsDefender(defender);
		Division division = defender.Divisions[0];
		float Damage(GameObject terrain, byte fortress)
		{
			WorldGenerator.Instance.CreateTerrainType(terrain, province);
			province.EnhancementFortress.Level = fortress;
			// Each measurement starts from full organisation.
			division.Organisation = division.MaxOrganisation;
			// The same seed before each action makes the three runs draw the same random numbers.
			UnityEngine.Random.InitState(1);
			battle.DoAction(attacker);
			return division.MaxOrganisation - division.Organisation;
		}
		float plane = Damage(WorldGenerator.Instance.TerrainPlanePrefab, 0);
		Assert.True(plane > 0);
		// A fortress of level 2 takes a factor 0.66 once for each level: 0.66 * 0.66 of the plain
		// damage.
		Assert.Equal(plane * 0.66f * 0.66f, Damage(WorldGenerator.Instance.TerrainPlanePrefab, 2), 3);
		// Division values: defence factor 1 on plains, 1.2 in forests (damage times 1 + (1 - factor)).
		Assert.Equal(plane * 0.8f, Damage(WorldGenerator.Instance.TerrainForestPrefab, 0), 3);
	}
}
