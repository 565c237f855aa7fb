// The game side of the scene: the live scene objects (settings, player, cameras,
// loaders) and Loader.GameWorldPrefab with every prefab and the game's data it instantiates.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scene
{
	/// <summary>
	/// Fills the scene in a fixed order: world settings, the save and scenario managers, both
	/// cameras, then the GameWorld object with its controllers and every prefab they reference,
	/// then the Player, and last the Loader that is handed the finished world. The Player step
	/// reads wc.PrefabNation, so it has to come after NationPrefab has run.
	/// </summary>
	static void BuildWorld()
	{
		// Every economy, start-stock and mode value below is written straight into this one
		// component. None is read back here.
		WorldSettings ws = Live("WorldSettings", typeof(WorldSettings)).GetComponent<WorldSettings>();
		// One IP of civil economy or supplies eats half a unit of metal and of material (supplies of
		// oil divisions one unit of oil) and earns two money.
		ws.CostsCivilEcoMetalPerIP = ws.CostsCivilEcoMatPerIP = 0.5f;
		ws.CostsSuppliesMetalPerIP = ws.CostsSuppliesMatPerIP = 0.5f;
		// Oil is charged only through supplies at one unit per IP. Civil economy has no oil cost
		// set here.
		ws.CostsSuppliesOilPerIP = 1f;
		ws.MoneyPerCivilEcoIP = 2f;
		// Manpower has two separate rates, one per civil-structure point and one per province. How
		// the game combines them is not decided here.
		ws.ManpowerRatePerCS = 0.5f; ws.ManpowerRatePerProvince = 0.25f;
		ws.LockForDiplomaticActions = 5; ws.AI_MaxLocalAims = 3;
		// Start stocks: ten rounds of income (clamped to 5..100 by the generator), 5 money per province.
		ws.StartMetalPerIncome = ws.StartOilPerIncome = ws.StartMaterialPerIncome = 10;
		// Money at the start scales with province count, not with income.
		ws.StartMoneyPerProvince = 5;
		ws.FogOfWar = true; ws.AI_Enabled = true;
		ws.Demo_Mode = true; // the Lite version, as shipped
		ws.Debug_Mode = false;

		Live("SavegameManager", typeof(SavegameManager));
		Live("ScenarioLoader", typeof(ScenarioLoader));

		GameObject mainCam = Live("MainCamera", typeof(Camera), typeof(MainCamera), typeof(CamTouchScrolling), typeof(CamTouchZoom));
		// The point light and background are children of the main camera, so they follow it as it
		// scrolls and zooms.
		mainCam.GetComponent<MainCamera>().PointLight = Child(mainCam, "PointLight", typeof(Light)).GetComponent<Light>();
		mainCam.GetComponent<MainCamera>().Background = Child(mainCam, "Background");

		GameObject previewCam = Live("PreviewCamera", typeof(Camera), typeof(PreviewCamera));
		previewCam.GetComponent<PreviewCamera>().Background = Child(previewCam, "Background");

		// The world (Loader.GameWorldPrefab, WorldController first) and the prefabs and data it instantiates.
		GameObject world = Prefab("GameWorld", typeof(WorldController), typeof(WorldGenerator), typeof(WorldLoader), typeof(WorldSaver),
			typeof(MilitaryController), typeof(MarketController), typeof(RelationController));
		// Both components are fetched once so the lines below can fill in their prefab fields.
		WorldController wc = world.GetComponent<WorldController>();
		WorldGenerator wg = world.GetComponent<WorldGenerator>();

		// Terrain: the map modes pick one of 8 sprites by zoom and province scale.
		TerrainType water = Terrain("Water"), plane = Terrain("Plane"), forest = Terrain("Forest"), mountains = Terrain("Mountains"), desert = Terrain("Desert");
		// The chained assignment sets true on one flag of each terrain object. Each prefab is
		// marked by its own flag, not by its name.
		water.Water = plane.Plane = forest.Forest = mountains.Mountains = desert.Desert = true;
		wg.TerrainWaterPrefab = water.gameObject; wg.TerrainPlanePrefab = plane.gameObject; wg.TerrainForestPrefab = forest.gameObject;
		wg.TerrainMountainsPrefab = mountains.gameObject; wg.TerrainDesertPrefab = desert.gameObject;

		// Resources: provinces and nations instantiate the same prefabs (matched by ResourceName);
		// industry, civil structures and material are also province enhancements one can build.
		Resource metal = Res("Metal"), oil = Res("Oil"), material = Res("Material"), manpower = Res("Manpower"),
			industry = Res("Industry"), cs = Res("Civil Structures"), money = Res("Money");
		// As with terrain, each resource prefab gets only its own type flag set to true.
		metal.Metal = oil.Oil = material.Material = manpower.Manpower = industry.Industry = cs.CS = money.Money = true;
		// Adds a ProvinceEnhancement and a Buildable to the Industry resource object itself. Max
		// level 5; costs 5 metal, 5 material and 10 money; 4 rounds at one IP a round.
		Enhancement(industry.gameObject, 5, "Factories add industry points.", 5, 5, 10, 4);
		Enhancement(cs.gameObject, 5, "Towns add manpower.", 2, 5, 10, 3);
		Enhancement(material.gameObject, 3, "Sawmills and quarries add material.", 2, 0, 5, 3);
		// Money is the only resource not handed to the generator. It reaches the nation prefab
		// through NationPrefab instead.
		wg.ResourceMetalPrefab = metal.gameObject; wg.ResourceOilPrefab = oil.gameObject; wg.ResourceMaterialPrefab = material.gameObject;
		wg.ResourceManpowerPrefab = manpower.gameObject; wg.ResourceIndustryPrefab = industry.gameObject; wg.ResourceCSPrefab = cs.gameObject;

		// Random worlds: shares of the provinces that start a region, region sizes, resource chances.
		wg.Amount_Of_Waters = 0.02f; wg.Size_Min_Waters = 2; wg.Size_Max_Waters = 5;
		wg.Amount_Of_Forests = 0.04f; wg.Size_Min_Forests = 2; wg.Size_Max_Forests = 5;
		wg.Amount_Of_Mountains = 0.04f; wg.Size_Min_Mountains = 2; wg.Size_Max_Mountains = 4;
		wg.Amount_Of_Deserts = 0.03f; wg.Size_Min_Deserts = 2; wg.Size_Max_Deserts = 4;
		// Oil has a second, much smaller chance of 0.05 kept apart from the general 0.6. Which one
		// applies is up to the generator.
		wg.Chance_Province_Metal = 0.6f; wg.Chance_Province_Oil = 0.6f; wg.Chance_Province_Oil_Plane = 0.05f;
		wg.Chance_Province_Material = 0.2f; wg.Chance_Province_Industry = 0.15f; wg.Chance_Province_CS = 0.25f;

		// The collider gives each province a click target. UIDContainer is shared with nations and
		// corps.
		GameObject province = Prefab("Province", typeof(Province), typeof(UIDContainer), typeof(SpriteRenderer), typeof(PolygonCollider2D));
		Province p = province.GetComponent<Province>();
		p.StandardSprite = Art("Province"); p.StandardSpriteScale1 = Art("ProvinceScale1");
		p.StripsSprite = Art("Strips"); p.StripsScale1Sprite = Art("StripsScale1");
		GameObject fortress = Prefab("Fortress", typeof(SpriteRenderer));
		// Turns the bare fortress object into an enhancement titled after its name, "Fortress".
		// Max level 3; costs 5 metal, 5 material and 10 money over 4 rounds.
		p.EnhancementFortress = Enhancement(fortress, 3, "Each level makes attacks on the province a third weaker.", 5, 5, 10, 4);
		wc.PrefabProvince = province;

		// The six resource prefabs built above are passed on, so nations and provinces point at
		// the same resource objects.
		wc.PrefabNation = NationPrefab(metal, oil, material, money, manpower, industry);
		wc.FlagSprites = new List<Sprite> { Art("Flag0"), Art("Flag1"), Art("Flag2"), Art("Flag3") };

		// Contracts (duration 0 = infinite).
		wc.PrefabContractWar = Contract<ContractWar>("War", "The nations are at war.", "Do you really want to declare war on this nation?", 0, true, false, false, 5);
		wc.PrefabContractAlliance = Contract<ContractAlliance>("Alliance", "The nations fight together and share what they see.", "Do you want to offer an alliance to this nation?", 0, false, true, false, 0);
		// Lasts 10 rounds, cannot be refused, and only the sender may cancel it. It adds 1 aggro.
		wc.PrefabContractTradeEmbargo = Contract<ContractTradeEmbargo>("Trade Embargo", "The nation cannot buy the sender's offers on the market.", "Do you want to impose a trade embargo on this nation?", 10, true, true, true, 1);
		wc.PrefabContractNonAggression = Contract<ContractNonAggression>("Non-Aggression Pact", "The nations do not attack each other.", "Do you want to offer a non-aggression pact to this nation?", 20, false, true, false, 0);
		// The GetComponent call finds ContractNonAggression because Contract constrains T to
		// ContractGeneral.
		wc.PrefabContractNonAggression.GetComponent<ContractGeneral>().PlayerAutoAcceptable = true;
		wc.PrefabContractWarning = Contract<ContractWarning>("Warning", "The sender warns the nation not to start a war.", "Do you want to warn this nation?", 10, true, true, true, 0);
		// A one-round contract that cannot be refused and cannot be cancelled.
		wc.PrefabContractGift = Contract<ContractGift>("Gift", "The sender hands over a tenth of its resources.", "Do you want to give a tenth of our resources to this nation?", 1, true, false, false, 0);
		// Ten rounds that neither side can cancel. Unlike war and gift, it can be refused.
		wc.PrefabContractPeace = Contract<ContractPeace>("Peace", "The war is over; no new war for a while.", "Do you want to offer peace to this nation?", 10, false, false, false, 0);

		wc.PrefabBorder = Prefab("Border", typeof(Border), typeof(SpriteRenderer));
		wc.PrefabBorder.GetComponent<Border>().BorderSprite = Art("Border");
		wc.PrefabInfoMessage = Prefab("InfoMessage", typeof(InfoMessage));
		wc.PrefabWaypoint = Prefab("Waypoint", typeof(Waypoint), typeof(SpriteRenderer));
		wc.PrefabWaypoint.GetComponent<Waypoint>().SpriteArrow = Art("WaypointArrow");
		wc.PrefabICBMIcon = Prefab("ICBMIcon", typeof(ICBMIcon), typeof(SpriteRenderer));
		wc.PrefabICBMParticles = Prefab("ICBMParticles", typeof(ICBMParticles), typeof(ParticleSystem));
		// Fire is created before Light, so it is the particle object's first child. Code that
		// reaches it by index depends on this order.
		Child(wc.PrefabICBMParticles, "Fire", typeof(ParticleSystem)); // GetChild(0)
		wc.PrefabICBMParticles.GetComponent<ICBMParticles>().EffectLight = Child(wc.PrefabICBMParticles, "Light", typeof(Light)).GetComponent<Light>();
		wc.PassengerShipSprite = Art("PassengerShip");

		// A null parent makes each of these a standalone prefab, unlike the ICBM mode below.
		wc.MapmodePolitical = MapmodePrefab<MapmodePolitical>(null, "Political map: the nations and their armies.");
		wc.MapmodeDiplomacy = MapmodePrefab<MapmodeDiplomacy>(null, "Diplomatic map: click a nation to see its allies, partners and enemies.");
		wc.MapmodePlacing = MapmodePrefab<MapmodePlacing>(null, "Click one of your provinces to place the division.");
		wc.MapmodeNationPicking = MapmodePrefab<MapmodeNationPicking>(null, "Click the nation you want to lead.");
		wc.MapmodeICBM = MapmodePrefab<MapmodeICBM>(world, "Click a province of an enemy at war to target it."); // a child: each world its own (Awake does not instantiate it)

		MilitaryController mc = world.GetComponent<MilitaryController>();
		mc.PrefabCorps = Prefab("Corps", typeof(Corps), typeof(UIDContainer));
		// The army symbol is a child of the corps prefab, and its RectBar is a child of the
		// symbol. Corps holds a direct reference to the symbol so it needs no lookup.
		GameObject symbol = Child(mc.PrefabCorps, "ArmySymbol", typeof(ArmySymbol));
		ArmySymbol armySymbol = Fill(symbol.GetComponent<ArmySymbol>());
		armySymbol.RectBar = Child(symbol, "RectBar", typeof(RectTransform)).GetComponent<RectTransform>();
		mc.PrefabCorps.GetComponent<Corps>().ArmySymbol = armySymbol;
		mc.PrefabBattle = Prefab("Battle", typeof(Battle));
		// Land and water battles use two separate particle prefabs built by the same helper.
		mc.PrefabBattleParticles = Particles("BattleParticles");
		mc.PrefabBattleParticlesWater = Particles("BattleParticlesWater");
		world.GetComponent<MarketController>().PrefabMarketOffer = Prefab("MarketOffer", typeof(MarketOffer));

		GameObject player = Live("Player", typeof(Player), typeof(TutorialController), typeof(StrategicManager));
		// Matches the division objects by name against the name passed to DivisionPrefab. If no
		// division is called "Border Guard", Find returns null and the field stays null.
		player.GetComponent<StrategicManager>().DivBorderGuard = wc.PrefabNation.GetComponent<Production>().BuildableDivisions.Find(d => d.name == "Border Guard");

		// Runs last, so the Loader receives a world whose prefab references are all filled.
		Live("Loader", typeof(Loader)).GetComponent<Loader>().GameWorldPrefab = world;
	}

	/// <summary>The Nation prefab: components in Unity's Awake order, its resources, divisions, ICBM and technologies.</summary>
	static GameObject NationPrefab(Resource metal, Resource oil, Resource material, Resource money, Resource manpower, Resource industry)
	{
		// Besides the nation logic, one prefab carries every AI component.
		GameObject go = Prefab("Nation", typeof(Nation), typeof(Production), typeof(Research), typeof(Industry), typeof(Diplomacy),
			typeof(Statistics), typeof(UIDContainer), typeof(AIMain), typeof(AIDiplomacy), typeof(AIIndustry), typeof(AIMilitary),
			typeof(AIProduction), typeof(AIResearch), typeof(AITrading));
		Nation n = go.GetComponent<Nation>();
		// The nation stores the resource GameObjects, not their Resource components.
		n.ResourceMetal = metal.gameObject; n.ResourceOil = oil.gameObject; n.ResourceMaterial = material.gameObject;
		n.ResourceMoney = money.gameObject; n.ResourceManpower = manpower.gameObject; n.ResourceIndustry = industry.gameObject;

		// Divisions: costs (metal, material, oil, money, manpower, IP a round, rounds), then values at the
		// first and the last tech level (soft/hard attack, organisation, defence, static defence, supply
		// usage, defence factors in forest/plane/mountains/desert).
		Production production = go.GetComponent<Production>();
		// Example, Infantry: costs 2 metal, 2 material, 0 oil, 5 money and 2 manpower, 1 IP a
		// round for 3 rounds. Its soft attack goes from 10 at the first tech level to 20 at the
		// last.
		production.BuildableDivisions = new List<GameObject> {
			DivisionPrefab("Infantry", false, 1, new float[] { 2, 2, 0, 5, 2, 1, 3 },
				new float[] { 10, 2, 60, 6, 8, 0.5f, 1.2f, 1, 1.2f, 0.9f }, new float[] { 20, 6, 90, 12, 16, 0.75f, 1.3f, 1.1f, 1.3f, 1 }),
			DivisionPrefab("Mountain Infantry", false, 3, new float[] { 3, 2, 0, 8, 2, 1, 4 },
				new float[] { 12, 3, 70, 7, 10, 0.75f, 1.2f, 1, 1.5f, 0.9f }, new float[] { 22, 7, 100, 14, 18, 1, 1.3f, 1.1f, 1.6f, 1 }),
			DivisionPrefab("Light Tanks", true, 1, new float[] { 5, 2, 3, 10, 1, 2, 4 },
				new float[] { 14, 10, 50, 8, 6, 1, 0.8f, 1.2f, 0.7f, 1.1f }, new float[] { 24, 18, 80, 14, 10, 1.5f, 0.9f, 1.3f, 0.8f, 1.2f }),
			DivisionPrefab("Heavy Tanks", true, 3, new float[] { 8, 3, 5, 15, 1, 3, 5 },
				new float[] { 18, 16, 60, 12, 8, 1.5f, 0.8f, 1.2f, 0.7f, 1.1f }, new float[] { 30, 28, 90, 20, 14, 2, 0.9f, 1.3f, 0.8f, 1.2f }),
			DivisionPrefab("Border Guard", false, 1, new float[] { 1, 1, 0, 3, 1, 1, 2 },
				new float[] { 4, 1, 40, 4, 14, 0.25f, 1.1f, 1, 1.1f, 1 }, new float[] { 8, 2, 60, 6, 22, 0.25f, 1.2f, 1.1f, 1.2f, 1.1f }),
		};
		// These three lines index the list above by position: 0 is Infantry, 2 is Light Tanks, 4
		// is Border Guard. Reordering the list changes which divisions get the flags.
		production.BuildableDivisions[0].GetComponent<Division>().AI_Standard_Div = true;
		production.BuildableDivisions[2].GetComponent<Division>().AI_Standard_Div = true;
		// The AI never builds the Border Guard. The Player's StrategicManager receives this same
		// division by name.
		production.BuildableDivisions[4].GetComponent<Division>().AI_Never_Build = true;
		production.PrefabICBM = Prefab("ICBM", typeof(Buildable));
		Buildable icbm = production.PrefabICBM.GetComponent<Buildable>();
		// Costs 20 metal, 10 material, 20 oil, 50 money and no manpower, at 3 IP a round for 5
		// rounds.
		Costs(icbm, "ICBM", "A nuclear missile: it wipes out a province's armies, industry and towns.", 20, 10, 20, 50, 0, 3, 5);
		icbm.Locked = true; // until TechICBM reaches its max level

		// Technologies: a level takes NeededTime rounds and costs money each round; Bonus per level.
		Color eco = new Color(0.9f, 0.75f, 0.2f), army = new Color(0.8f, 0.25f, 0.2f), land = new Color(0.3f, 0.6f, 0.3f);
		// Arguments: max level, rounds per level, money per round, bonus per level, colour. Early
		// Industry: 3 levels of 4 rounds at 1 money a round, so 4 money a level and 12 for all
		// three. Its 0.1 bonus gives it a TechWithBonus.
		Technology earlyIndustry = Tech<TechEarlyIndustry>("Early Industry", "+10% industry points per level.", 3, 4, 1, 0.1f, eco);
		Technology advancedIndustry = Tech<TechAdvancedIndustry>("Advanced Industry", "+15% industry points per level.", 3, 6, 2, 0.15f, eco);
		// A bonus of 0 means Tech adds no TechWithBonus. Vehicles act by unlocking tank divisions
		// instead.
		Technology vehicles = Tech<TechVehicles>("Vehicles", "New and better tanks.", 5, 5, 2, 0, army);
		Technology defForest = Tech<TechDefForest>("Forest Defence", "Better defence in forests.", 2, 3, 1, 0.05f, land);
		Technology camouflage = Tech<TechCamouflage>("Camouflage", "Better defence on every terrain.", 2, 4, 1.5f, 0.05f, land);
		// A single level of 10 rounds at 5 money a round, 50 money in all.
		Technology icbmTech = Tech<TechICBM>("ICBM", "Nuclear missiles can be built.", 1, 10, 5, 0, army);
		Technology infantry = Tech<TechInfantry>("Infantry", "New and better infantry.", 5, 5, 1.5f, 0, army);
		infantry.Level = 1; // infantry levels start at 1 (DivisionModernizer: level 1 = start values)
		// Only these three start locked, and each gets a prerequisite below.
		advancedIndustry.Locked = camouflage.Locked = icbmTech.Locked = true;
		// Advanced Industry needs Early Industry fully researched, and the ICBM tech needs
		// Advanced Industry fully researched. Camouflage needs only one level of Forest Defence.
		advancedIndustry.RequiresFully.Add(earlyIndustry);
		icbmTech.RequiresFully.Add(advancedIndustry);
		camouflage.RequiresOneLevel.Add(defForest);
		// The locally held techs are put into the list as the same objects, so the requirement
		// links above point at entries of this list.
		go.GetComponent<Research>().Technologies = new List<GameObject> {
			earlyIndustry.gameObject, advancedIndustry.gameObject,
			Tech<TechMetal>("Metal Extraction", "+10% metal per level.", 3, 4, 1, 0.1f, eco).gameObject,
			Tech<TechOil>("Oil Extraction", "+10% oil per level.", 3, 4, 1, 0.1f, eco).gameObject,
			Tech<TechMaterial>("Material Production", "+10% material per level.", 3, 4, 1, 0.1f, eco).gameObject,
			infantry.gameObject, vehicles.gameObject,
			Tech<TechSupplySystem>("Supply System", "Corps recover faster.", 3, 4, 1, 0.02f, army).gameObject,
			Tech<TechMilitaryEdTraining>("Military Training", "+10% organisation per level.", 3, 5, 1.5f, 0.1f, army).gameObject,
			Tech<TechOffensive>("Offensive Doctrine", "+5% attack per level.", 3, 5, 1.5f, 0.05f, army).gameObject,
			Tech<TechDefensive>("Defensive Doctrine", "-5% damage taken per level.", 3, 5, 1.5f, 0.05f, army).gameObject,
			Tech<TechDefPlane>("Plains Defence", "Better defence on plains.", 2, 3, 1, 0.05f, land).gameObject,
			defForest.gameObject,
			Tech<TechDefMountains>("Mountain Defence", "Better defence in mountains.", 2, 3, 1, 0.05f, land).gameObject,
			Tech<TechDefDesert>("Desert Defence", "Better defence in deserts.", 2, 3, 1, 0.05f, land).gameObject,
			camouflage.gameObject, icbmTech.gameObject,
		};
		// Neutral factors until the first round's research update (DivisionModernizer reads them at once).
		Research r = go.GetComponent<Research>();
		// 1 leaves industry and resource gains unchanged.
		r.BonusIndustry = r.BonusMetalGain = r.BonusOilGain = r.BonusMaterialGain = 1;
		r.InfOrgFactor = r.OffensiveFactor = r.DefensiveFactor = 1;
		// Unlike the other factors, recovery starts at 0.05 rather than 1.
		r.RecoveryFactor = 0.05f;
		return go;
	}

	/// <summary>
	/// costs holds seven values, and s and e ten each, in the order listed in NationPrefab. Index 6
	/// of costs is the round count.
	/// </summary>
	static GameObject DivisionPrefab(string name, bool vehicle, int techLevel, float[] costs, float[] s, float[] e)
	{
		GameObject go = Prefab(name, typeof(Division), typeof(Buildable), typeof(DivisionModernizer));
		Division d = go.GetComponent<Division>();
		d.DivisionName = name;
		// Every vehicle division is a hard target and uses oil; infantry is neither.
		d.HardTarget = d.UsesOil = vehicle;
		// Only the tech level matching the division type is set. The other keeps its default.
		if (vehicle) d.RequiredVehTechLvl = techLevel; else d.RequiredInfTechLvl = techLevel;
		Buildable b = go.GetComponent<Buildable>();
		// The round count arrives as a float and is cast to int, which drops any fraction.
		Costs(b, name, vehicle ? "A tank division: strong, needs oil." : "An infantry division.", costs[0], costs[1], costs[2], costs[3], costs[4], costs[5], (int)costs[6]);
		// Every division starts locked, including Infantry and Border Guard.
		b.Locked = true; // TechInfantry/TechVehicles unlock it at its level
		DivisionModernizer m = go.GetComponent<DivisionModernizer>();
		m.StartSoftAttack = s[0]; m.EndSoftAttack = e[0];
		m.StartHardAttack = s[1]; m.EndHardAttack = e[1];
		// Current and maximum organisation get the same start and end values, so a new division
		// starts at full organisation.
		m.StartOrganisation = m.StartMaxOrganisation = s[2]; m.EndOrganisation = m.EndMaxOrganisation = e[2];
		m.StartDefense = s[3]; m.EndDefense = e[3];
		m.StartStaticDefense = s[4]; m.EndStaticDefense = e[4];
		m.StartSupplyUsage = s[5]; m.EndSupplyUsage = e[5];
		m.StartBonusDefForest = s[6]; m.EndBonusDefForest = e[6];
		m.StartBonusDefPlane = s[7]; m.EndBonusDefPlane = e[7];
		m.StartBonusDefMountains = s[8]; m.EndBonusDefMountains = e[8];
		m.StartBonusDefDesert = s[9]; m.EndBonusDefDesert = e[9];
		return go;
	}

	/// <summary>
	/// Sets the build sprite from Art with the build name, so the sprite is named like the
	/// buildable.
	/// </summary>
	static void Costs(Buildable b, string name, string info, float metal, float material, float oil, float money, float manpower, float ipPerRound, int rounds)
	{
		b.BuildName = name; b.Information = info; b.Sprite = Art(name);
		b.CostsMetal = metal; b.CostsMaterial = material; b.CostsOil = oil; b.CostsMoney = money; b.CostsManpower = manpower;
		b.CostsIndustryPerRound = ipPerRound; b.RoundsToBuild = rounds;
	}

	/// <summary>A province enhancement one can build (one IP a round), named after its object.</summary>
	static ProvinceEnhancement Enhancement(GameObject go, byte maxLevel, string info, float metal, float material, float money, int rounds)
	{
		// Adds to an existing object rather than making a new prefab, so resource objects and the
		// fortress carry enhancement data next to their own components.
		ProvinceEnhancement e = go.AddComponent<ProvinceEnhancement>();
		e.Title = go.name; e.MaxLevel = maxLevel; e.Icon = Art(go.name);
		// Enhancements never cost oil or manpower and always take one IP a round.
		Costs(go.AddComponent<Buildable>(), go.name, info, metal, material, 0, money, 0, 1, rounds);
		return e;
	}

	static Resource Res(string name)
	{
		// The resource name doubles as the prefab name and the icon name. Provinces and nations
		// match on ResourceName.
		GameObject go = Prefab(name, typeof(Resource), typeof(SpriteRenderer));
		Resource r = go.GetComponent<Resource>();
		r.ResourceName = name; r.Icon = Art(name);
		return r;
	}

	static TerrainType Terrain(string name)
	{
		// Needs eight sprites: four for normal scale and four for Scale1, each at full, 75, 50 and
		// 25. The names are built by appending those suffixes to the terrain name.
		TerrainType t = Prefab(name, typeof(TerrainType)).GetComponent<TerrainType>();
		t.Name = name;
		t.TerrainSprite = Art(name); t.TerrainSprite75 = Art(name + "75"); t.TerrainSprite50 = Art(name + "50"); t.TerrainSprite25 = Art(name + "25");
		t.TerrainSpriteScale1 = Art(name + "Scale1"); t.TerrainSpriteScale1_75 = Art(name + "Scale1_75");
		t.TerrainSpriteScale1_50 = Art(name + "Scale1_50"); t.TerrainSpriteScale1_25 = Art(name + "Scale1_25");
		return t;
	}

	static Technology Tech<T>(string name, string description, int maxLevel, int neededTime, float costs, float bonus, Color color) where T : Technology
	{
		GameObject go = Prefab(name, typeof(T));
		// Only techs with a positive bonus get a TechWithBonus, so a 0 bonus leaves the component
		// off entirely.
		if (bonus > 0)
			go.AddComponent<TechWithBonus>().Bonus = bonus;
		// Finds the T component added by Prefab, since T derives from Technology.
		Technology t = go.GetComponent<Technology>();
		t.TechName = name; t.Description = description; t.MaxLevel = maxLevel; t.NeededTime = neededTime;
		t.MoneyCostsPerRound = costs; t.Color = color;
		// Both requirement lists start empty here, so the Add calls in NationPrefab work on every
		// tech.
		t.RequiresFully = new List<Technology>(); t.RequiresOneLevel = new List<Technology>();
		return t;
	}

	static GameObject Contract<T>(string name, string description, string question, int duration, bool notDeniable, bool cancel, bool bySenderOnly, float aggro) where T : ContractGeneral
	{
		GameObject go = Prefab(name, typeof(T));
		ContractGeneral c = go.GetComponent<ContractGeneral>();
		c.ContractName = name; c.Description = description; c.MessageForPopup = question;
		// Infinite is derived, not passed: a duration of 0 means it never runs out.
		c.Duration = duration; c.Infinite = duration == 0; c.NotDeniable = notDeniable;
		c.CanBeCancelled = cancel; c.CanBeCancelledBySenderOnly = bySenderOnly; c.AggroForSender = aggro;
		return go;
	}

	static GameObject MapmodePrefab<T>(GameObject parent, string tooltip) where T : Mapmode
	{
		// A parent makes the mode a child object of that parent. Either way the object is named
		// after the mode's type.
		GameObject go = parent == null ? Prefab(typeof(T).Name, typeof(T)) : Child(parent, typeof(T).Name, typeof(T));
		// Found through the base type, since T derives from Mapmode.
		go.GetComponent<Mapmode>().Tooltip = tooltip;
		return go;
	}

	static GameObject Particles(string name)
	{
		GameObject go = Prefab(name, typeof(BattleParticles), typeof(ParticleSystem), typeof(ParticleSystemRenderer));
		BattleParticles bp = go.GetComponent<BattleParticles>();
		// Each battle effect gets its own light and arrow as children, referenced directly from
		// BattleParticles.
		bp.EffectLight = Child(go, "Light", typeof(Light)).GetComponent<Light>();
		bp.Arrow = Child(go, "Arrow", typeof(SpriteRenderer));
		return go;
	}

	/// <summary>Blank placeholder art: a sprite with no texture.</summary>
	static Sprite Art(string name)
	{
		// Each call creates a new Sprite object, so two calls with the same name give distinct
		// objects that share only the name.
		return new Sprite { name = name };
	}
}
