/*
 * Plays the economy screens on small maps, with a fixed random seed in most tests. It covers the
 * industry sliders, the production queue, province enhancements, research and the market, checking
 * both the popup texts and the nation's resource amounts after rounds. The later tests leave out
 * the UI and call Production, MarketController, Industry and Research directly on one nation,
 * checking costs, progress and resource moves. Random.InitState before Play keeps the random
 * choices, and so the expected numbers, the same from run to run.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EconomyTests : Game
{
	static Resource Res(GameObject resource) { return resource.GetComponent<Resource>(); }

	[Fact]
	public void J40_Industry_SharesStayAt100WithOneLocked_RoundSpendsResourcesAndPaysMoney()
	{
		UnityEngine.Random.InitState(5);
		Nation nation = Play(8, 0.04f);
		// An army first: two infantry divisions built and placed (1 IP of supplies).
		Can_Game_UI_Code.Instance.Btn_Production_Click();
		Frames();
		// The first build option, infantry, is built twice.
		Popup<PopupProduction>().BuildOptionList.GetComponentsInChildren<BuildableEntry>()[0].Click();
		Popup<PopupProduction>().Btn_Build_Click();
		Popup<PopupProduction>().Btn_Build_Click();
		Popup<PopupProduction>().Close_Click();
		Frames();
		for (int i = 0; i < 3; i++)
			NextRound();
		CloseInfos();
		// After three rounds the divisions are placed on our land, so the army now needs supplies.
		Panel_Requests.Instance.GetRequestByText("Place all divisions").Click();
		Click(Land(nation));

		Can_Game_UI_Code.Instance.Btn_Menu_Click();
		Can_Game_UI_Code.Instance.Btn_Industry_Click();
		Frames();
		PopupIndustry popup = Popup<PopupIndustry>();
		Slider[] s = popup.IndustrySliders.Select(g => g.GetComponent<Slider>()).ToArray(); // civil economy, supplies, production
		// Everything starts in production.
		Assert.Equal(new[] { 0f, 0f, 1f }, s.Select(x => x.value));
		Assert.Equal("Army efficiency: 0%.", popup.SuppliesInformation.text);
		// The needed-supplies button sets supplies to what the army needs, 0.2, and takes it from
		// production.
		popup.Btn_Supplies_Needed(popup.BtnNeededSupplies);
		Assert.Equal(new[] { 0f, 0.2f, 0.8f }, s.Select(x => x.value));
		Assert.Equal(new[] { "1.00 (max.)", "Army efficiency: 100%." }, new[] { popup.SuppliesValue.text, popup.SuppliesInformation.text });
		s[0].value = 0.5f; // the other two give way
		// The sum stays 1 to four digits. The values further down show that supplies fell to 0.1
		// here, so production holds 0.4.
		Assert.Equal(1f, s.Sum(x => x.value), 4);
		// Supplies locked: civil economy takes what production gives.
		popup.BtnLock_Click(popup.BtnLockSupplies);
		// With supplies locked at 0.1, civil 0.9 can take only production's 0.4, which leaves
		// production at 0.
		s[0].value = 0.9f;
		Assert.Equal(new[] { 0.9f, 0.1f, 0f }, s.Select(x => (float)System.Math.Round(x.value, 4)));
		Assert.Equal(0.9f, nation.Industry.SliderCivilEco, 4);
		// The money gain is twice the civil value (9.00 = 2 × 4.50), and the metal cost is half of
		// it (2.25).
		Assert.Equal(new[] { "4.50", "9.00", "2.25" }, new[] { popup.CivilEcoValue.text, popup.CivilEcoMoneyGain.text, popup.CivilEcoMetalCosts.text });

		popup.Close_Click();
		Frames();
		float money = Res(nation.ResourceMoney).Amount, metal = Res(nation.ResourceMetal).Amount;
		// The metal rate shown in the nation panel is parsed from its text. The next round must
		// add about that much metal.
		float metalRate = float.Parse(Panel_Nation_Code.Instance.TextRateMetal.text);
		NextRound();
		// The round pays the 9.00 shown as money gain.
		Assert.Equal(money + 9f, Res(nation.ResourceMoney).Amount, 3);
		Assert.Equal(metal + metalRate, Res(nation.ResourceMetal).Amount, 1);
	}

	[Fact]
	public void J41_Production_BuildBuildMoreCancel_FinishedDivisionsBecomePlacable()
	{
		UnityEngine.Random.InitState(4);
		Nation nation = Play(8, 0.04f); // 25 money, 10 material, 10 manpower: five infantry divisions
		Can_Game_UI_Code.Instance.Btn_Production_Click();
		Frames();
		PopupProduction popup = Popup<PopupProduction>();
		BuildableEntry[] options = popup.BuildOptionList.GetComponentsInChildren<BuildableEntry>();
		Assert.Equal(new[] { "Infantry (1)", "Border Guard (1)" }, options.Select(e => e.Name.text));

		float metal = Res(nation.ResourceMetal).Amount;
		options[0].Click();
		// With money for five, the second button offers to build the remaining four.
		Assert.Equal(new[] { "Build", "Build 4" }, new[] { Texts(popup.BuildButton)[0], Texts(popup.BuildMoreButton)[0] });
		popup.Btn_Build_Click();
		popup.Btn_BuildMore_Click();
		Frames();
		Assert.Equal("Currently building (5)", popup.TxtBuilding.text);
		// Five infantry use up all 25 money and 10 metal, so each costs 5 money and 2 metal.
		Assert.Equal(new[] { 0f, metal - 10f }, new[] { Res(nation.ResourceMoney).Amount, Res(nation.ResourceMetal).Amount });
		Assert.Equal("Missing resources", Texts(popup.BuildButton)[0]);
		Assert.False(popup.BuildButton.interactable);

		// Cancel the last one: its costs come back; a border guard instead.
		popup.BuildingList.GetComponentsInChildren<BuildableEntry>()[4].Click();
		Assert.Equal("Cancel", Texts(popup.BuildButton)[0]);
		popup.Btn_Build_Click();
		Frames();
		// Cancelling refunds one infantry: 5 money and 2 metal.
		Assert.Equal(new[] { 5f, metal - 8f }, new[] { Res(nation.ResourceMoney).Amount, Res(nation.ResourceMetal).Amount });
		options[1].Click();
		popup.Btn_Build_Click();
		Frames();
		// Skipping the first three of the five entries leaves the last infantry and the new border
		// guard, both at 0%.
		Assert.Equal(new[] { "Infantry (1) (0%)", "Border Guard (1) (0%)" }, popup.BuildingList.GetComponentsInChildren<BuildableEntry>().Skip(3).Select(e => e.Name.text));
		// Cancel one in the middle: the next one is selected; then built again.
		BuildableEntry[] queue = popup.BuildingList.GetComponentsInChildren<BuildableEntry>();
		queue[1].Click();
		popup.Btn_Build_Click();
		Frames();
		// After the cancel, the entry that followed the cancelled one is selected.
		Assert.Equal(queue[2].LinkedBuildable, popup.BuildingList.GetComponentsInChildren<BuildableEntry>().Single(e => e.Selected).LinkedBuildable);
		options[0].Click();
		popup.Btn_Build_Click();

		// Infantry takes 3 rounds, the border guard 2 (1 IP a round each, 6 IP in production).
		popup.Close_Click();
		Frames();
		NextRound();
		NextRound();
		// After two rounds only the border guard is done.
		Assert.Equal(new[] { "Border Guard" }, nation.Production.PlacableDivisions.Select(d => d.GetComponent<Division>().DivisionName));
		NextRound();
		Assert.Empty(nation.Production.CurrentlyBuilding);
		// Four infantry and one border guard are ready to place.
		Assert.Equal(5, nation.Production.PlacableDivisions.Count);
		Assert.NotNull(Panel_Requests.Instance.GetRequestByText("Place all divisions"));
	}

	[Fact]
	public void J42_Enhancements_QueuedLevelsUpToMax_FinishedLevelsShown()
	{
		UnityEngine.Random.InitState(5);
		Nation nation = Play(8, 0.04f); // 35 money: 3 sawmills (5 each) and 2 factories (10 each)
		Province province = Land(nation);
		Click(province);
		Panel_Province_Code.Instance.BuildBtn_Click();
		Frames();
		PopupEnhancements popup = Popup<PopupEnhancements>();
		EnhancementEntry[] entries = popup.EntryList.GetComponentsInChildren<EnhancementEntry>();
		// There are four enhancement kinds in this order, and the last three are kept.
		Assert.Equal(new[] { "Civil Structures", "Industry", "Material", "Fortress" }, entries.Select(e => e.LinkedEnhancement.Title));
		EnhancementEntry industry = entries[1], material = entries[2], fortress = entries[3];

		material.Click();
		for (int i = 0; i < 3; i++)
			popup.Btn_Build_Click();
		// The material enhancement is at level 0 of a maximum of 3, with 3 queued, so further
		// builds are blocked.
		Assert.Equal("0/3 (+3)", material.Label.text);
		Assert.Equal("Max. level reached", Texts(popup.BtnBuild)[0]);
		Assert.False(popup.BtnBuild.interactable);
		industry.Click();
		popup.Btn_Build_Click();
		popup.Btn_Build_Click();
		Assert.Equal(0f, Res(nation.ResourceMoney).Amount);
		fortress.Click();
		// With no money left, the fortress cannot be afforded.
		Assert.Equal("Not enough resources", Texts(popup.BtnBuild)[0]);
		// Three material levels and two industry levels wait in the nation's production queue.
		Assert.Equal(5, nation.Production.CurrentlyBuilding.Count);

		popup.Btn_Close_Click();
		Frames();
		for (int i = 0; i < 3; i++)
			NextRound();
		// The material levels finish after three rounds. They raise the province's rate to 3.00
		// and open one info popup per level.
		Assert.Equal(3, province.EnhancementMaterial.Level);
		Assert.Equal("3.00", Panel_Province_Code.Instance.Text_Res_Material_Rate.text);
		Assert.Equal(3, Can_Popups_Code.Instance.ActivePopups.Count(p => Texts(p).Contains("Province enhancement")));
		CloseInfos();
		NextRound();
		// The industry levels take one round longer, and the nation's industry then reads 7.
		Assert.Equal(2, province.EnhancementIndustry.Level);
		Assert.Equal("2", Panel_Province_Code.Instance.Text_Res_Industry_Amount.text);
		Assert.Equal(7f, Res(nation.ResourceIndustry).Amount);
		Assert.Contains("We have finished building the following province enhancement:\nIndustry", Texts(Popup<PopupInfo>()));
	}

	[Fact]
	public void J43_Research_TwoTechnologiesCostMoneyEachRound_LevelRaisesItsBonus_LockedShowsNoButton()
	{
		UnityEngine.Random.InitState(1);
		Nation nation = Play(8, 0.04f);
		Can_Game_UI_Code.Instance.Btn_Research_Click();
		Frames();
		PopupResearch popup = Popup<PopupResearch>();
		TechGridElement[] grid = popup.Grid.GetComponentsInChildren<TechGridElement>();
		// Tech grid elements are looked up by their titles.
		TechGridElement early = grid.Single(t => t.Title.text == "Early Industry"), metal = grid.Single(t => t.Title.text == "Metal Extraction");
		TechGridElement oil = grid.Single(t => t.Title.text == "Oil Extraction"), advanced = grid.Single(t => t.Title.text == "Advanced Industry");

		foreach (TechGridElement t in new[] { early, metal, oil })
		{
			t.Click();
			popup.Button_Click();
		}
		// Three active techs cost 1 money a round each.
		Assert.Equal("3.00", popup.TextFinalCosts.text);
		Assert.Equal("Cancel", Texts(popup.BtnResearch)[0]);
		popup.Button_Click(); // cancels oil
		Assert.Equal("2.00", popup.TextFinalCosts.text);
		Frames();
		// Active techs show their progress in the title. Oil, which was cancelled, shows none.
		Assert.Equal(new[] { "Early Industry (0%)", "Metal Extraction (0%)", "Oil Extraction" }, new[] { early, metal, oil }.Select(t => t.Title.text));

		// Locked: its requirement is shown, there is no research button.
		advanced.Click();
		Assert.Equal("Required:\n'Early Industry' Level 3\nEffects:\n+15% industry points per level.", popup.TextTechDescr.text);
		Assert.False(popup.BtnResearch.transform.parent.gameObject.activeSelf);

		popup.Close_Click();
		Frames();
		float money = Res(nation.ResourceMoney).Amount;
		for (int i = 0; i < 4; i++)
			NextRound();
		// Two techs at 1 money a round over four rounds cost 8 money.
		Assert.Equal(money - 8f, Res(nation.ResourceMoney).Amount);
		// Each tech finished its first level in those four rounds.
		Assert.Equal(new[] { 1, 1 }, new[] { early.LinkedTechnology.Level, metal.LinkedTechnology.Level });
		Assert.Equal(2, Can_Popups_Code.Instance.ActivePopups.Count(p => Texts(p).Contains("Research complete")));
		// The finished techs raise industry to 5.50 and metal gain to 1.1 times.
		Assert.Equal("5.50", Panel_Nation_Code.Instance.TextAmountIndustry.text);
		Assert.Equal(1.1f, nation.Research.BonusMetalGain, 4);
		// Advanced Industry stays locked, because Early Industry is only at level 1 of the 3 it
		// needs.
		Assert.True(advanced.LinkedTechnology.Locked);
	}

	static MarketEntry Entry(PopupMarket market, MarketOffer offer)
	{
		// Single fails if the offer has no entry in the grid, or more than one.
		return market.Grid.GetComponentsInChildren<MarketEntry>().Single(e => e.LinkedOffer == offer);
	}

	[Fact]
	public void J44_Market_CreateEditDeleteOffer_BuyMovesResources_UnaffordableAndEmbargoedChecked()
	{
		Nation nation = Play(8, 0.1f); // 5 money: spent on a division, then the AI's first offers come
		Can_Game_UI_Code.Instance.Btn_Production_Click();
		Frames();
		Popup<PopupProduction>().BuildOptionList.GetComponentsInChildren<BuildableEntry>()[0].Click();
		Popup<PopupProduction>().Btn_Build_Click();
		Popup<PopupProduction>().Close_Click();
		Frames();
		NextRound();
		CloseInfos();

		Can_Game_UI_Code.Instance.Btn_Trade_Click();
		Frames();
		PopupMarket market = Popup<PopupMarket>();
		// Turning the material toggle off hides 4 of the 6 offers. It is then turned back on.
		Assert.Equal("Global Market (6 offers found)", market.TitleOffers.text);
		market.ToggleMaterial.isOn = false;
		Assert.Equal("Global Market (2 offers found)", market.TitleOffers.text);
		market.ToggleMaterial.isOn = true;

		// Our offer: 3 oil for money; then 4; then deleted.
		market.Btn_CreateOffer_Click();
		Frames();
		PopupOfferCreate create = Popup<PopupOfferCreate>();
		// Oil is chosen to sell. The asked resource is left as it is, and the check below finds
		// money.
		create.TogglesSellList.Single(t => Texts(t)[0] == "Oil").isOn = true;
		create.InputAmountToSell.text = "3";
		create.Create_Click();
		Frames();
		MarketOffer mine = MarketController.Instance.Offers.Single(o => o.Seller == nation);
		Assert.Equal(new[] { "Oil", "Money", "3" }, new[] { mine.Offering.ResourceName, mine.WannaHave.ResourceName, mine.MaxUnits.ToString() });
		// Showing only our own offers leaves one.
		market.ToggleYours.isOn = true;
		Assert.Equal("Global Market (1 offers found)", market.TitleOffers.text);
		// Clicking our own entry opens the edit window with the current amount.
		Entry(market, mine).Click();
		Frames();
		Assert.Equal(new[] { "Edit offer", "3.00" }, new[] { Popup<PopupOfferCreate>().WindowCaption.text, Popup<PopupOfferCreate>().InputAmountToSell.text });
		Popup<PopupOfferCreate>().InputAmountToSell.text = "4";
		Popup<PopupOfferCreate>().Create_Click();
		Frames();
		// Editing changes the same offer object.
		Assert.Equal(4f, mine.MaxUnits);
		Entry(market, mine).Click();
		Frames();
		Popup<PopupOfferCreate>().Delete_Click();
		Frames();
		Assert.DoesNotContain(mine, MarketController.Instance.Offers);
		Assert.Equal("Global Market (0 offers found)", market.TitleOffers.text);
		market.Btn_CreateOffer_Click(); // an empty amount creates no offer
		Frames();
		Popup<PopupOfferCreate>().InputAmountToSell.text = "";
		Popup<PopupOfferCreate>().Create_Click();
		Assert.DoesNotContain(MarketController.Instance.Offers, o => o.Seller == nation);
		Popup<PopupOfferCreate>().Cancel_Click();
		Frames();
		market.ToggleAll.isOn = true;

		// Nation 3 sells material for all our money, nation 1 metal for money, nation 4 material for oil.
		Nation seller = WorldController.Instance.Nations[4];
		MarketOffer metal = MarketController.Instance.Offers.Single(o => o.Seller == seller && o.Offering.ResourceName == "Metal");
		MarketOffer material = MarketController.Instance.Offers.Single(o => o.Seller == seller && o.Offering.ResourceName == "Material");
		Entry(market, MarketController.Instance.Offers.Single(o => o.Seller == WorldController.Instance.Nations[3])).Click();
		Frames();
		// Buying nation 3's material uses all our money, which leaves none for the next purchase.
		Popup<PopupOfferBuy>().BuyAll_Click();
		Frames();
		Entry(market, MarketController.Instance.Offers.Single(o => o.Seller == WorldController.Instance.Nations[1] && o.Offering.ResourceName == "Metal")).Click();
		Frames();
		Popup<PopupOfferBuy>().InputBuy.text = ""; // cleared while typing
		Frames();
		// An empty amount counts as zero in the total.
		Assert.Equal("(Total costs: 0)", Popup<PopupOfferBuy>().TxtPriceTotal.text);
		Popup<PopupOfferBuy>().BuyAll_Click();
		Frames();
		// With our money spent, buying all of nation 1's metal fails with this message.
		Assert.Contains("Your nation does not have enough ressources for this trade.", Texts(Popup<PopupInfo>()));
		CloseInfos();
		Popup<PopupOfferBuy>().Cancel_Click();
		Frames();
		float[] before = { Res(nation.ResourceMaterial).Amount, Res(nation.ResourceOil).Amount, Res(seller.ResourceMaterial).Amount, Res(seller.ResourceOil).Amount };
		Entry(market, material).Click();
		Frames();
		// Seller's material offer has 0.50 units available.
		Assert.Equal("0.50", Popup<PopupOfferBuy>().TxtAvailable.text);
		Popup<PopupOfferBuy>().BuyAll_Click();
		Frames();
		float[] after = { Res(nation.ResourceMaterial).Amount, Res(nation.ResourceOil).Amount, Res(seller.ResourceMaterial).Amount, Res(seller.ResourceOil).Amount };
		// The trade moves 0.5 material to us and 0.5 oil to the seller, so the price is one oil
		// per unit of material.
		Assert.Equal(new[] { 0.5f, -0.5f, -0.5f, 0.5f }, after.Zip(before, (x, y) => (float)System.Math.Round(x - y, 3)));
		// A bought-out offer is removed, which leaves 4 shown.
		Assert.DoesNotContain(material, MarketController.Instance.Offers);
		Assert.Equal("Global Market (4 offers found)", market.TitleOffers.text);
		market.Close_Click();
		Frames();

		// An embargo on the seller hides its offers from the next round on; offers age.
		Can_Game_UI_Code.Instance.Btn_Diplomacy_Click(seller);
		Frames();
		Popup<PopupDiplomacy>().BtnContractTradeEmbargo_Click();
		Popup<PopupYesNo>().Btn_Yes_Click();
		Popup<PopupDiplomacy>().Close_Click();
		Frames();
		NextRound();
		CloseInfos();
		Can_Game_UI_Code.Instance.Btn_Trade_Click();
		Frames();
		MarketOffer[] shown = Popup<PopupMarket>().Grid.GetComponentsInChildren<MarketEntry>().Select(e => e.LinkedOffer).ToArray();
		Assert.NotEmpty(shown);
		// The embargoed seller's metal offer is hidden from the grid, yet it is still on the
		// market.
		Assert.DoesNotContain(metal, shown);
		Assert.Contains(metal, MarketController.Instance.Offers);
		// By now it is two rounds old.
		Assert.Equal(2, metal.GetAgeInRounds());
	}

	[Fact]
	public void Production_CanAfford_OnlyWhenEveryCostIsWithinTheStock()
	{
		Nation nation = Play(8, 0.04f);
		Buildable b = new GameObject("Costly").AddComponent<Buildable>();
		// Every cost is set exactly to the nation's stock, and CanAfford accepts a cost equal to
		// the stock.
		b.CostsMetal = Res(nation.ResourceMetal).Amount; b.CostsMaterial = Res(nation.ResourceMaterial).Amount;
		b.CostsOil = Res(nation.ResourceOil).Amount; b.CostsMoney = Res(nation.ResourceMoney).Amount;
		b.CostsManpower = Res(nation.ResourceManpower).Amount; b.CostsIndustryPerRound = Res(nation.ResourceIndustry).Amount;
		Assert.True(nation.Production.CanAfford(b));
		System.Action<float>[] raise = { d => b.CostsMetal += d, d => b.CostsMaterial += d, d => b.CostsOil += d,
			d => b.CostsMoney += d, d => b.CostsManpower += d, d => b.CostsIndustryPerRound += d };
		foreach (System.Action<float> r in raise)
		{
			// Raising any one cost 0.5 above the stock makes the build unaffordable. The cost is
			// put back before the next one is tried.
			r(0.5f);
			Assert.False(nation.Production.CanAfford(b));
			r(-0.5f);
		}
	}

	[Fact]
	public void Production_Round_ProgressesWhatItsPointsCover_FinishedDivisionPlacable_FinishedIcbmCounted()
	{
		UnityEngine.Random.InitState(6);
		Nation nation = Play(8, 0.04f); // 5 IP, all in production; rich enough for an ICBM
		TechICBM tech = nation.Research.GetTech<TechICBM>();
		tech.Level = tech.MaxLevel;
		tech.ActivateEffects();
		Production production = nation.Production;
		production.BuildElse(production.PrefabICBM.GetComponent<Buildable>()); // 3 IP a round, 5 rounds
		Division infantry = production.BuildableDivisions[0].GetComponent<Division>();
		for (int i = 0; i < 3; i++)
			production.BuildDivision(infantry); // 1 IP a round, 3 rounds: the third one gets no points
		for (int i = 0; i < 3; i++)
			production.DoNextRound();
		// In each round the ICBM takes 3 IP and the first two infantry 1 IP each, so after three
		// rounds those two divisions are done.
		Assert.Equal(2, production.PlacableDivisions.Count);
		// The ICBM has 2 rounds left, while the third infantry, which got no points, still has 3.
		Assert.Equal(new[] { 2, 3 }, production.CurrentlyBuilding.Select(g => g.GetComponent<Buildable>().RoundsLeft));
		production.DoNextRound();
		production.DoNextRound();
		// Two more rounds finish the ICBM, which is counted in the nation's ICBMs rather than as a
		// division. The third infantry is still queued.
		Assert.Equal(1, nation.ICBMs);
		Assert.Equal(new[] { "Infantry" }, production.CurrentlyBuilding.Select(g => g.GetComponent<Buildable>().BuildName));
	}

	[Fact]
	public void Market_CanBuyNeedsThePriceAndTheGoods_LetBuyMovesBoth()
	{
		Nation buyer = Play(8, 0.04f), seller = WorldController.Instance.Nations[1];
		MarketOffer offer = MarketController.Instance.CreateOffer();
		offer.Seller = seller;
		offer.Offering = Res(seller.ResourceMetal);
		offer.WannaHave = Res(seller.ResourceMoney);
		offer.MaxUnits = 4;
		offer.CostsPerUnit = 2;
		// The seller's amounts are refreshed before they are read.
		seller.UpdateNationalResources();
		float sellerMetal = Res(seller.ResourceMetal).Amount, sellerMoney = Res(seller.ResourceMoney).Amount, buyerMetal = Res(buyer.ResourceMetal).Amount;
		Res(buyer.ResourceMoney).Amount = 1000f;
		// The buyer has plenty of money, but asks for one more unit than the seller's metal.
		Assert.False(MarketController.Instance.CanBuy(offer, sellerMetal + 1, buyer)); // more than the seller has
		Res(buyer.ResourceMoney).Amount = 7.9f;
		// 4 units at 2 each cost 8, so 7.9 falls short and 8 is enough.
		Assert.False(MarketController.Instance.CanBuy(offer, 4, buyer));
		Res(buyer.ResourceMoney).Amount = 8f;
		Assert.True(MarketController.Instance.CanBuy(offer, 4, buyer));

		MarketController.Instance.LetBuy(offer, 1, buyer);
		// A partial buy lowers MaxUnits, and buying the rest removes the offer.
		Assert.Equal(3f, offer.MaxUnits);
		MarketController.Instance.LetBuy(offer, 3, buyer);
		Assert.DoesNotContain(offer, MarketController.Instance.Offers);
		buyer.UpdateNationalResources();
		seller.UpdateNationalResources();
		// Four metal went one way and eight money the other, so the buyer's 8 money is gone.
		Assert.Equal(new[] { buyerMetal + 4, 0f, sellerMetal - 4, sellerMoney + 8 }, new[] { Res(buyer.ResourceMetal).Amount,
			Res(buyer.ResourceMoney).Amount, Res(seller.ResourceMetal).Amount, Res(seller.ResourceMoney).Amount });
	}

	[Fact]
	public void Industry_SupplyRatio_FallsWithTheScarcestResourceAndTheSuppliesShare()
	{
		UnityEngine.Random.InitState(1);
		Nation nation = Play(8, 0.04f);
		Province home = Land(nation);
		for (int i = 0; i < 2; i++)
			MilitaryController.Instance.PlaceNewCorps(Object.Instantiate(nation.Production.BuildableDivisions[0]).GetComponent<Division>(), home);
		Assert.Equal(1f, nation.Industry.GetNeededSuppliesIP()); // 2 x 0.5 IP: 0.5 metal and 0.5 material a round
		// Supplies get 20% and production 80%.
		nation.Industry.SliderSupplies = 0.2f;
		nation.Industry.SliderProduction = 0.8f;
		// Only the home province has metal: 0.25 of the 0.5 needed.
		foreach (Province p in WorldController.Instance.GetOwnedProvinces_Internal(nation))
			p.ResourceMetal.Amount = p == home ? 0.25f : 0f;
		nation.Industry.DoNextRound();
		// Half the needed metal gives a real supplies ratio of 0.5.
		Assert.Equal(0.5f, nation.Industry.GetRealSuppliesRatio(), 4);
		Can_Popups_Code.EnableHiddenPopups();
		Assert.Contains("We are lacking of resources: Metal. We cannot produce the amount of Supplies you have set.\n Our troops will now fight with an effciency of 50% (divisions that need oil have an efficiency of 100%).", Texts(Popup<PopupInfo>()));

		home.ResourceMetal.Amount = 10f;
		nation.Industry.SliderSupplies = 0.1f; // half of what the army needs
		nation.Industry.DoNextRound();
		Assert.Equal(0.5f, nation.Industry.GetRealSuppliesRatio(), 4);
		// Half the supplies use half of the 0.5 metal, so 10 - 0.25 = 9.75 is left.
		Assert.Equal(9.75f, home.ResourceMetal.Amount, 4);
	}

	[Fact]
	public void Research_LockedUntilRequirementsMet_ProgressOnlyWhenPaid()
	{
		Nation nation = Play(8, 0.04f);
		Research r = nation.Research;
		Technology early = r.GetTech<TechEarlyIndustry>(), advanced = r.GetTech<TechAdvancedIndustry>();
		Technology forest = r.GetTech<TechDefForest>(), camouflage = r.GetTech<TechCamouflage>();
		// Level 2 of Early Industry is not enough to unlock Advanced Industry.
		early.Level = 2;
		r.DoNextRound();
		Assert.True(advanced.Locked && camouflage.Locked);
		early.Level = 3; // fully
		forest.Level = 1; // one level
		r.DoNextRound();
		// With both requirements met, both techs are unlocked by the next round.
		Assert.False(advanced.Locked || camouflage.Locked);

		Technology metal = r.GetTech<TechMetal>();
		metal.Active = true;
		Res(nation.ResourceMoney).Amount = 0.5f; // costs 1 a round
		r.DoNextRound();
		// With too little money the tech makes no progress.
		Assert.Equal(metal.NeededTime, metal.TimeLeft);
		Res(nation.ResourceMoney).Amount = 1f;
		r.DoNextRound();
		// Once paid for, the tech loses one round of its time, and the money drops to 0.
		Assert.Equal(new[] { metal.NeededTime - 1, 0 }, new[] { metal.TimeLeft, (int)Res(nation.ResourceMoney).Amount });
	}
}
