using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Main AI of a nation: runs the enabled AI parts each round, keeps the local aims
/// and answers what the nation knows about the world. The answers are computed from
/// the world (also for the player's nation, whose AI is disabled) and are cached only
/// until WorldIsDirty is set.
/// </summary>
public class AIMain : AIAbstract {

    /// <summary>
    /// Set when an owner or controller of a province changes
    /// </summary>
    public bool WorldIsDirty;

    // Character of the army: the mix of divisions it builds
    public bool Char_ArmyType_Infanterist;
    public bool Char_ArmyType_Motorized;

    // Cached world data, valid while WorldIsDirty is false
    HashSet<Nation> landNeighbours;
    HashSet<Nation> neighbours;
    List<Province> controlledBorderProvinces;
    List<Province> controlledBeaches;
    List<Province> ownedBeaches;
    HashSet<Ocean> controlledOceans;
    HashSet<Ocean> ownedOceans;

    public override void Init()
    {
        base.Init();
        // Marked dirty so the first query builds the cached world data.
        WorldIsDirty = true;
    }

    public override void DoNextRound()
    {
        base.DoNextRound();

        // high tech states build motorized divisions, low tech states infantry, the others a mix
        Char_ArmyType_Infanterist = GetNation().HasGlobalAim<AimLowTechState>();
        Char_ArmyType_Motorized = GetNation().HasGlobalAim<AimHighTechState>();

        // Aims first, the parts read them
        UpdateLocalAims();

        // Diplomacy: declares war and makes peace (military reads sent wars, production active wars)
        RunPart(GetComponent<AIDiplomacy>());
        // Military: places and moves corps
        RunPart(GetComponent<AIMilitary>());
        // Production: builds divisions and enhancements
        RunPart(GetComponent<AIProduction>());
        // Industry: sets the sliders, after production has added what is needed this round
        RunPart(GetComponent<AIIndustry>());
        // Research: spends the money left by production
        RunPart(GetComponent<AIResearch>());
        // Trading: trades what is left
        RunPart(GetComponent<AITrading>());
    }

    private void RunPart(AIAbstract part)
    {
        if (part.enabled)
        {
            part.DoNextRound();
        }
    }

    #region Local Aims
    /// <summary>
    /// Counts down every local aim and removes obsolete ones. It then tries random neighbour
    /// candidates, each at most once, until AI_MaxLocalAims is reached or no candidates remain.
    /// </summary>
    private void UpdateLocalAims()
    {
        // Count down and remove obsolete aims
        int count = 0;
        foreach (LocalAim aim in GetNation().GetComponents<LocalAim>())
        {
            // Duration is decremented before the obsolete check, so an aim can expire in the round
            // its duration runs out.
            aim.Duration--;
            if (aim.IsObsolete())
            {
                // immediately, because the AI parts get the aims by GetComponents in this round
                DestroyImmediate(aim);
            }
            else
            {
                count++;
            }
        }

        // New aims towards neighbours (land neighbours if there are any)
        List<Nation> candidates = new List<Nation>();
        foreach (Nation nei in GetNeighbours_Internal())
        {
            // Without land neighbours, every neighbour (also across an ocean) is a candidate.
            if (LandNeighbours.Count == 0 || LandNeighbours.Contains(nei))
            {
                candidates.Add(nei);
            }
        }
        while (count < WorldSettings.Instance.AI_MaxLocalAims && candidates.Count > 0)
        {
            Nation target = candidates[Random.Range(0, candidates.Count)];
            // Removing the candidate ends the loop even if the limit is never reached, because a
            // failed AddLocalAim does not count.
            candidates.Remove(target);
            if (AddLocalAim(target))
            {
                count++;
            }
        }
    }

