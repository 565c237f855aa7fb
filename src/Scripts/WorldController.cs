/*
 * Holds the whole game world as one scene-wide singleton and drives each round. It keeps the
 * nations, provinces, water provinces, corps and border sprites, plus two per-nation indices of
 * owned and controlled provinces that SetProvinceOwner and SetProvinceController keep in step with
 * each province's own fields. A world is built by one of three SetupWorld overloads (scenario,
 * generator or XML file), which end with the same map-mode, border and camera steps. DoNextRound
 * starts a coroutine that runs in a fixed order: refuse the player's unanswered offers, AI turns,
 * corps movement, battles, nation updates, deletion of nations without provinces, defeat and
 * victory checks, resources, popups, market, contract cleanup and movement animation. Awake must
 * run before any other script touches Instance or the collections.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine.UI;
using System.Xml;
using UnityEngine.SocialPlatforms;
using UnityEngine.Advertisements;

/// <summary>
/// Other scripts reach this component through the static Instance field, which Awake assigns.
/// </summary>
public class WorldController : MonoBehaviour, XMLManageable {

    #region Singleton
    /// <summary>
    /// Allocates every collection empty and creates the scene objects the rest of the class writes
    /// into. SetupWorld, CreateNation and CreateProvince all assume these collections already
    /// exist.
    /// </summary>
    void Awake()
    {
        Instance = this; // Set the singleton Instance so all other scripts can access the WorldController (replaces FindGameObjectByName)
        // Starts at round 0. ParseFromXML overwrites this when a saved world is loaded.
        Round = 0;

        borders = new List<GameObject>();
        nations = new List<Nation>();
        provinces = new HashSet<Province>();
		allWaters = new HashSet<Province>();
        corpsList = new List<Corps>();

        // Create Mapmodes
        MapmodePolitical = Instantiate(MapmodePolitical);
        MapmodeDiplomacy = Instantiate(MapmodeDiplomacy);
        MapmodePlacing = Instantiate(MapmodePlacing);
        MapmodeNationPicking = Instantiate(MapmodeNationPicking);
        
        MapmodePolitical.transform.SetParent(this.transform);
        MapmodeDiplomacy.transform.SetParent(this.transform);
        MapmodePlacing.transform.SetParent(this.transform);
        MapmodeNationPicking.transform.SetParent(this.transform);

        // Both indices start empty. SetProvinceOwner and SetProvinceController add a nation's key
        // the first time a province is assigned to it.
        NationsOwnedProvinces = new Dictionary<Nation, HashSet<Province>>();
        NationsControlledProvinces = new Dictionary<Nation, HashSet<Province>>();

        InfoMessages = new List<InfoMessage>();

        // Contracts live as child objects of this container. GetAllContracts and CountAllContracts
        // read its children.
        ContainerContracts = new GameObject("Contracts");
        ContainerContracts.transform.SetParent(this.transform);

        // DeleteNation moves removed nations under this object instead of destroying them.
        ContainerDeletedNations = new GameObject("DeletedNations");
        ContainerDeletedNations.transform.SetParent(this.transform);

        // Parent of all waypoint dots. RemoveAllWaypoints and RemoveWaypoints walk its children.
        ContainerWaypoints = new GameObject("Waypoints");
        ContainerWaypoints.transform.SetParent(this.transform);

        ContainerICBMGfx = new GameObject("ContainerICBMGfx");
        ContainerICBMGfx.transform.SetParent(this.transform);

        Oceans = new List<Ocean>();
    }
    #endregion

    #region Getters/Setters
    /// <summary>
    /// Returns the stored set itself, not a copy, so changes to it change the index. For a nation
    /// with no entry it returns a new empty set that is not stored. DeleteNation copies the result
    /// before looping because SetProvinceController removes from this same set.
    /// </summary>
    public HashSet<Province> GetControlledProvinces_Internal(Nation nation)
    {
        if (NationsControlledProvinces.ContainsKey(nation))
            return NationsControlledProvinces[nation];
        else
            return new HashSet<Province>();
    }
    /// <summary>
    /// Keeps only controlled provinces the nation also owns. If a nation controls its own A and an
    /// enemy-owned B, and owns C that an enemy holds, the result is [A].
    /// </summary>
    public List<Province> GetOwnedAndControlledProvinces(Nation nation)
    {
		List<Province> provinces = new List<Province>();
		foreach (Province province in GetControlledProvinces_Internal(nation))
			if (province.OwnedBy == nation)
				provinces.Add(province);
        return provinces;
    }
    /// <summary>
    /// Same filter as GetOwnedAndControlledProvinces but counts instead of building a list.
    /// </summary>
    public int CountOwnedAndControlledProvinces(Nation nation)
    {
        int counter = 0;
        foreach (Province province in GetControlledProvinces_Internal(nation))
            if (province.OwnedBy == nation)
                counter++;
        return counter;
    }
    /// <summary>
    /// Returns a copy, so callers may change ownership while looping over it. There is no fallback
    /// as in CountOwnedProvinces: a nation without an index entry makes the indexer throw
    /// KeyNotFoundException.
    /// </summary>
    public List<Province> GetOwnedProvinces(Nation nation)
    {
        return new List<Province>(NationsOwnedProvinces[nation]);
    }
    /// <summary>
    /// Live set with no copy and no missing-key fallback.
    /// </summary>
    public HashSet<Province> GetOwnedProvinces_Internal(Nation nation)
    {
        return NationsOwnedProvinces[nation];
    }
    /// <summary>
    /// Returns the stored set directly, so callers see later removals made by DeleteProvince.
    /// </summary>
    public HashSet<Province> GetAllWaters_Internal()
    {
        return allWaters;
    }
    /// <summary>
    /// Returns 0 for a nation without an entry. DoNextRound_Co uses this count to find nations to
    /// delete and to detect the player's defeat.
    /// </summary>
    public int CountOwnedProvinces(Nation nation)
    {
        if (NationsOwnedProvinces.ContainsKey(nation))
            return NationsOwnedProvinces[nation].Count;
        else
            return 0;
    }
    /// <summary>
    /// Scans the whole corpsList and collects the divisions of every corps whose OwnedBy matches.
    /// </summary>
    public List<Division> GetDivisionsOf(Nation nation)
    {
        List<Division> list = new List<Division>();

        foreach (Corps corps in corpsList)
            if (corps.OwnedBy == nation)
                list.AddRange(corps.Divisions);

        return list;
    }
    public int CountDivisionsOf(Nation nation)
    {
        int counter = 0;

        foreach (Corps corps in corpsList)
            if (corps.OwnedBy == nation)
                counter += corps.Divisions.Count;

        return counter;
    }
    /// <summary>
    /// Each corps' GetOrg value is cast to int before adding, so fractions are dropped per corps.
    /// Two corps at 2.7 give 4, not 5.
    /// </summary>
    public int GetTotalArmyOrg(Nation nation)
    {
        int totalOrg = 0;

        foreach (Corps corps in corpsList)
            if (corps.OwnedBy == nation)
                totalOrg += (int)corps.GetOrg();

        return totalOrg;
    }
    public List<Corps> GetCorpsOf(Nation nation)
    {
        List<Corps> list = new List<Corps>();

        foreach (Corps corps in corpsList)
            if (corps.OwnedBy == nation)
                list.Add(corps);

        return list;
    }
    public int CountCorpsOf(Nation nation)
    {
        int counter = 0;
        foreach (Corps corps in corpsList)
            if (corps.OwnedBy == nation)
                counter++;
        return counter;
    }
    /// <summary>
    /// Stops at the first matching corps instead of counting them all.
    /// </summary>
    public bool HasCorps(Nation nation)
    {
        foreach (Corps corps in corpsList)
            if (corps.OwnedBy == nation)
                return true;

        return false;
    }
    /// <summary>
    /// Returns the live list. DeleteNation removes from it, so code that may delete nations must
    /// not be iterating this list at the time (see the toDelete list in DoNextRound_Co).
    /// </summary>
    public List<Nation> Nations
    {
        get { return nations; }
    }
    public HashSet<Province> Provinces
    {
        get { return provinces; }
    }
    public List<Corps> CorpsList
    {
        get { return corpsList; }
    }
    #endregion

    #region Scenario / World Creation
    /// <summary>
    /// Fills the world from a scenario, resets all relations, then runs the shared tail: political
    /// map mode for the player's nation, eco view off, side menu hidden, borders rebuilt and camera
    /// centered.
    /// </summary>
    public void SetupWorld(ScenarioEntry scenario)
    {
        ScenarioLoader.Instance.LoadScenario(scenario);
        RelationController.Instance.ResetAllRelations();

        SwitchMapmode(MapmodePolitical, Player.Instance.Controlling);
        SwitchEcoView(false, null);

        Panel_Sidemenu_Code.Instance.gameObject.SetActive(false);

        UpdateNationBorders();

        CenterCamera(Loader.Instance.MainCameraObj);
        MainCamera.Instance.UpdateBackground();
    }
    /// <summary>
    /// Width and Height are set before generation because CenterCamera reads them at the end of
    /// this method.
    /// </summary>
    public void SetupWorld(int width, int height, int amountNations)
    {
        this.Width = width;
        this.Height = height;

        WorldGenerator wg = GetComponent<WorldGenerator>();
        wg.GenerateWorld(width, height, amountNations);
        RelationController.Instance.ResetAllRelations();

        SwitchMapmode(MapmodePolitical, Player.Instance.Controlling);
        SwitchEcoView(false, null);

        Panel_Sidemenu_Code.Instance.gameObject.SetActive(false);

        UpdateNationBorders();

        CenterCamera(Loader.Instance.MainCameraObj);
        MainCamera.Instance.UpdateBackground();
    }
    /// <summary>
    /// XmlDocument.Load throws on a missing file or malformed XML before any world state is
    /// touched.
    /// </summary>
    public void SetupWorld(string xmlPath)
    {
        XmlDocument xml = new XmlDocument();
        xml.Load(xmlPath);

        WorldLoader loader = GetComponent<WorldLoader>();
        loader.LoadWorld(xml);

        SwitchMapmode(MapmodePolitical, Player.Instance.Controlling);
        SwitchEcoView(false, null);
        // Only this overload calls ManageEmitters during setup.
        MilitaryController.Instance.ManageEmitters();

        Panel_Sidemenu_Code.Instance.gameObject.SetActive(false);

        UpdateNationBorders();

        CenterCamera(Loader.Instance.MainCameraObj);
        MainCamera.Instance.UpdateBackground();

        // Attaches a ProvinceMouseController to every loaded province. The other two overloads do
        // not do this here.
        foreach (Province prov in Instance.Provinces)
            prov.gameObject.AddComponent<ProvinceMouseController>();

        // Computes national resources once so the nation panel shown below has values to display.
        foreach (Nation nat in Nations)
            nat.UpdateNationalResources();

        // With a controlled nation, the camera jumps to that nation's central province and
        // overrides the generic CenterCamera position set above.
        if (Player.Instance.Controlling != null)
        {
            Panel_Nation_Code.Instance.Show(Player.Instance.Controlling);
            Instance.CenterCameraOn(MainCamera.CameraInstance, Player.Instance.Controlling);
        }

        // Runs last, after the camera has been positioned.
        MainCamera.Instance.GetComponent<CamTouchZoom>().UpdateMipmaps();
    }
    #endregion

    #region Methods
    /// <summary>
    /// Places the camera at x = Width·0.25 and y = Height·0.18, with z = -10. For Width 100 and
    /// Height 50 that is (25, 9, -10). A null camera is ignored.
    /// </summary>
    public void CenterCamera(Camera cam)
    {
        if(cam != null)
            cam.transform.position = new Vector3(Width * 0.25f, Height * 0.36f / 2f, -10);
    }
    /// <summary>
    /// Does nothing if the camera is null or GetCentralProvince finds no province, which happens
    /// when the nation owns and controls nothing.
    /// </summary>
    public void CenterCameraOn(Camera cam, Nation nation)
    {
        Province prov = GetCentralProvince(nation);
        if(cam != null && prov != null)
            cam.transform.position = new Vector3(prov.transform.position.x, prov.transform.position.y, -10);
    }
    /// <summary>
    /// Keeps NationsOwnedProvinces matching province.OwnedBy: remove from the old owner's set,
    /// create the new owner's set if needed, add, assign, recolor. A null owner leaves the province
    /// in no set and paints it white. Calling it with the current owner still recolors but leaves
    /// the dirty flags alone.
    /// </summary>
    public void SetProvinceOwner(Province province, Nation owner, bool markWorldAsDirty = true)
    {
		// Captured before province.OwnedBy is overwritten below; afterwards the comparison would
		// always be equal.
		bool owner_changed = false;
		if (owner != province.OwnedBy)
			owner_changed = true;
		
        // Remove from owner list
        if (province.OwnedBy != null && NationsOwnedProvinces.ContainsKey(province.OwnedBy))
            NationsOwnedProvinces[province.OwnedBy].Remove(province);

        // Add to new owner list
        if (owner != null && !NationsOwnedProvinces.ContainsKey(owner))
            NationsOwnedProvinces.Add(owner, new HashSet<Province>());

        // Add to new owner
        if (owner != null)
            NationsOwnedProvinces[owner].Add(province);

        // Set New Owner
        province.OwnedBy = owner;

        // Update Color
        if (owner != null)
            province.SetColor(owner.NationColor);
        else // No owner
            province.SetColor(Color.white);

		// A real change of owner sets the dirty flag on every nation's AIMain and every corps.
		// Passing false lets a caller batch many changes and call MarkWorldAsDirty once.
		if (markWorldAsDirty && owner_changed)
		{
			foreach (Nation nation in Nations)
				nation.GetComponent<AIMain>().WorldIsDirty = true;
			foreach (Corps corps in corpsList)
				corps.WorldIsDirty = true;
		}
    }
    /// <summary>
    /// Sets the same flags as SetProvinceOwner does after a real change, but unconditionally.
    /// </summary>
    public void MarkWorldAsDirty()
    {
		foreach (Nation nation in Nations)
			nation.GetComponent<AIMain>().WorldIsDirty = true;
		foreach (Corps corps in corpsList)
			corps.WorldIsDirty = true;
    }

    /// <summary>
    /// Mirror of SetProvinceOwner for NationsControlledProvinces and province.ControlledBy. It does
    /// not recolor; callers such as DeleteNation call UpdateColor themselves.
    /// </summary>
    public void SetProvinceController(Province province, Nation controller, bool markWorldAsDirty = true)
    {
		// Must be computed before ControlledBy is reassigned below.
		bool controller_changed = false;
		if (controller != province.ControlledBy)
			controller_changed = true;
		
        // Remove from controller list
        if (province.ControlledBy != null && NationsControlledProvinces.ContainsKey(province.ControlledBy))
            NationsControlledProvinces[province.ControlledBy].Remove(province);

        // Add to new controller list
        if (controller != null && !NationsControlledProvinces.ContainsKey(controller))
            NationsControlledProvinces.Add(controller, new HashSet<Province>());

        // Add to new controller
        if (controller != null)
            NationsControlledProvinces[controller].Add(province);

        // Set New Controller
        province.ControlledBy = controller;

		if (markWorldAsDirty && controller_changed)
		{
			foreach (Nation nation in Nations)
				nation.GetComponent<AIMain>().WorldIsDirty = true;
			foreach (Corps corps in corpsList)
				corps.WorldIsDirty = true;
		}
    }
    #endregion

    #region Create / Destroy
    /// <summary>
    /// Clones the nation prefab, registers it in nations and gives it a random flag. No entries are
    /// made in the province indices; those appear on its first SetProvinceOwner or
    /// SetProvinceController call.
    /// </summary>
    public Nation CreateNation()
    {
        Nation newNation = Instantiate(PrefabNation).GetComponent<Nation>();
        newNation.World = this;
        nations.Add(newNation);
        newNation.gameObject.transform.SetParent(WorldGenerator.Instance.ContainerNations.transform);

        // The integer Random.Range excludes its upper bound, so the index runs from 0 to Count-1.
        // FlagSprites must hold at least one sprite or the indexer throws.
        newNation.Flag = FlagSprites[UnityEngine.Random.Range(0, FlagSprites.Count)];

        return newNation;
    }
    /// <summary>
    /// Linear search over Nations comparing UIDContainer strings. Returns null when no nation
    /// matches.
    /// </summary>
    public Nation GetNationByUID(string uid)
    {
        foreach (Nation nation in Nations)
            if (nation.GetComponent<UIDContainer>().UID == uid)
                return nation;
        return null;
    }
    /// <summary>
    /// The new province is added to provinces only. It is not put into allWaters or either
    /// ownership index until an owner or controller is set.
    /// </summary>
    public Province CreateProvince()
    {
        Province province = Instantiate(PrefabProvince).GetComponent<Province>();
        WorldGenerator.Instance.CreateTerrainType(WorldGenerator.Instance.TerrainPlanePrefab, province);
        province.transform.SetParent(WorldGenerator.Instance.ContainerProvinces.transform);
        provinces.Add(province);
        return province;
    }
    /// <summary>
    /// Linear search. Returns null when no province carries the UID.
    /// </summary>
    public Province GetProvinceByUID(string uid)
    {
        foreach (Province prov in Provinces)
            if (prov.GetComponent<UIDContainer>().UID == uid)
                return prov;
        return null;
    }
    public Corps GetCorpsByUID(string uid)
    {
        foreach (Corps corps in CorpsList)
            if (corps.GetComponent<UIDContainer>().UID == uid)
                return corps;
        return null;
    }
    #endregion

    #region Borders
    /// <summary>
    /// Rebuilds every border sprite. The previous borders are destroyed and the list cleared, then
    /// each province supplies four parallel lists whose i-th entries describe one segment. All four
    /// lists must have the same length as borderPositions.
    /// </summary>
    public void UpdateNationBorders()
    {
        foreach (GameObject border in borders)
            Destroy(border);
        borders.Clear();

        // Create new Borders
        foreach (Province province in Provinces)
        {
            List<Vector2> borderPositions;
            List<Vector3> borderRotations, borderScales;
            List<Color> borderColors;
            province.GetBorderPositions(out borderPositions, out borderRotations, out borderScales, out borderColors);

            for (int i = 0; i < borderPositions.Count; i++)
            {
                // Each border is parented to its province, so position, scale and rotation below
                // are set relative to that province.
                GameObject border = Instantiate(PrefabBorder, province.transform.position, Quaternion.identity);
                border.transform.SetParent(province.transform);

                // Set Transform (local coordinates)
                border.transform.localPosition = borderPositions[i];
                border.transform.localScale = borderScales[i];
                // The clone starts with identity rotation, so this Rotate call leaves exactly the
                // given Euler angles.
                border.transform.Rotate(borderRotations[i].x, borderRotations[i].y, borderRotations[i].z);

                // Set Gfx
                border.GetComponent<SpriteRenderer>().sprite = border.GetComponent<Border>().BorderSprite;
                border.GetComponent<SpriteRenderer>().color = borderColors[i];

                // Render Black Borders above
                if (borderColors[i] == Color.black)
                {
                    border.GetComponent<SpriteRenderer>().sortingOrder = 1;
                    border.layer = 15; // 15 == clickable_uppper
                }
                else
                {
                    border.GetComponent<SpriteRenderer>().sortingOrder = 0;
                }

                // Add to list
                borders.Add(border);
            }
        }
    }
    #endregion

    #region EcoView
    /// <summary>
    /// Shows Resources if on==true, else hides them 
    /// </summary>
    /// <param name="on"></param>
    public void SwitchEcoView(bool on, Nation nation = null)
    {
        // Returns early when the requested state equals ecoViewOn. A call with the same value but
        // a different nation therefore changes nothing, which is why UpdateCurrentMapmode switches
        // off and then on again.
        if (ecoViewOn != on)
        {
            ecoViewOn = on;

            foreach (Province prov in Provinces)
            {
                // not all (only shown nation)
                if (nation == null || (nation != null && prov.OwnedBy == nation))
                {
                    // Hide all
                    foreach (Resource res in prov.AllResources)
                        res.GetComponent<SpriteRenderer>().enabled = false;

                    // Every resource sprite of the province is hidden first, so turning the view
                    // off leaves all of them hidden. Turning it on shows industry and civil
                    // structures with Amount > 0, and any non-Manpower resource with
                    // ProductionPerRound > 0.
                    if (on)
                    {
                        // Show Industry Hub or Civil Structures
                        if (prov.ResourceIndustry.Amount > 0)
                            prov.ResourceIndustry.GetComponent<SpriteRenderer>().enabled = on;
                        if (prov.ResourceCivilStructures.Amount > 0)
                            prov.ResourceCivilStructures.GetComponent<SpriteRenderer>().enabled = on;

                        // Show Resources with a Production
                        foreach (Resource res in prov.AllResources)
                            if (!res.Manpower && res.ProductionPerRound > 0)
                                res.GetComponent<SpriteRenderer>().enabled = on;
                    }
                }
            }
        }
    }
    #endregion

    #region Rounds
    /// <summary>
    /// Locks the turn button, may show an ad in demo mode, opens the loading popup and hands the
    /// actual work to DoNextRound_Co. The button is unlocked again as the coroutine's last step.
    /// </summary>
    public void DoNextRound()
    {
        // Disable Next Round Button to prevent spamming
        Panel_Mapmode_Code.Instance.TurnButton.interactable = false;

        #region Ad
        if (WorldSettings.Instance.Demo_Mode)
        {
            // The first call in demo mode always tries an ad; after that, at most once every 5
            // minutes. The timer restarts even when no ad was ready, so a missed ad waits another
            // 5 minutes.
            if (AdsTimer == null || (AdsTimer != null && AdsTimer.Elapsed.TotalMinutes >= 5))
            {
                if (Advertisement.IsReady())
                {
                    Advertisement.debugLevel = Advertisement.DebugLevel.None;
                    Advertisement.Show();
                }
                AdsTimer = new Stopwatch();
                AdsTimer.Start();
            }
        }
        #endregion

        Can_Popups_Code.CreatePopupLoading();

        // Running the round as a coroutine lets the loading popup created above be drawn before
        // the heavy work starts.
        StartCoroutine("DoNextRound_Co");
    }

    IEnumerator DoNextRound_Co()
    {
        // Waits one frame before any calculation.
        yield return null;

        // Auto refuse open offers
        StartWatch();
        {
            // Treats the player's silence as a refusal: each request still shown in the panel that
            // is an offer or invitation, deniable and not yet processed is refused before AIs act.
            // The panel is then emptied.
            if (Player.Instance.Controlling != null)
            {
                foreach (RequestEntry entry in Panel_Requests.Instance.GetShownRequests())
                {
                    if (entry.LinkedMessage != null &&
                        (entry.LinkedMessage.IsOffer || entry.LinkedMessage.IsInvitation) &&
                        (entry.LinkedMessage.RelatedContract.NotDeniable == false) &&
						!entry.LinkedMessage.AlreadyProcessed)
                    {
                        Player.Instance.Controlling.Diplomacy.Refuse(entry.LinkedMessage);
                    }
                }
            }

            Panel_Requests.Instance.ClearMessageEntries();
        }
        StopWatch("Notifications");

        // AIs think
        StartWatch();
        {
            // Only non-player nations think, and only when AI is enabled in the world settings.
            if (WorldSettings.Instance.AI_Enabled)
                foreach (Nation nat in Nations)
                    if (nat != Player.Instance.Controlling)
                        nat.GetComponent<AIMain>().DoNextRound();
        }
        StopWatch("KIs");

        // Move Corps
        StartWatch();
        {
			// Moves corps nation by nation. The pathfinder map is initialized at most once per
			// nation per round: only when one of its corps is about to move and either that corps
			// sees a dirty world or the pathfinder was last built for another nation. initDone
			// stays false if the first mover finds the map current, so a later corps of the same
			// nation can still trigger the rebuild.
			foreach (Nation nat in Nations)
			{
				// Update pathfinder map (also used heavily for cause to war estimations)
				bool initDone = false;
				foreach (Corps corps in corpsList)
				{
					if (corps.OwnedBy == nat)
					{
						// Update pathfinder map
						bool willMove = false;
						// Corps that are fighting do not move this round even with a move order.
						if (corps.HasMoveOrder() && corps.InBattles.Count == 0)
						{
							if (!corps.GetMoveTarget().AbandonedBy(corps.OwnedBy)) // Prevent corps suicide
							{
								willMove = true;
								
								// One time update pathfinder map if dirty and this nation may move this round
								if (!initDone)
								{ 
									if (corps.WorldIsDirty || Pathfinder.GetLastPerspective() != corps.OwnedBy)
                                    {
										corps.WorldIsDirty = true;
										
                                        initDone = true;
                                        Pathfinder.InitializeMap(corps.OwnedBy, false, false, false, false);
                                    }
								}
							}
							else // Cancel move, because not allowed to terminate the target (last province) -> Corps suicide
							{
								// A move into a province the owner would abandon is replaced by an
								// order to stay at the current place.
								MilitaryController.Instance.GiveOrderMove(corps, corps.GetPlace());
							}
						}

                        corps.DoNextRound();
                        
                        // bug fix: corps now moves from old location into enemies territory!
						// Now stops at enemy, so that corps move from old location into attacked enemy corps at the end of round!
						if (willMove && corps.GetPlace().HasMoreThan1Nation())
						{
							foreach (Corps enemy in corps.GetPlace().GetCorpsArray())
                            {
								if (enemy.OwnedBy != corps.OwnedBy && enemy != corps && corps.OwnedBy.Diplomacy.HasPendingOrActive<ContractWar>(new Nation[] { corps.OwnedBy, enemy.OwnedBy }))
								{
									if (enemy.GetMoveTarget() == corps.OldPlace) // From the province of the first corps where the corps is allowed to move to
									{
										MilitaryController.Instance.GiveOrderMove(enemy, enemy.GetPlace());
									}
								}
							} 
						}
					}
				}
			}
        }
        StopWatch("Corps");

        // Managing Military Stuff
        StartWatch();
        {
            // Runs after every corps has moved, so battles, blockades and surrenders see this
            // round's final positions.
            MilitaryController.Instance.CheckForRetreats();
            MilitaryController.Instance.DeleteObsoleteBattles();
            MilitaryController.Instance.CheckForSeaBlockades();
            MilitaryController.Instance.CheckForNewBattles();
            MilitaryController.Instance.CheckForJoiningBattles();
            MilitaryController.Instance.ManageSurrenders();
            MilitaryController.Instance.ManageEmitters();
            MilitaryController.Instance.ExecuteICBMs();
        }
        StopWatch("Milit. Controller");

        // Do updates
        StartWatch();
        {
            // Provinces update their controller and army symbol after the military step, so
            // captures made this round are reflected before nations compute their turn.
            foreach (Province prov in Provinces)
            {
                prov.UpdateControllingNation();
                prov.UpdateArmySymbol();
            }
        }
        StopWatch("Provinzen");
        StartWatch();
        {
            foreach (Nation nat in Nations)
			{
                nat.DoNextRound();
				nat.GetComponent<Statistics>().UpdateRating();
			}
        }
        StopWatch("Nationen");

        // Delete Nation if he has no more provinces
        {
            // Deletions are collected first and done afterwards, because DeleteNation removes from
            // Nations and changing a List during its foreach throws InvalidOperationException.
            List<Nation> toDelete = null;
            foreach(Nation nat in Nations)
                if (CountOwnedProvinces(nat) == 0)
                {
                    if (toDelete == null)
                        toDelete = new List<Nation>();
                    toDelete.Add(nat);
                }
            if (toDelete != null)
                foreach (Nation nat in toDelete)
                    DeleteNation(nat);
        }

        // Check Defeat
        if (Player.Instance.Controlling != null && CountOwnedProvinces(Player.Instance.Controlling) == 0)
        {
            Player_Lost();
            Can_Popups_Code.ClosePopupLoading();
            yield break; // no further calculations (break)
        }

        // Check Victory
        if (Nations.Count == 1 && Nations[0] == Player.Instance.Controlling && Player.Instance.Controlling != null)
        {
            Player_Won();
            Can_Popups_Code.ClosePopupLoading();
            yield break; // no further calculations (break)
        }

        StartWatch();
        // Runs only when the game has not ended this round.
        MilitaryController.Instance.RegenerateCorps();
        StopWatch("Regeneration");

        StartWatch();
        foreach (Nation nat in Nations)
        {
            // Resources are recomputed so the nation panel shown next has this round's values.
            nat.UpdateNationalResources();
        }
        StopWatch("Ressourcen");
        
        if (Player.Instance.Controlling != null)
            Panel_Nation_Code.Instance.Show(Player.Instance.Controlling);

        // Update Display
        StartWatch();
        // Redraws the current map mode and eco view for the player's perspective.
        UpdateCurrentMapmode(Player.Instance.Controlling);
        StopWatch("Mapmode");

		Panel_Province_Code.Instance.UpdateData();
		Panel_Corps_Code.Instance.UpdateData();

        StartWatch();
        // Shows the player this round's queued info messages and diplomatic results, and fills the
        // request panel that the next round auto-refuses.
        CreateSummaryPopups();
        StopWatch("Summary Popups");

        StartWatch();
        // AIs answer incoming contracts only after the player's messages have been turned into
        // popups and requests.
        if (WorldSettings.Instance.AI_Enabled)
            foreach (Nation nat in Nations)
                if (nat != Player.Instance.Controlling)
                    nat.GetComponent<AIDiplomacy>().CheckIncomingContracts();
        StopWatch("KI Inc. Verträge");
        StartWatch();
        // Resources are recomputed a second time after the AI contract step, and the nation panel
        // is shown again.
        foreach (Nation nat in Nations)
        {
            nat.UpdateNationalResources();
        }
        if (Player.Instance.Controlling != null)
            Panel_Nation_Code.Instance.Show(Player.Instance.Controlling);
        StopWatch("Ressourcen + Panel_Nation");

        StartWatch();
        MarketController.Instance.DoNextRound();
        StopWatch("Market");

        StartWatch();
        // Contracts are removed first, then messages. Messages whose contract lost its initiator
        // are caught by CleanDiplomaticMessages.
        DeleteObsoleteContracts();
        CleanDiplomaticMessages();
        StopWatch("Verträge säubern");

        // Strategic Orders Popups
        StartWatch();
        {
            if (Player.Instance.Controlling != null)
                Player.Instance.gameObject.GetComponent<StrategicManager>().DoNextRound();
        }
        StopWatch("Strategic Orders");

        Can_Popups_Code.ClosePopupLoading();
        // Incremented only after all calculations and after the loading popup closes.
        Round++;
        Can_Game_UI_Code.Instance.UpdateRoundPanel();

        StartWatch();
        // Runs after the round counter is updated, once every position for this round is final.
        AnimateCorpsMovements();
        StopWatch("Animate Corps");

        // Show Tooltips
        Player.Instance.Tutorials.ShowTips();
        Player.Instance.Tutorials.ShowTutorials();

        // Enable Next Round Button
        Panel_Mapmode_Code.Instance.TurnButton.interactable = true;
    }

    /// <summary>
    /// Removes contracts that have at most one member or no initiator. A contract still referenced
    /// by some nation's incoming offer or invitation is kept, but only while its initiator exists.
    /// Example: an alliance whose members list holds only A, initiator A, no pending offer, is
    /// dropped from A's current contracts, A's outgoing messages about it are removed and the
    /// object is destroyed.
    /// </summary>
    void DeleteObsoleteContracts()
    {
        bool pendingNations = false;
        // Check for obsolete contracts (No members or initiator no longer exists)
        if (CountAllContracts() > 0)
        {
            foreach (ContractGeneral contract in GetAllContracts())
            {
                bool wasOffer = false;

                if (contract.Members.Count <= 1 || contract.Initiator == null)
                {
                    // Don't delete no political related contracts, because the message are delete later at CleanUpMessages
					
                    foreach (Nation nat in Nations)
                        foreach (DiplomaticMessage msg in nat.Diplomacy.IncomingMessages)
                            if (msg.RelatedContract == contract)
                                if (msg.IsOffer || msg.IsInvitation)
                                    if (contract.Initiator != null)
                                    {
                                        wasOffer = true;
                                        break;
                                    }

                    if (!wasOffer)
                    {
                        // Remove from Nation
                        foreach (Nation nat in contract.Members)
                        {
                            nat.Diplomacy.GetCurrentContracts_Internal().Remove(contract);

                            List<DiplomaticMessage> delList = null;
                            foreach (DiplomaticMessage msg in nat.Diplomacy.OutgoingMessages)
                                if (msg.RelatedContract == contract)
                                {
                                    if (delList == null)
                                        delList = new List<DiplomaticMessage>();

                                    delList.Add(msg);
                                }
                            if (delList != null)
                                foreach (DiplomaticMessage msg in delList)
                                    nat.Diplomacy.OutgoingMessages.Remove(msg);
                        }

                        // Remove from List
                        Destroy(contract.gameObject);
                        // Once any contract has been destroyed, AI-enabled nations are told to
                        // strip nulls from their send queues, since destroyed Unity objects
                        // compare equal to null.
                        pendingNations = true;
                    }
                }
            }
        }

        if (pendingNations)
            foreach (Nation nat in Nations)
                if (nat.GetComponent<AIMain>().enabled)
                    nat.GetComponent<AIDiplomacy>().ClearSendQueueFromNulls();
    }
    /// <summary>
    /// For each nation, a first pass only checks whether any message qualifies. The removing pass
    /// runs over a copy so the real lists can shrink, and removes each message from both the
    /// holder's list and the counterpart's list. A message qualifies if it is processed, its
    /// counterpart is no longer in Nations, or its contract has lost its initiator.
    /// </summary>
    void CleanDiplomaticMessages()
    {
        foreach (Nation nat in Nations)
        {
            // Check for existing Messages
            bool delIncoming = false;
            bool delOutgoing = false;

            foreach (DiplomaticMessage msg in nat.Diplomacy.IncomingMessages)
                if (msg.AlreadyProcessed || !Nations.Contains(msg.Sender) || (msg.RelatedContract != null && msg.RelatedContract.Initiator == null))
                {
                    delIncoming = true;
                    break;
                }
            foreach (DiplomaticMessage msg in nat.Diplomacy.OutgoingMessages)
                if (msg.AlreadyProcessed || !Nations.Contains(msg.Receiver) || (msg.RelatedContract != null && msg.RelatedContract.Initiator == null))
                {
                    delOutgoing = true;
                    break;
                }

            if (delIncoming)
                foreach (DiplomaticMessage msg in new List<DiplomaticMessage>(nat.Diplomacy.IncomingMessages))
                    if (msg.AlreadyProcessed || !Nations.Contains(msg.Sender) || (msg.RelatedContract != null && msg.RelatedContract.Initiator == null))
                    {
                        nat.Diplomacy.IncomingMessages.Remove(msg);
                        msg.Sender.Diplomacy.OutgoingMessages.Remove(msg);
                    }

            if (delOutgoing)
                foreach (DiplomaticMessage msg in new List<DiplomaticMessage>(nat.Diplomacy.OutgoingMessages))
                    if (msg.AlreadyProcessed || !Nations.Contains(msg.Receiver) || (msg.RelatedContract != null && msg.RelatedContract.Initiator == null))
                    {
                        nat.Diplomacy.OutgoingMessages.Remove(msg);
                        msg.Receiver.Diplomacy.IncomingMessages.Remove(msg);
                    }
        }
    }
    /// <summary>
    /// Turns the round's queued events into popups, news and requests for the player.
    /// </summary>
    void CreateSummaryPopups()
    {
        Nation player = Player.Instance.Controlling;

        #region Info Messages (General)
        // An info message is shown unless it is marked HideIfPlayerIsRelated, a player exists and
        // the player is among its RelatedNations. Marked messages that name the player are
        // skipped, since the player saw the event directly.
        foreach (InfoMessage info in InfoMessages)
            if ((player != null && info.HideIfPlayerIsRelated && !info.RelatedNations.Contains(Player.Instance.Controlling)) ||
                (info.HideIfPlayerIsRelated == false || player == null))
            {
                if (!info.IsNewsItem)
                    Can_Popups_Code.CreatePopupInfo("Information",
                                                        info.Content,
                                                        false,
                                                        info.RelatedNations.ToArray());
                else
                    Panel_News.Instance.CreateNews(info.Content, info.RelatedNations.ToArray());
            }
        // Every queued message is destroyed and the queue cleared whether it was shown or not, so
        // each one has only one chance to appear.
        foreach (InfoMessage info in InfoMessages)
            Destroy(info.gameObject);
        InfoMessages.Clear();
        #endregion

        // Hidden Popups
        Can_Popups_Code.EnableHiddenPopups();
        
        if (player != null)
        {
            #region Placable Divisions
            // Adds a news line when the player still has divisions waiting to be placed.
            int placableDivisions = player.Production.PlacableDivisions.Count;
            if (placableDivisions > 0)
                Panel_News.Instance.CreateNews("We have " + placableDivisions + " divisions that can be placed.");
            #endregion

            #region Diplomacy
            foreach (DiplomaticMessage msg in player.Diplomacy.IncomingMessages)
                if ((!msg.AlreadyProcessed && !msg.AlreadyProcessed) || true)
                {
                    // Accepted deniable contracts get a popup. A war offer always gets a popup.
                    // Non-war undeniable offers become news. Each handled message is marked
                    // processed so the later passes skip it.
                    if (msg.Accepted && !msg.RelatedContract.NotDeniable)
                    {
                        Can_Popups_Code.CreatePopupInfo(msg.RelatedContract.ContractName,
                                                            "They have accepted our diplomatic offer:\n" +
                                                            msg.RelatedContract.ContractName,
                                                            false,
                                                            msg.Sender);
                        msg.AlreadyProcessed = true;
                    }

                    if (msg.IsOffer && msg.RelatedContract is ContractWar)
                    {
                        Can_Popups_Code.CreatePopupInfo(msg.RelatedContract.ContractName,
                                                            "The nation above has declared war on us!",
                                                            false,
                                                            msg.Sender);
                        msg.AlreadyProcessed = true;
                    }

                    if (msg.IsOffer && 
                        !(msg.RelatedContract is ContractWar) &&
                        msg.RelatedContract.NotDeniable)
                    {
                        Panel_News.Instance.CreateNews("A nation (right) sent us a contract:\n"+ msg.RelatedContract.ContractName, msg.Sender);
                        msg.AlreadyProcessed = true;
                    }
                }

            // Declined messages not handled above get a refusal popup.
            foreach (DiplomaticMessage msg in player.Diplomacy.IncomingMessages)
                if (msg.Declined && !msg.AlreadyProcessed)
                {
                    Can_Popups_Code.CreatePopupInfo(msg.RelatedContract.ContractName,
                                                        "They refused our diplomatic offer:\n" +
                                                        msg.RelatedContract.ContractName,
                                                        false,
                                                        msg.Sender);
                    msg.AlreadyProcessed = true;
                }

            // Every canceled message is marked processed, but only the contract types not listed
            // here produce a popup.
            foreach (DiplomaticMessage msg in player.Diplomacy.IncomingMessages)
                if (msg.Canceled && !msg.AlreadyProcessed)
                {
                    // - Don't show if relation is canceled by war (already shown above)
                    // - Don't show if it is a gift (where the cancel message just says earlier termination...)
                    // - Don't show limiting contracts
                    if (!(msg.RelatedContract is ContractWar) && !(msg.RelatedContract is ContractGift) &&
                        !(msg.RelatedContract is ContractWarning) && !(msg.RelatedContract is ContractNonAggression) &&
                        !(msg.RelatedContract is ContractTradeEmbargo))
                    {
                        Can_Popups_Code.CreatePopupInfo(msg.RelatedContract.ContractName,
                                                            "They canceled the following contract: " +
                                                            msg.RelatedContract.ContractName,
                                                            false,
                                                            msg.Sender);
                    }
                    msg.AlreadyProcessed = true;
                }

            // Open deniable offers and invitations with a living initiator go to the request
            // panel. An auto-accept entry for this sender and contract name accepts at once and
            // refreshes the map. Peace offers become a popup when the player's warpoints against
            // the sender equal -100 or the player controls no province; otherwise they become a
            // request.
            foreach (DiplomaticMessage msg in player.Diplomacy.IncomingMessages)
                if (msg.IsInvitation || msg.IsOffer)
                    if (!msg.RelatedContract.NotDeniable && !msg.AlreadyProcessed && msg.RelatedContract.Initiator != null)
                    {
                        if (!(msg.RelatedContract is ContractPeace))
                        {
                            if (!Player.Instance.HasContractInAutoAccept(msg.Sender, msg.RelatedContract.ContractName))
                            {
                                Panel_Requests.Instance.CreateEntry(msg);
                                Panel_Requests.Instance.gameObject.SetActive(true);
                            }
                            else
                            {
                                Player.Instance.Controlling.Diplomacy.Accept(msg);
                                Instance.UpdateCurrentMapmode(Player.Instance.Controlling);
                            }
                        }
                        else
                        {
                            // Don't create a request, create a peace popup always, because it will determine warpoints
                            if (Player.Instance.Controlling.GetComponent<AIMain>().GetWarpoints(msg.Sender) == -100 ||
                                Instance.GetControlledProvinces_Internal(Player.Instance.Controlling).Count == 0)
                            {
                                Can_Popups_Code.CreatePopupRequest(msg);
                            }
                            else
                            {
                                Panel_Requests.Instance.CreateEntry(msg);
                                Panel_Requests.Instance.gameObject.SetActive(true);
                            }
                        }
                    }

            Panel_Requests.Instance.ClearObsolete();
            #endregion
        }
    }
    /// <summary>
    /// EcoView and CurrentMapmode is refreshed
    /// </summary>
    public void UpdateCurrentMapmode(Nation viewer)
    {
        SwitchMapmode(CurrentMapmode, viewer);
        bool on = ecoViewOn;
        SwitchEcoView(false);
        SwitchEcoView(on);
    }
    #endregion

    #region Mapmodes/EcoView
    /// <summary>
    /// Hides the old map mode only when it differs from the new one, and always calls Activate so
    /// the colors are redrawn even for the same mode and a new viewer.
    /// </summary>
    public void SwitchMapmode(GameObject mapmode, Nation viewer, bool showTooltip = false)
    {
        // Disable Old
        if (CurrentMapmode != null && mapmode != CurrentMapmode)
            CurrentMapmode.SetActive(false);

        // Enable New
        if (mapmode != CurrentMapmode)
            mapmode.SetActive(true);

        // Redo colors
        mapmode.GetComponent<Mapmode>().Activate(viewer);

        // CurrentMapmode is null until the first call. The first SetupWorld call sets it before
        // UpdateCurrentMapmode can run.
        CurrentMapmode = mapmode;

        if (showTooltip)
        {
            RectTransform rect = Can_Tooltips.Instance.GetComponent<RectTransform>();
            Can_Tooltips.Instance.CreateTooltipXY(mapmode.GetComponent<Mapmode>().Tooltip, rect.rect.width / 2f, 100f, rect.rect.width * 0.5f, 50f, 2.5f, 0.5f);
        }
    }
    #endregion

    #region Actions
    /// <summary>
    /// Reacts only in the political map mode while the game UI is active, the mouse is not over the
    /// GUI and no popup is open.
    /// </summary>
    public void Province_Click(Province clicked)
    {
        if (CurrentMapmode == MapmodePolitical && Can_Game_UI_Code.Instance != null && Can_Game_UI_Code.IsActive() && 
            !Can_Game_UI_Code.Instance.IsMouseOnGui() && !Can_Popups_Code.HasActivePopups())
        {
            List<Corps> selectedCorps = Player.Instance.GetSelectedCorps();
            // With corps selected, the click becomes a move order for each selected corps that has
            // not surrendered and has org above 0. Each gets deselected and its path drawn.
            if (selectedCorps.Count > 0)
            {
                // Move all selected corps here
                foreach (Corps corps in selectedCorps)
                {
                    if (!corps.Surrendered && corps.GetOrg() > 0)
                    {
                        MilitaryController.Instance.GiveOrderMove(corps, clicked);
                        corps.Selected = false;
                        CreateWaypoints(corps, true);
                        Panel_Corps_Code.Instance.MarkEntriesAsDirty();
                    }
                }
                // The paths drawn just above are handed to FadeOut along with every other waypoint
                // on the map.
                RemoveAllWaypoints();
            }
            else
            {
                // With nothing selected, a click toggles the province's selection. If the player
                // has no corps there, the province panel opens (land only). Otherwise the corps
                // panel for that province opens.
                if (!clicked.Selected)
                {
                    // No unit in the province -> show Province Info
                    if (clicked.CountCorpsOf(Player.Instance.Controlling) == 0)
                    {
                        clicked.Selected = true;

                        if (!clicked.Terrain.Water)
                        {
                            Panel_Sidemenu_Code.Instance.gameObject.SetActive(true);
                            Panel_Sidemenu_Code.Instance.ShowProvince(clicked);
                        }
                        else
                        {
                            Panel_Sidemenu_Code.Instance.gameObject.SetActive(false);
                        }
                    }
                    // Unit in the province -> show only that Corps
                    else
                    {
                        Panel_Sidemenu_Code.Instance.gameObject.SetActive(true);
                        Panel_Sidemenu_Code.Instance.ShowCorps(clicked);
                        clicked.Selected = true;
                    }
                }
                else
                {
                    clicked.Selected = false;
                    Panel_Sidemenu_Code.Instance.gameObject.SetActive(false);
                }
            }
        }
    }
    #endregion

    #region Other Methods
    /// <summary>
    /// Queues a message for the next CreateSummaryPopups call, which shows or skips it and then
    /// destroys it.
    /// </summary>
    public void CreateInfoMessage(string content, bool hideIfPlayerIsRelated, bool showAsNewsItem, params Nation[] nations)
    {
        GameObject infoObject = Instantiate(PrefabInfoMessage);
        infoObject.transform.SetParent(this.transform);
        InfoMessage msg = infoObject.GetComponent<InfoMessage>();
        msg.HideIfPlayerIsRelated = hideIfPlayerIsRelated;
        msg.Content = content;
        msg.RelatedNations.AddRange(nations);
        msg.IsNewsItem = showAsNewsItem;
        InfoMessages.Add(msg);
    }
    /// <summary>
    /// Used by the WorldGenerator to make a center province of a nations provinces (for Relation calcuations )
    /// </summary>
    /// <param name="nation"></param>
    public Province GetCentralProvince(Nation nation)
    {
        List<Province> nationsProv = GetOwnedAndControlledProvinces(nation);

        float? left = null, right = null, top = null, bottom = null;

        foreach (Province prov in nationsProv)
        {
            // Left
            if (left == null || (left != null && prov.transform.position.x < left))
                left = prov.transform.position.x;

            // Right
            if (right == null || (right != null && prov.transform.position.x > right))
                right = prov.transform.position.x;

            // Top
            if (top == null || (top != null && prov.transform.position.y < top))
                top = prov.transform.position.y;

            // Bottom
            if (bottom == null || (bottom != null && prov.transform.position.y > bottom))
                bottom = prov.transform.position.y;

        }

        Province winner = null;

        if (left != null && right != null && top != null && bottom != null)
        {
            // Only x and y are used. Vector2.Distance below also drops the z of the province
            // positions.
            Vector2 mid = new Vector2((left.Value + right.Value) / 2f, (top.Value + bottom.Value) / 2f);
            float smallestDistance = 0;

            foreach (Province prov in nationsProv)
                if (winner == null || Vector2.Distance(prov.transform.position, mid) < smallestDistance)
                {
                    winner = prov;
                    smallestDistance = Vector2.Distance(prov.transform.position, mid);
                }
        }

        return winner;
    }
    /// <summary>
    /// Removes each province from every nation's entries in both indices, from every neighbour list
    /// and from the world sets. It then parents the provinces to a temporary object and destroys
    /// that object, which destroys them with it. The indexer requires every nation in Nations to
    /// have entries in both indices, or it throws KeyNotFoundException.
    /// </summary>
    public void DeleteProvince(IEnumerable<Province> provinces)
    {
        GameObject toDelete = new GameObject("todelete");
        foreach (Province prov in provinces)
        {
            foreach (Nation nat in Nations)
            {
                this.NationsControlledProvinces[nat].Remove(prov);
                this.NationsOwnedProvinces[nat].Remove(prov);
            }

            foreach (Province provNeighbour in Provinces)
                provNeighbour.Neighbours.Remove(prov);

            Provinces.Remove(prov);
            allWaters.Remove(prov);
			
            prov.transform.SetParent(toDelete.transform);
        }

        Destroy(toDelete);
    }
    /// <summary>
    /// Iterates the dictionary keys rather than Nations, so nations without an index entry are no
    /// problem. Only the value sets change, not the dictionaries, so iterating Keys stays valid.
    /// </summary>
    public void DeleteProvince(Province prov)
    {
        this.Provinces.Remove(prov);
        this.allWaters.Remove(prov);

        foreach (Nation nat in NationsControlledProvinces.Keys)
            NationsControlledProvinces[nat].Remove(prov);
        foreach (Nation nat in NationsOwnedProvinces.Keys)
            NationsOwnedProvinces[nat].Remove(prov);

        foreach (Province provNeighbour in Provinces)
            provNeighbour.Neighbours.Remove(prov);

        Destroy(prov.gameObject);
    }
    /// <summary>
    /// Removes Corps and Contracts of a Nation. Changes Owner and Controller of Provinces
    /// </summary>
    /// <param name="toDelete"></param>
    public void DeleteNation(Nation toDelete)
    {
		// Delete Corps of nation
		foreach (Corps corps in GetCorpsOf(toDelete))
		{
			foreach (Battle battle in MilitaryController.Instance.Battles)
				battle.LetLeave(corps);
			MilitaryController.Instance.DeleteCorps(corps);
		}

		// Delete Building Stuff
        foreach (GameObject gameObject in toDelete.Production.CurrentlyBuilding)
            Destroy(gameObject);
        toDelete.Production.CurrentlyBuilding.Clear();

        // Delete Building Stuff
        foreach (GameObject gameObject in toDelete.Production.PlacableDivisions)
            Destroy(gameObject);
        toDelete.Production.PlacableDivisions.Clear();

        // Delete outgoing Messages / Undo Sending
        foreach (DiplomaticMessage msg in new List<DiplomaticMessage>(toDelete.Diplomacy.OutgoingMessages))
            toDelete.Diplomacy.UndoSend(msg);

        // Clone, because calling CancelSilent(...) (via SimpleCancelContract() will change HasCurrentContract_Internal (iterator!)
        foreach (ContractGeneral cont in new List<ContractGeneral>(toDelete.Diplomacy.GetCurrentContracts_Internal()))
        {
            // After this nation cancels, a contract left with one member is cancelled by that
            // member too, and a contract with no members left is destroyed.
            toDelete.Diplomacy.CancelSilent(cont);

            if (cont.Members.Count == 1)
                cont.Members[0].Diplomacy.CancelSilent(cont);
            if (cont.Members.Count == 0 && cont != null)
                Destroy(cont.gameObject);
        }

        #region Market
        // Iterates a copy because DeleteOffer changes the offer list.
        foreach (MarketOffer offer in new List<MarketOffer>(MarketController.Instance.Offers))
            if (offer.Seller == toDelete)
                MarketController.Instance.DeleteOffer(offer);
        #endregion

        // Clear Provinces (Controller first!)
        //   Remove nation from all controller
        foreach (Province prov in new List<Province>(GetControlledProvinces_Internal(toDelete)))
            if (prov.OwnedBy != toDelete)
            {
                Instance.SetProvinceController(prov, prov.OwnedBy, true);
                prov.UpdateControllingNation();
                prov.UpdateColor();
                prov.UpdateArmySymbol();
            }
        //   Remove nation from all owner
        foreach (Province prov in GetOwnedProvinces(toDelete))
        {
            if (prov.ControlledBy != toDelete)
                Instance.SetProvinceOwner(prov, prov.ControlledBy, true);
            else
            {
                Instance.SetProvinceOwner(prov, null, true);
                Instance.SetProvinceController(prov, null, true);
            }
            prov.UpdateControllingNation();
            prov.UpdateColor();
            prov.UpdateArmySymbol();
        }

        // Clear LocalAims Regarding Nation
        foreach (Nation nat in Nations)
            foreach (LocalAim aim in nat.GetComponents<LocalAim>())
                if (aim.TargetNation == toDelete)
                    Destroy(aim);

        // Remove Province Lists
        NationsOwnedProvinces.Remove(toDelete);
        NationsControlledProvinces.Remove(toDelete);

        // Remove Nation and Destroy (later)
        Nations.Remove(toDelete);
        toDelete.transform.SetParent(ContainerDeletedNations.transform);

        // Reset Autoacceptlist
        Player.Instance.RemoveNationFromAutoAccept(toDelete);
    }
    /// <summary>
    /// Collects every ContractGeneral on the container's descendants. CountAllContracts counts
    /// direct child objects instead, so the two can differ if other objects sit under the
    /// container.
    /// </summary>
    public ContractGeneral[] GetAllContracts()
    {
        return ContainerContracts.GetComponentsInChildren<ContractGeneral>();
    }
    public int CountAllContracts()
    {
        return ContainerContracts.transform.childCount;
    }
    #endregion

    #region Victory/Loss PopUps
    /// <summary>
    /// Shows the end popup. Pressing OK opens the statistics popup.
    /// </summary>
    void Player_Won()
    {
        PopupInfo p = Can_Popups_Code.CreatePopupInfo("Game has ended", "Congratulations!\n\nYou gained world domination!", false, Player.Instance.Controlling);
        p.OkClicked = () =>
            {
                Can_Popups_Code.CreatePopupStats(true, true);
            };
    }
    void Player_Lost()
    {
        PopupInfo p = Can_Popups_Code.CreatePopupInfo("Game has ended", "Your nation got exterminated.\n\nGame over.", false, Player.Instance.Controlling);
        p.OkClicked = () =>
            {
                Can_Popups_Code.CreatePopupStats(true, true);
            };
    }
    #endregion

    #region Other helper methods
    /// <summary>
    /// Compares the name against the ContractName of the seven contract prefabs in a fixed order
    /// and returns the first match, or null when none matches.
    /// </summary>
    public GameObject GetContractPrefab(string name)
    {
        if (PrefabContractWar.GetComponent<ContractGeneral>().ContractName == name)
            return PrefabContractWar;
        if (PrefabContractAlliance.GetComponent<ContractGeneral>().ContractName == name)
            return PrefabContractAlliance;
        if (PrefabContractTradeEmbargo.GetComponent<ContractGeneral>().ContractName == name)
            return PrefabContractTradeEmbargo;
        if (PrefabContractNonAggression.GetComponent<ContractGeneral>().ContractName == name)
            return PrefabContractNonAggression;
        if (PrefabContractWarning.GetComponent<ContractGeneral>().ContractName == name)
            return PrefabContractWarning;
        if (PrefabContractGift.GetComponent<ContractGeneral>().ContractName == name)
            return PrefabContractGift;
        if (PrefabContractPeace.GetComponent<ContractGeneral>().ContractName == name)
            return PrefabContractPeace;

        return null;
    }
    #endregion

    #region Waypoints
    /// <summary>
    /// FadeOut leaves removal to the waypoint itself, while the immediate path calls Destroy, which
    /// Unity completes at the end of the frame, so iterating the children stays valid.
    /// </summary>
    public void RemoveAllWaypoints(bool destroyImmediately = false)
    {
        foreach (Transform child in ContainerWaypoints.transform)
        {
            if (!destroyImmediately)
                child.GetComponent<Waypoint>().FadeOut();
            else
                Destroy(child.gameObject);
        }

    }
    public void RemoveWaypoints(Corps corps, bool destroyImmediately = false)
    {
        foreach (Transform child in ContainerWaypoints.transform)
        {
            // Waypoints whose LinkedCorps is null are removed by every call, together with the
            // given corps' own waypoints.
            if (child.GetComponent<Waypoint>().LinkedCorps == null || child.GetComponent<Waypoint>().LinkedCorps == corps)
            {
                if (!destroyImmediately)
                    child.GetComponent<Waypoint>().FadeOut();
                else
                    Destroy(child.gameObject);
            }
        }
    }
    /// <summary>
    /// Draws a dotted path only for a corps with a move order. The pathfinder map is rebuilt from
    /// the owner's perspective before the path is requested. Dots are red when the target is
    /// controlled by a nation at war (pending or active) with the owner, otherwise blue.
    /// </summary>
    public void CreateWaypoints(Corps corps, bool destroyImmediately = false)
    {
        if (corps.HasMoveOrder())
        {
            // Remove old waypoints
            RemoveWaypoints(corps, destroyImmediately);

            // Create new waypoints
            Pathfinder.InitializeMap(corps.OwnedBy);
            List<Province> path = Pathfinder.GetPath(corps.GetPlace(), corps.GetMoveTarget());
            Color color = Color.blue;
            if (corps.GetMoveTarget().ControlledBy != null &&
                corps.GetMoveTarget().ControlledBy != corps.OwnedBy &&
                corps.OwnedBy.Diplomacy.HasPendingOrActive<ContractWar>(corps.OwnedBy, corps.GetMoveTarget().ControlledBy))
            { color = Color.red; }

            // Each step between consecutive path provinces gets 3 dots at 1/3, 2/3 and 3/3 of the
            // distance. A 3-province path gives 2 steps and 6 dots. A 1-province path gives no
            // dots.
            if (path.Count > 0)
            {
                for (int i = 0; i < path.Count - 1; i++)
                {
                    Province now = path[i];
                    Province next = path[i + 1];
                    int waypoints = 4;
                    Vector3 difference = next.transform.position - now.transform.position;

                    for (int j = 1; j < waypoints; j++)
                    {
                        GameObject waypoint = Instantiate(PrefabWaypoint);
                        waypoint.GetComponent<Waypoint>().LinkedCorps = corps;
                        waypoint.SetActive(true);
                        waypoint.transform.SetParent(ContainerWaypoints.transform);

                        // The final dot of the last step becomes a half-size arrow. Vector3.Angle
                        // measures from up and is unsigned (0 to 180), so the sign is taken from
                        // dif.x: a step of (1,0) gives 90° and x > 0, so the arrow is rotated by
                        // -90 to point right.
                        if (j == waypoints - 1 && i == path.Count - 2)
                        {
                            waypoint.GetComponent<SpriteRenderer>().sprite = waypoint.GetComponent<Waypoint>().SpriteArrow;
                            waypoint.transform.localScale = new Vector3(0.5f, 0.5f, 1);
                            Vector3 dif = difference.normalized;
                            float angle = Vector3.Angle(dif, Vector2.up);
                            if (dif.x > 0)
                                waypoint.transform.Rotate(0, 0, -angle);
                            else
                                waypoint.transform.Rotate(0, 0, angle);
                        }

                        waypoint.GetComponent<SpriteRenderer>().color = color;

                        // j runs from 1 to 3, so percentage is 1/3, 2/3 and 1. The last dot sits
                        // exactly on the next province.
                        float percentage = (float)j / (waypoints - 1);
                        waypoint.transform.position = now.transform.position + difference * percentage;
                    }
                }
            }

        }
    }

    #endregion

    #region Weapons
    /// <summary>
    /// Drops an icon on the target province's position under the ICBM container.
    /// </summary>
    public void CreateICBMIcon(Province target)
    {
        GameObject icon = Instantiate(PrefabICBMIcon);
        icon.transform.SetParent(ContainerICBMGfx.transform);
        icon.transform.position = target.transform.position;
    }

    #endregion

    #region Animation
    /// <summary>
    /// Animates corps that have moved this round and whose place is not fogged. A corps counts as
    /// moved while its position still differs from its parent province. Corps are grouped by that
    /// old position using exact Vector3 equality.
    /// </summary>
    void AnimateCorpsMovements()
    {
		Dictionary<Vector3, List<Corps>> corpsFromPos = new Dictionary<Vector3, List<Corps>>();

		// Sort: Group corps by old position
		foreach (Corps corps in CorpsList)
			if (corps.transform.position != corps.transform.parent.position && !corps.GetPlace().Fogged) // Moved and not in fog of war
			{
				if (!corpsFromPos.ContainsKey(corps.transform.position))
					corpsFromPos.Add(corps.transform.position, new List<Corps>());
				corpsFromPos[corps.transform.position].Add(corps);
			}

        // Iterate over groups
        foreach (Vector3 from in corpsFromPos.Keys)
        {
            foreach (Corps corps in corpsFromPos[from])
            {
                bool didMove = false;
                if (corps.transform.position != corps.transform.parent.position)
                {
                    corps.AnimateMovement();
                    didMove = true;
                }

                // Others from the same old spot that share the same new parent are snapped onto it
                // and their symbols hidden. The animated corps' symbol then shows the combined
                // count. Example: A with 3 divisions and B with 2 move together: A animates, B
                // snaps, A shows "5". When B's turn comes its position already equals its parent,
                // so it does not animate.
                if (didMove)
                {
                    int divisionsOnLastOldPosition = corps.Divisions.Count;

                    // Others, if first was moved
                    foreach (Corps earlierCorps in corpsFromPos[from])
                        if (earlierCorps != corps && earlierCorps.transform.parent == corps.transform.parent)
                        {
                            earlierCorps.transform.position = earlierCorps.transform.parent.position;
                            divisionsOnLastOldPosition += earlierCorps.Divisions.Count;

                            if (earlierCorps.ArmySymbol.gameObject.activeSelf)
                                earlierCorps.ArmySymbol.gameObject.SetActive(false);
                        }

                    // Symbol fixing 
                    corps.ArmySymbol.SetText(divisionsOnLastOldPosition.ToString());
                }
            }
        }
    }
    #endregion

    #region XML Conversion
    /// <summary>
    /// Saves only the world dimensions, the round counter and WorldEffect. Nations, provinces and
    /// corps are written elsewhere.
    /// </summary>
    public XmlElement GetXMLElement(XmlDocument document)
    {
        XmlElement element = document.CreateElement("world");
        element.SetAttribute("width", Width.ToString());
        element.SetAttribute("height", Height.ToString());
        element.SetAttribute("round", Round.ToString());
        element.SetAttribute("worldEffect", WorldEffect.ToString());
        return element;
    }
    /// <summary>
    /// Reads back the four attributes written by GetXMLElement. int.Parse and bool.Parse throw if
    /// an attribute is absent or not a valid number or boolean.
    /// </summary>
    public void ParseFromXML(XmlElement element)
    {
        Width = int.Parse(element.GetAttribute("width"));
        Height = int.Parse(element.GetAttribute("height"));
        Round = int.Parse(element.GetAttribute("round"));
        WorldEffect = bool.Parse(element.GetAttribute("worldEffect"));
    }
    #endregion

    #region Inspector Variables
    /// <summary>
    /// Assigned in Awake. It is null until this component has woken.
    /// </summary>
    public static WorldController Instance;
    public Sprite WaypointSprite;
    public Sprite PassengerShipSprite;

    // Prefabs
    public GameObject PrefabProvince;
    public GameObject PrefabNation;
    public GameObject PrefabBorder;
    public GameObject PrefabArmySymbol;
    public GameObject PrefabContractWar;
    public GameObject PrefabContractAlliance;
    public GameObject PrefabContractTradeEmbargo;
    public GameObject PrefabContractNonAggression;
    public GameObject PrefabContractWarning;
    public GameObject PrefabContractGift;
    public GameObject PrefabContractPeace;
    public GameObject PrefabInfoMessage;
    public GameObject PrefabWaypoint;
    public GameObject PrefabICBMIcon;
    public GameObject PrefabICBMParticles;

    // Mapmodes
    public GameObject MapmodePolitical;
    public GameObject MapmodeDiplomacy;
    public GameObject MapmodePlacing;
    public GameObject MapmodeNationPicking;
    /// <summary>
    /// Unlike the other map modes, this field is not replaced by a clone in Awake.
    /// </summary>
    public GameObject MapmodeICBM;

    // Working Containers
    public GameObject CurrentMapmode;

    public GameObject ContainerContracts;
    public GameObject ContainerDeletedNations;
    public GameObject ContainerWaypoints;
    public GameObject ContainerICBMGfx;
    /// <summary>
    /// Only read and written by the XML conversion in this class.
    /// </summary>
    public bool WorldEffect;
    /// <summary>
    /// Current eco view state, compared by SwitchEcoView to skip redundant work.
    /// </summary>
    private bool ecoViewOn = false;
    public int Round;
    #endregion

    #region World Attributes
    /// <summary>
    /// Set by the generator overload of SetupWorld or by ParseFromXML, and used by CenterCamera.
    /// </summary>
    public int Width;
    public int Height;
    public List<Sprite> FlagSprites;
    #endregion

    #region Lists
    /// <summary>
    /// Border sprites currently on the map, destroyed and rebuilt together by UpdateNationBorders.
    /// </summary>
    private List<GameObject> borders;
    private List<Nation> nations;
    private HashSet<Province> provinces;
	private HashSet<Province> allWaters;
    private List<Corps> corpsList;
    /// <summary>
    /// Queue filled by CreateInfoMessage and emptied by CreateSummaryPopups each round.
    /// </summary>
    private List<InfoMessage> InfoMessages;
    /// <summary>
    /// Null until the first demo-mode round. After that it measures the time since the last ad
    /// attempt.
    /// </summary>
    Stopwatch AdsTimer;
    public List<Ocean> Oceans;
    #endregion

    #region Misc
    // How it is created:
    // - At Awake (empty)
    // - When generating/loading a world
    // - When a province is captured
    // How are changes of the dictionarys handled:
    // - No Need for changes in a province has been destroyed the dictionarys are
    // destroyed as well
    Dictionary<Nation, HashSet<Province>> NationsOwnedProvinces;
    /// <summary>
    /// As long as all changes go through SetProvinceOwner and SetProvinceController, every province
    /// in a nation's set has that nation as its OwnedBy or ControlledBy.
    /// </summary>
    Dictionary<Nation, HashSet<Province>> NationsControlledProvinces;
    #endregion

    #region Debugging
    void StartWatch() {
    }
    void StopWatch(string txt)
    {
    }
    #endregion

}