    /// <summary>
    /// Adds at most one aim per call and returns true only if one was added. Defend is tried first,
    /// then conquer, then improve relation.
    /// </summary>
    private bool AddLocalAim(Nation target)
    {
        Nation nation = GetNation();

        // every local aim is obsolete against an ally
        if (nation.Diplomacy.HasActive<ContractAlliance>(nation, target))
        {
            return false;
        }
        float relation = RelationController.Instance.GetRelation(nation, target);

        // DEFEND AGAINST aggressive nations without non aggression contract
        if (target.Diplomacy.Aggressiveness > 0 && !nation.Diplomacy.HasActive<ContractNonAggression>(nation, target)
            && !nation.HasLocalAim<LocalAimDefendAgainst>(target))
        {
            AddLocalAim<LocalAimDefendAgainst>(target);
            return true;
        }

        // A target that already has a conquer or improve aim gets neither again, though a defend
        // aim may coexist with them.
        if (nation.HasLocalAim<LocalAimConquer>(target) || nation.HasLocalAim<LocalAimImproveRelation>(target))
        {
            return false;
        }

        // CONQUER nations without good relations
        float probability = 0.25f;
        // Later lines override earlier ones, so a relation of 50 or more always rules out
        // conquering.
        if (nation.HasGlobalAim<AimWorldDomination>()) probability = 0.5f;
        if (nation.HasGlobalAim<AimWorldPolice>()) probability = target.Diplomacy.Aggressiveness > 0 ? 0.5f : 0f;
        if (nation.HasGlobalAim<AimNeutralState>()) probability = 0f;
        if (relation >= 50f) probability = 0f;
        if (Random.Range(0f, 1f) < probability)
        {
            AddLocalAim<LocalAimConquer>(target);
            return true;
        }

        // IMPROVE RELATION with the others
        probability = 0.5f;
        if (nation.HasGlobalAim<AimWorldDomination>()) probability = 0.25f;
        // 1.1 exceeds every value of Random.Range(0, 1), so allied states always improve relations
        // unless the relation is already 100 or more.
        if (nation.HasGlobalAim<AimAlliedState>()) probability = 1.1f;
        if (relation >= 100f) probability = 0f;
        if (Random.Range(0f, 1f) < probability)
        {
            AddLocalAim<LocalAimImproveRelation>(target);
            return true;
        }

        return false;
    }

    private void AddLocalAim<T>(Nation target) where T : LocalAim
    {
        T aim = gameObject.AddComponent<T>();
        aim.TargetNation = target;
    }
    #endregion

    #region World Data
    /// <summary>
    /// Rebuilds every cached list and set only when the world was marked dirty.
    /// </summary>
    private void UpdateWorldData()
    {
        if (!WorldIsDirty)
        {
            return;
        }

        Nation nation = GetNation();
        WorldController world = WorldController.Instance;

        controlledBorderProvinces = new List<Province>();
        controlledBeaches = new List<Province>();
        controlledOceans = new HashSet<Ocean>();
        foreach (Province p in world.GetControlledProvinces_Internal(nation))
        {
            bool border = false;
            foreach (Province n in p.Neighbours)
            {
                // Water neighbours never make a border; only land not controlled by this nation
                // does.
                if (n.ControlledBy != nation && !n.Terrain.Water)
                {
                    border = true;
                    break;
                }
            }
            if (border)
            {
                controlledBorderProvinces.Add(p);
            }
            if (p.IsBeach())
            {
                controlledBeaches.Add(p);
                AddOceans(controlledOceans, p);
            }
        }

        landNeighbours = new HashSet<Nation>();
        ownedBeaches = new List<Province>();
        ownedOceans = new HashSet<Ocean>();
        foreach (Province p in world.GetOwnedProvinces_Internal(nation))
        {
            foreach (Province n in p.Neighbours)
            {
                // Unowned provinces add no neighbour.
                if (n.OwnedBy != null && n.OwnedBy != nation)
                {
                    landNeighbours.Add(n.OwnedBy);
                }
            }
            if (p.IsBeach())
            {
                ownedBeaches.Add(p);
                AddOceans(ownedOceans, p);
            }
        }

        // needs the oceans of the other nations, see GetNeighbours_Internal
        neighbours = null;

        // Cleared only after all caches are rebuilt.
        WorldIsDirty = false;
    }

    private void AddOceans(HashSet<Ocean> oceans, Province beach)
    {
        // A beach without ConnectedOceans adds no ocean.
        if (beach.ConnectedOceans != null)
        {
            oceans.UnionWith(beach.ConnectedOceans);
        }
    }

    private List<Province> GetBeachesAt(List<Province> beaches, HashSet<Ocean> oceans)
    {
        List<Province> list = new List<Province>();
        foreach (Province p in beaches)
        {
            if (p.ConnectedOceans != null && p.ConnectedOceans.Overlaps(oceans))
            {
                list.Add(p);
            }
        }
        return list;
    }

    private HashSet<Ocean> GetControlledOceans()
    {
        UpdateWorldData();
        return controlledOceans;
    }

    private HashSet<Ocean> GetOwnedOceans()
    {
        UpdateWorldData();
        return ownedOceans;
    }
    #endregion

    #region Neighbours
    /// <summary>
    /// Nations owning land next to our owned land
    /// </summary>
    public HashSet<Nation> LandNeighbours
    {
        get
        {
            UpdateWorldData();
            return landNeighbours;
        }
    }

    /// <summary>
    /// Land neighbours and nations owning beaches at an ocean where we own beaches (without this nation)
    /// </summary>
    public IEnumerable<Nation> GetNeighbours_Internal()
    {
        UpdateWorldData();
        // Built lazily because it needs every other nation's owned oceans; UpdateWorldData sets it
        // back to null.
        if (neighbours == null)
        {
            neighbours = new HashSet<Nation>(landNeighbours);
            foreach (Nation nat in WorldController.Instance.Nations)
            {
                // Requires an AIMain on every nation; asking it may rebuild that nation's cached
                // world data.
                if (nat != GetNation() && nat.GetComponent<AIMain>().GetOwnedOceans().Overlaps(ownedOceans))
                {
                    neighbours.Add(nat);
                }
            }
        }
        return neighbours;
    }
    #endregion

    #region War
    /// <summary>
    /// War score against enemy in percent: share of the enemy's provinces we control minus share of our provinces
    /// the enemy controls; 100 if we control all of theirs, -100 if they control all of ours
    /// </summary>
    public int GetWarpoints(Nation enemy)
    {
        WorldController world = WorldController.Instance;
        Nation nation = GetNation();

        int theirProvinces = world.CountOwnedProvinces(enemy);
        int takenByUs = 0;
        foreach (Province p in world.GetControlledProvinces_Internal(nation))
        {
            if (p.OwnedBy == enemy) takenByUs++;
        }
        int ourProvinces = world.CountOwnedProvinces(nation);
        int takenByThem = 0;
        foreach (Province p in world.GetControlledProvinces_Internal(enemy))
        {
            if (p.OwnedBy == nation) takenByThem++;
        }

        // The province counts must be above zero, so a nation owning nothing is never counted as
        // fully held.
        bool weHoldAll = theirProvinces > 0 && takenByUs == theirProvinces;
        bool theyHoldAll = ourProvinces > 0 && takenByThem == ourProvinces;
        // If both sides hold everything of the other, the formula gives 100 - 100 = 0.
        if (weHoldAll && !theyHoldAll) return 100;
        if (theyHoldAll && !weHoldAll) return -100;

        float ours = theirProvinces > 0 ? (float)takenByUs / theirProvinces : 0f;
        float theirs = ourProvinces > 0 ? (float)takenByThem / ourProvinces : 0f;
        // E.g. holding 3 of their 10 (0.3) while they hold 1 of our 4 (0.25) gives 5. The cast
        // truncates toward zero.
        return (int)((ours - theirs) * 100f);
    }

    /// <summary>
    /// Organisation of all corps of the nation
    /// </summary>
    public int GuessArmyOrg(Nation nation)
    {
        return WorldController.Instance.GetTotalArmyOrg(nation);
    }

    /// <summary>
    /// Organisation of all corps of the nation and its allies
    /// </summary>
    public int GuessArmyOrgAlliance(Nation nation)
    {
        int org = 0;
        foreach (Nation member in GetAlliance(nation))
        {
            org += GuessArmyOrg(member);
        }
        return org;
    }

    /// <summary>
    /// Supplies (IP) needed by all divisions of the nation and its allies
    /// </summary>
    public float GuessArmySupplyUsageAlliance(Nation nation)
    {
        float usage = 0f;
        foreach (Nation member in GetAlliance(nation))
        {
            usage += member.Industry.GetNeededSuppliesIP();
        }
        return usage;
    }

    private HashSet<Nation> GetAlliance(Nation nation)
    {
        // The nation itself is included. The set counts a nation in several alliances once, and
        // null members are skipped.
        HashSet<Nation> members = new HashSet<Nation>();
        members.Add(nation);
        foreach (ContractAlliance alliance in nation.Diplomacy.GetActiveContracts<ContractAlliance>())
        {
            foreach (Nation member in alliance.Members)
            {
                if (member != null)
                {
                    members.Add(member);
                }
            }
        }
        return members;
    }
    #endregion

    #region Borders
    /// <summary>
    /// Controlled provinces next to land not controlled by this nation
    /// </summary>
    public List<Province> GetControlledBorderProvinces_Internal(bool includeBeaches)
    {
        UpdateWorldData();
        // Returns the cached list itself, valid until the world is next marked dirty.
        return controlledBorderProvinces;
    }

    /// <summary>
    /// Controlled provinces next to land controlled by target
    /// </summary>
    public IEnumerable<Province> GetControlledBorderProvincesTo(Nation target, bool includeBeaches)
    {
        List<Province> provinces = new List<Province>();
        foreach (Province p in GetControlledBorderProvinces_Internal(false))
        {
            foreach (Province n in p.Neighbours)
            {
                if (n.ControlledBy == target)
                {
                    provinces.Add(p);
                    break;
                }
            }
        }
        return provinces;
    }

    /// <summary>
    /// Owned provinces next to land owned by target
    /// </summary>
    public List<Province> GetOwnedBorderProvincesTo(Nation target, bool includeBeaches)
    {
        List<Province> provinces = new List<Province>();
        foreach (Province p in WorldController.Instance.GetOwnedProvinces_Internal(GetNation()))
        {
            foreach (Province n in p.Neighbours)
            {
                if (n.OwnedBy == target)
                {
                    provinces.Add(p);
                    break;
                }
            }
        }
        return provinces;
    }
    #endregion

    #region Fog of War
    /// <summary>
    /// Provinces controlled by enemy that this nation can see through the fog of war
    /// </summary>
    public IEnumerable<Province> GetVisibleProvinces(Nation enemy)
    {
        List<Province> visible = new List<Province>();
        // Computed once, so the alliance checks below are skipped for every province when there
        // are no alliances.
        bool hasAllies = GetNation().Diplomacy.CountActiveContracts<ContractAlliance>() > 0;
        foreach (Province p in WorldController.Instance.GetControlledProvinces_Internal(enemy))
        {
            // With fog of war off, every province the enemy controls is visible.
            if (!WorldSettings.Instance.FogOfWar || IsVisible(p, hasAllies))
            {
                visible.Add(p);
            }
        }
        return visible;
    }

    private bool IsVisible(Province p, bool hasAllies)
    {
        Nation view = GetNation();
        // Visible if the province unfogs itself, or if it is water carrying allied corps.
        if (Unfogs(p, hasAllies) || HasAlliedCorpsOnWater(p, hasAllies))
        {
            return true;
        }
        // seen by neighbour: all of it, or from water with allied corps only water and not allied land
        bool notAlliedLand = p.ControlledBy != null && p.ControlledBy != view && !view.Diplomacy.HasActive<ContractAlliance>(view, p.ControlledBy);
        foreach (Province n in p.Neighbours)
        {
            if (Unfogs(n, hasAllies))
            {
                return true;
            }
            if ((p.Terrain.Water || notAlliedLand) && HasAlliedCorpsOnWater(n, hasAllies))
            {
                return true;
            }
        }
        return false;
    }

    // Own land, land with own corps and allied land are seen with their neighbours
    private bool Unfogs(Province p, bool hasAllies)
    {
        Nation view = GetNation();
        return p.ControlledBy == view || p.CountCorpsOf(view) > 0 || (hasAllies && view.Diplomacy.HasActive<ContractAlliance>(view, p.ControlledBy));
    }

    private bool HasAlliedCorpsOnWater(Province p, bool hasAllies)
    {
        Nation view = GetNation();
        // Only water provinces count, and only when the nation has alliances.
        if (p.Terrain.Water && hasAllies)
        {
            foreach (Nation nat in p.GetNationsOnIt())
            {
                // The nation's own corps are excluded here; Unfogs covers them.
                if (view != nat && view.Diplomacy.HasActive<ContractAlliance>(view, nat))
                {
                    return true;
                }
            }
        }
        return false;
    }
    #endregion

    #region Beaches
    /// <summary>
    /// Whether this nation controls beaches
    /// </summary>
    public bool HasBeaches()
    {
        return CountControlledBeaches() > 0;
    }

    public int CountControlledBeaches()
    {
        UpdateWorldData();
        return controlledBeaches.Count;
    }

    /// <summary>
    /// Controlled beaches at an ocean where nation controls beaches
    /// </summary>
    public IEnumerable<Province> GetControlledBeachesConnectedTo(Nation nation)
    {
        UpdateWorldData();
        // Uses the oceans where the other nation controls beaches, so the result holds only our
        // beaches sharing an ocean with theirs.
        return GetBeachesAt(controlledBeaches, nation.GetComponent<AIMain>().GetControlledOceans());
    }

    /// <summary>
    /// Owned beaches at an ocean where nation owns beaches
    /// </summary>
    public List<Province> GetOwnedBeachesConnectedTo(Nation nation)
    {
        UpdateWorldData();
        return GetBeachesAt(ownedBeaches, nation.GetComponent<AIMain>().GetOwnedOceans());
    }
    #endregion
}
