/*
 * Runs the military resolution steps of the strategy map. It finds provinces where nations at war
 * share ground and opens Battle objects for them, and lets idle corps join running battles. It
 * also sends blocked corps back to the province they came from, retreats corps that have no
 * organisation left, regenerates organisation, removes finished battles and applies ICBM strikes.
 * A corps is parented under a Province transform, and OldPlace records the province it came from,
 * so many steps undo a move by re-parenting the corps to OldPlace. The single Instance owns the
 * Battles list and its container object. Corps are tracked in WorldController's CorpsList, which
 * DeleteCorps, SplitCorps, PlaceNewCorps and SuspendCorps keep matched to the scene.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MilitaryController : MonoBehaviour {

    /// <summary>
    /// Singleton reference assigned in Awake; ReturnInvalidCorps in this class also reaches the
    /// controller through it.
    /// </summary>
    public static MilitaryController Instance;

    public GameObject PrefabCorps;
    public GameObject PrefabBattle;
    public GameObject PrefabBattleParticles;
    public GameObject PrefabBattleParticlesWater;

    /// <summary>
    /// Parent for every Battle made by CreateBattle; Awake replaces any inspector value with a new
    /// runtime object named Battles.
    /// </summary>
    public GameObject ContainerBattles;

    /// <summary>
    /// Every live battle; within this class entries are added only by CreateBattle and removed only
    /// by DeleteObsoleteBattles.
    /// </summary>
    public List<Battle> Battles;

    void Awake()
    {
        // Awake runs before any Start, so Instance and Battles exist before other scripts' Start
        // methods call in; the container is parented to this object so battles are grouped under
        // the controller in the hierarchy.
        Instance = this;
        Battles = new List<Battle>();
        ContainerBattles = new GameObject("Battles");
        ContainerBattles.transform.SetParent(transform);
    }

    /// <summary>
    /// Pulls reinforcements into running battles: the battle's province is read from its first
    /// defender, and every corps standing there that is neither fighting nor surrendered is added
    /// to the defending side. Battles with no defenders, or whose first defender is null, are
    /// skipped.
    /// </summary>
    public void CheckForJoiningBattles()
    {
        foreach (var battle in Battles)
        {
            if (battle.Defenders.Count > 0 && battle.Defenders[0] != null)
            {
                var province = battle.Defenders[0].GetPlace();
                foreach (var corps in province.GetCorpsArray())
                {
                    if (!corps.IsInBattle() && !corps.Surrendered)
                    {
                        battle.LetJoinAsDefender(corps);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Settles contested water provinces in two passes. First, a corps that came from land goes
    /// back to its OldPlace with OnEnteringLand as soon as a corps of another owner shares the
    /// province whose OldPlace was water and whose owner has a pending or active war with it.
    /// Second, if several nations remain, one is picked at random to hold the sea, and every nation
    /// at war with it has its corps re-parented to OldPlace, without the OnEnteringLand call.
    /// </summary>
    public void CheckForSeaBlockades()
    {
        foreach (var prov in WorldController.Instance.Provinces)
        {
            if (prov.Terrain.Water && prov.CountCorps() > 1 && prov.HasMoreThan1Nation())
            {
                var corpsInNations = prov.GetCorpsInNations();
                var corpsList = prov.GetCorps();

                if (corpsInNations.Keys.Count > 1)
                {
                    foreach (var corps in corpsList)
                    {
                        if (!corps.OldPlace.Terrain.Water)
                        {
                            foreach (var otherCorps in corpsList)
                            {
                                if (otherCorps.OldPlace.Terrain.Water && corps.OwnedBy != otherCorps.OwnedBy && otherCorps.OwnedBy.Diplomacy.HasPendingOrActive<ContractWar>(otherCorps.OwnedBy, corps.OwnedBy))
                                {
                                    corps.transform.SetParent(corps.OldPlace.transform);
                                    corps.OnEnteringLand();
                                    break;
                                }
                            }
                        }
                    }

                    // The first pass may have removed nations, so the nation check and the
                    // corps-per-nation map are read again before the random pick.
                    if (prov.HasMoreThan1Nation())
                    {
                        corpsInNations = prov.GetCorpsInNations();
                        if (corpsInNations.Keys.Count > 1)
                        {
                            // Random.Range with int arguments excludes the upper bound, so with 3
                            // nations the index is 0, 1 or 2.
                            Nation main = new List<Nation>(corpsInNations.Keys)[Random.Range(0, corpsInNations.Keys.Count)];

                            foreach (var nation in corpsInNations.Keys)
                            {
                                if (nation != main && nation.Diplomacy.HasPendingOrActive<ContractWar>(nation, main))
                                {
                                    foreach (var corps in corpsInNations[nation])
                                    {
                                        corps.transform.SetParent(corps.OldPlace.transform);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Repeats full passes over all provinces until a pass creates no battle. Settling one province
    /// re-parents corps to their OldPlace, which can change the nations present in another
    /// province, so one pass could miss conflicts it caused itself.
    /// </summary>
    public void CheckForNewBattles()
    {
        bool anyNewBattles = true;
        while (anyNewBattles)
        {
            anyNewBattles = false;
            foreach (var prov in WorldController.Instance.Provinces)
            {
                if (CheckProvinceForNewBattles(prov))
                {
                    anyNewBattles = true;
                }
            }
        }
    }

    /// <summary>
    /// Decides whether the nations in prov fight, and opens battles if so; returns true when at
    /// least one Battle was created. Corps whose OldPlace is prov were already there and go into
    /// invaders; the others came from elsewhere and go into arrivingCorps. One nation is chosen
    /// into agg, with defLibera as its representative, preferring the province owner, then the
    /// controller, then a random nation at war with an arriving nation. def collects arriving
    /// nations at war with defLibera, and only when both sides are non-empty are battles made.
    /// </summary>
    public bool CheckProvinceForNewBattles(Province prov)
    {
        bool newBattle = false;

        if (prov.CountCorps() > 0 && prov.HasMoreThan1Nation())
        {
            var corpsInNations = prov.GetCorpsInNations();
            if (corpsInNations.Keys.Count > 1)
            {
                var corpsList = prov.GetCorps();

                List<Corps> invaders = new List<Corps>();
                List<Corps> arrivingCorps = new List<Corps>();

                HashSet<Nation> agg = new HashSet<Nation>();
                HashSet<Nation> def = new HashSet<Nation>();

                // defLibera is set in the same step that adds the first nation to agg, so whenever
                // agg is non-empty defLibera is non-null and can be dereferenced below.
                Nation defLibera = null;

                foreach (var corps in corpsList)
                {
                    if (corps.OldPlace == prov)
                    {
                        invaders.Add(corps);
                    }
                    else
                    {
                        arrivingCorps.Add(corps);
                    }
                }

                if (invaders.Count > 0) // Invaders defend
                {
                    if (agg.Count == 0) // Prefer original owner
                    {
                        foreach (var corps in invaders)
                        {
                            if (corps.OwnedBy == prov.OwnedBy && !agg.Contains(corps.OwnedBy))
                            {
                                agg.Add(corps.OwnedBy);
                                if (defLibera == null)
                                {
                                    defLibera = corps.OwnedBy;
                                }
                                break;
                            }
                        }
                    }


                    if (agg.Count == 0) // If no original owner, prefer controlling nation
                    {
                        foreach (var corps in invaders)
                        {
                            if (corps.OwnedBy == prov.ControlledBy && !agg.Contains(corps.OwnedBy))
                            {
                                agg.Add(corps.OwnedBy);
                                if (defLibera == null)
                                {
                                    defLibera = corps.OwnedBy;
                                }
                                break;
                            }
                        }
                    }

                    if (agg.Count == 0) // Prefer any invader nation
                    {
                        // Lists each distinct nation among the present corps that has a pending or
                        // active war with the owner of at least one arriving corps, then picks one
                        // at random. For example, with present nations A and B where only B is at
                        // war with an arriving nation, B is always picked. If none qualifies, agg
                        // stays empty and this province gets no battle.
                        var invaderNations = new List<Nation>();
                        foreach (var corps in invaders)
                        {
                            if (!invaderNations.Contains(corps.OwnedBy))
                            {
                                foreach (var defender in arrivingCorps)
                                {
                                    if (corps.OwnedBy.Diplomacy.HasPendingOrActive<ContractWar>(corps.OwnedBy, defender.OwnedBy))
                                    {
                                        invaderNations.Add(corps.OwnedBy);
                                        break;
                                    }
                                }
                            }
                        }

                        if (invaderNations.Count > 0)
                        {
                            int index = Random.Range(0, invaderNations.Count);
                            agg.Add(invaderNations[index]);
                            if (defLibera == null)
                            {
                                defLibera = invaderNations[index];
                            }                            
                        }
                    }
                }
                else if (arrivingCorps.Count > 0)
                {
                    if (agg.Count == 0) // Prefer original owner
                    {
                        foreach (var corps in arrivingCorps)
                        {
                            if (corps.OwnedBy == prov.OwnedBy && !agg.Contains(corps.OwnedBy))
                            {
                                agg.Add(corps.OwnedBy);
                                if (defLibera == null)
                                {
                                    defLibera = corps.OwnedBy;
                                }
                                break;
                            }
                        }
                    }


                    if (agg.Count == 0) // If no original owner, prefer controlling nation
                    {
                        foreach (var corps in arrivingCorps)
                        {
                            if (corps.OwnedBy == prov.ControlledBy && !agg.Contains(corps.OwnedBy))
                            {
                                agg.Add(corps.OwnedBy);
                                if (defLibera == null)
                                {
                                    defLibera = corps.OwnedBy;
                                }
                                break;
                            }
                        }
                    }

                    if (agg.Count == 0) // Prefer any invader nation
                    {
                        // Same random pick as above, but both sides of the war test come from
                        // arrivingCorps, since no corps had this province as OldPlace.
                        var invaderNations = new List<Nation>();
                        foreach (var corps in arrivingCorps)
                        {
                            if (!invaderNations.Contains(corps.OwnedBy))
                            {
                                foreach (var defender in arrivingCorps)
                                {
                                    if (corps.OwnedBy.Diplomacy.HasPendingOrActive<ContractWar>(corps.OwnedBy, defender.OwnedBy))
                                    {
                                        invaderNations.Add(corps.OwnedBy);
                                        break;
                                    }
                                }
                            }
                        }

                        if (invaderNations.Count > 0)
                        {
                            int index = Random.Range(0, invaderNations.Count);
                            agg.Add(invaderNations[index]);
                            if (defLibera == null)
                            {
                                defLibera = invaderNations[index];
                            }
                        }
                    }
                }

                // def gathers each distinct arriving nation other than defLibera that defLibera
                // has a pending or active war with; corps that were already present never put
                // their nation in def.
                if (agg.Count > 0)
                {
                    foreach (var corps in arrivingCorps)
                    {
                        if (defLibera.Diplomacy.HasPendingOrActive<ContractWar>(defLibera, corps.OwnedBy) && corps.OwnedBy != defLibera && !def.Contains(corps.OwnedBy))
                        {
                            def.Add(corps.OwnedBy);
                        }
                    }
                }

                // Allies are added to agg only while it holds exactly one nation. A present nation
                // with an active alliance with defLibera joins only if it has a pending or active
                // war with every nation in def; with def = {X, Y}, an ally at war with X but not Y
                // stays out.
                if (def.Count > 0 && agg.Count == 1)
                {
                    foreach (var nation in corpsInNations.Keys)
                    {
                        if (!agg.Contains(nation) && nation.Diplomacy.HasActive<ContractAlliance>(nation, defLibera))
                        {
                            bool goodAlliance = true;
                            foreach (var corpsNation in def)
                            {
                                if (!nation.Diplomacy.HasPendingOrActive<ContractWar>(nation, corpsNation) )
                                {
                                    goodAlliance = false;
                                    break;
                                }
                            }

                            if (goodAlliance)
                            {
                                agg.Add(nation);
                            }
                        }
                    }
                }


                if (def.Count > 0 && agg.Count > 0)
                {
                    // Every corps of a def nation is re-parented to its OldPlace, moved to that
                    // province's position and flagged WorldIsDirty; one that went from water onto
                    // land gets OnEnteringWater first.
                    foreach (var corps in corpsList)
                    {
                        if (def.Contains(corps.OwnedBy))
                        {
                            if (corps.OldPlace.Terrain.Water && !corps.GetPlace().Terrain.Water)
                            {
                                corps.OnEnteringWater();
                            }
                            corps.transform.SetParent(corps.OldPlace.transform);
                            corps.WorldIsDirty = true;
                            corps.transform.position = corps.OldPlace.transform.position;
                        }
                    }

                    // Handles corps of nations on neither side: arriving ones go back to OldPlace
                    // with the matching land or water callback and are dropped from corpsList,
                    // while ones that were already present retreat. The loop walks a copy because
                    // corpsList is changed inside it.
                    foreach (var corps in new List<Corps>(corpsList))
                    {
                        if (!def.Contains(corps.OwnedBy) && !agg.Contains(corps.OwnedBy))
                        {
                            if (arrivingCorps.Contains(corps))
                            {
                                if (corps.OldPlace.Terrain.Water && !corps.GetPlace().Terrain.Water)
                                {
                                    corps.OnEnteringWater();
                                }
                                if (!corps.OldPlace.Terrain.Water && corps.GetPlace().Terrain.Water)
                                {
                                    corps.OnEnteringLand();
                                }

                                corps.transform.SetParent(corps.OldPlace.transform);
                                corps.transform.position = corps.OldPlace.transform.position;
                                corpsList.Remove(corps);
                            }

                            if (invaders.Contains(corps))
                            {
                                corps.Retreat();
                            }                            
                        }
                    }

                    // Battles are made per pair of agg nation and def nation. conflictPlaces holds
                    // the distinct provinces the def nation's corps are in, read after the
                    // re-parenting above.
                    foreach (var aggNation in agg)
                    {
                        foreach (var defNation in def)
                        {
                            List<Province> conflictPlaces = new List<Province>();
                            foreach (var defCorps in corpsInNations[defNation])
                            {
                                if (!conflictPlaces.Contains(defCorps.GetPlace()))
                                {
                                    conflictPlaces.Add(defCorps.GetPlace());
                                }
                            }

                            // If every corps of the agg nation is surrendered, this pair gets no
                            // battle; surrendered corps are told to retreat in both cases.
                            bool allSurrendered = true;
                            foreach (var aggCorps in corpsInNations[aggNation])
                            {
                                if (!aggCorps.Surrendered)
                                {
                                    allSurrendered = false;
                                }
                                else
                                {
                                    if (aggCorps != null)
                                    {
                                        aggCorps.Retreat();
                                    }
                                }
                            }


                            if (!allSurrendered)
                            {
                                // One Battle is created per conflict province: all non-surrendered
                                // agg corps join as defenders and the def corps located in that
                                // province join as attackers, so an agg corps can be placed in
                                // several battles in one call.
                                foreach (var conflictProv in conflictPlaces)
                                {
                                    Battle battle = CreateBattle();
                                    newBattle = true;
                                    foreach (var aggCorps in corpsInNations[aggNation])
                                    {
                                        if (!aggCorps.Surrendered)
                                        {
                                            battle.LetJoinAsDefender(aggCorps);
                                        }                                        
                                    }


                                    foreach (var defCorps in corpsInNations[defNation])
                                    {
                                        if (defCorps.GetPlace() == conflictProv)
                                        {
                                            battle.LetJoinAsAttacker(defCorps);
                                        }
                                    }

                                    battle.CreateParticleEmitters();
                                }
                            }
                        }
                    }
                }
            } 
        }

        return newBattle;
    }

    /// <summary>
    /// Clears the surrendered flag once a corps is not in a battle and has no move order, so it can
    /// fight again; corps still moving or fighting keep the flag.
    /// </summary>
    public void ManageSurrenders()
    {
        foreach (var corps in WorldController.Instance.CorpsList)
        {
            if (corps.Surrendered)
            {
                if (!corps.IsInBattle() && !corps.HasMoveOrder())
                {
                    corps.Surrendered = false;
                }
            }
        }
    }

    /// <summary>
    /// Handles exhausted units: an attacker whose organisation is zero or below cancels its attack,
    /// and a defender in that state retreats. Each list is copied first so corps leaving a battle
    /// during the loop do not break the enumeration, and null corps or corps without a GameObject
    /// are skipped.
    /// </summary>
    public void CheckForRetreats()
    {
        foreach (var battle in Battles)
        {
            foreach (var corps in new List<Corps>(battle.Attackers))
            {
                if (corps != null && corps.gameObject != null)
                {
                    if (corps.GetOrg() <= 0f)
                    {
                        corps.CancelAttack();
                    }
                }
            }

            foreach (var corps in new List<Corps>(battle.Defenders))
            {
                if (corps != null && corps.gameObject != null)
                {
                    if (corps.GetOrg() <= 0f)
                    {
                        corps.Retreat();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows at most one light and particle system per province: the first emitter met for a
    /// province is switched on unless the province is fogged, and every later emitter for that
    /// province is switched off, even when it belongs to another battle.
    /// </summary>
    public void ManageEmitters()
    {
        if (Battles.Count > 0)
        {
            HashSet<Province> provinceEmitters = new HashSet<Province>();

            foreach (var battle in Battles)
            {
                foreach (var emitter in battle.Emitters)
                {
                    Province province = emitter.GetSource();

                    if (!provinceEmitters.Contains(province))
                    {
                        emitter.SetLightActive(!province.Fogged);
                        emitter.SetPSActive(!province.Fogged);
                        provinceEmitters.Add(province);
                    }
                    else
                    {
                        emitter.SetLightActive(false);
                        emitter.SetPSActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Iterates a snapshot so battles can be removed from Battles inside the loop; each finished
    /// battle is unregistered before it destroys itself.
    /// </summary>
    public void DeleteObsoleteBattles()
    {
        var battles = new List<Battle>(Battles);

        foreach (var battle in battles)
        {
            if (battle.DestroyNeeded())
            {
                Battles.Remove(battle);
                battle.DestroySelf();
            }
        }
    }

    /// <summary>
    /// Restores organisation for corps in no battle and not surrendered. Each division below
    /// maximum gains MaxOrganisation times the owner's RecoveryFactor times the supplies ratio, and
    /// also times the oil ratio if it uses oil, then is clamped to 0..MaxOrganisation. Example: max
    /// 100, factor 0.1, supplies 0.5 gives +5, so 97 becomes 100; with an oil ratio of 0.4 the gain
    /// is +2.
    /// </summary>
    public void RegenerateCorps()
    {
        foreach (var corps in WorldController.Instance.CorpsList)
        {
            if (corps.InBattles.Count == 0 && !corps.Surrendered)
            {
                float orgMod = corps.OwnedBy.Research.RecoveryFactor;

                foreach (var division in corps.Divisions)
                {
                    if (division.Organisation < division.MaxOrganisation)
                    {
                        float org = division.MaxOrganisation * orgMod;
                        org *= corps.OwnedBy.Industry.GetRealSuppliesRatio();

                        if (division.UsesOil)
                        {
                            org *= corps.OwnedBy.Industry.GetRealSuppliesOilRatio();
                        }

                        division.Organisation = Mathf.Clamp(division.Organisation + org, 0, division.MaxOrganisation);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes a corps from everything this class tracks: battle membership first, then CorpsList,
    /// then the GameObject. DestroyImmediate destroys it at once rather than at the end of the
    /// frame, so later lookups in the same step no longer find it.
    /// </summary>
    public void DeleteCorps(Corps corps)
    {
        corps.LeaveAllBattles();
        WorldController.Instance.CorpsList.Remove(corps);
        DestroyImmediate(corps.gameObject);
    }

    /// <summary>
    /// Moves the given divisions into a new corps in the same province; an empty call does nothing.
    /// The source corps is read from the first division's parent, so all divisions are expected to
    /// belong to it. The new corps takes the same owner, sits at the province origin and has the
    /// province as OldPlace, so battle checks treat it as already present.
    /// </summary>
    public void SplitCorps(params Division[] divisions)
    {
        if (divisions.Length > 0)
        {
            Corps oldCorps = divisions[0].transform.parent.GetComponent<Corps>();
            foreach (Division division in divisions)
            {
                oldCorps.Divisions.Remove(division);
            }


            Corps newCorps = Instantiate(PrefabCorps).GetComponent<Corps>();
            newCorps.OwnedBy = oldCorps.OwnedBy;
            newCorps.transform.SetParent(oldCorps.transform.parent);
            newCorps.transform.localPosition = Vector3.zero;
            newCorps.Divisions.AddRange(divisions);
            newCorps.OldPlace = oldCorps.transform.parent.GetComponent<Province>();

            foreach (Division division in divisions)
            {
                division.transform.SetParent(newCorps.transform);
            }


            WorldController.Instance.CorpsList.Add(newCorps);

            // The source corps is deleted only if it is now empty, after the new corps is
            // registered and before the province symbol is refreshed, so the symbol reflects the
            // final set of corps.
            if (oldCorps.Divisions.Count == 0)
            {
                DeleteCorps(oldCorps);
            }            

            newCorps.GetPlace().UpdateArmySymbol();
        }
    }

    /// <summary>
    /// Merges every later corps into corps[0]. Divisions are re-parented before each donor is
    /// deleted so destroying the donor's GameObject does not take them with it, and the donor's
    /// list is cleared first. At least one corps must be passed, because corps[0] is read after the
    /// loop.
    /// </summary>
    public void UniteCorps(params Corps[] corps)
    {
        for (int i = 1; i < corps.Length; i++)
        {
            foreach (var division in corps[i].Divisions)
            {
                division.transform.SetParent(corps[0].transform);
                corps[0].Divisions.Add(division);
            }

            corps[i].Divisions.Clear();
            DeleteCorps(corps[i]);
        }

        corps[0].GetPlace().UpdateArmySymbol();
    }

    /// <summary>
    /// Disbands a corps and refunds, for each division, the manpower cost from its Buildable
    /// component to the owner. Province and nation are captured before DeleteCorps destroys the
    /// corps. The nation and corps panels are refreshed only when the player controls that nation.
    /// </summary>
    public void SuspendCorps(Corps corps)
    {
        Province prov = corps.GetPlace();
        Nation nation = corps.OwnedBy;

        foreach (Division division in corps.Divisions)
        {
            corps.OwnedBy.IncreaseResource(corps.OwnedBy.ResourceManpower, division.GetComponent<Buildable>().CostsManpower);
        }

        DeleteCorps(corps);
        prov.UpdateArmySymbol();
        nation.UpdateNationalResources();

        if (Player.Instance.Controlling == nation)
        {
            Panel_Nation_Code.Instance.Show(nation);
            Panel_Corps_Code.Instance.UpdateData();
        }
    }

    /// <summary>
    /// Creates a one-division corps in target. The owner comes from the province, not the division,
    /// and the division is switched to that owner; OldPlace is the target itself, so the corps
    /// counts as already present there. Its values are finalised through DivisionModernizer, and it
    /// starts at full organisation before it is registered.
    /// </summary>
    public void PlaceNewCorps(Division division, Province target)
    {
        Corps corps = Instantiate(PrefabCorps).GetComponent<Corps>();
        corps.OwnedBy = target.OwnedBy;
        corps.transform.SetParent(target.transform);
        corps.transform.localPosition = Vector3.zero;
        corps.OldPlace = corps.GetPlace();
        corps.Divisions.Add(division);

        division.transform.SetParent(corps.transform);
        division.OwnedBy = corps.OwnedBy;

        foreach (var div in corps.Divisions)
        {
            div.GetComponent<DivisionModernizer>().CalculateFinalValues(false);
            div.Organisation = div.MaxOrganisation;
        }

        WorldController.Instance.CorpsList.Add(corps);
        target.UpdateArmySymbol();
    }

    public void GiveOrderMove(Corps corps, Province target)
    {
        corps.MoveTo(target);
    }

    /// <summary>
    /// Battles must be created here so each is parented under ContainerBattles and added to
    /// Battles, which the other battle routines iterate.
    /// </summary>
    public Battle CreateBattle()
    {
        Battle battle = Instantiate(PrefabBattle).GetComponent<Battle>();
        battle.transform.SetParent(ContainerBattles.transform);
        Battles.Add(battle);
        return battle;
    }

    /// <summary>
    /// Sends home corps standing on foreign land they have no claim to: a land province controlled
    /// by its own owner, which is not the corps owner, with no active alliance and no pending or
    /// active war between the corps owner and the controller. Matches are collected first and
    /// handled afterwards because SuspendCorps removes entries from CorpsList, which cannot change
    /// while it is being enumerated.
    /// </summary>
    public void ReturnInvalidCorps()
    {
        List<Corps> corpsToReturn = null;

        foreach (var corps in WorldController.Instance.CorpsList)
        {
            Province corpsPlace = corps.GetPlace();

            if (!corpsPlace.Terrain.Water
                    && corpsPlace.ControlledBy == corpsPlace.OwnedBy
                    && corpsPlace.ControlledBy != corps.OwnedBy
                    && !corps.OwnedBy.Diplomacy.HasActive<ContractAlliance>(corps.OwnedBy, corpsPlace.ControlledBy)
                    && !corps.OwnedBy.Diplomacy.HasPendingOrActive<ContractWar>(corps.OwnedBy, corpsPlace.ControlledBy)
               )
            {
                if (corpsToReturn == null)
                {
                    corpsToReturn = new List<Corps>();
                }

                corpsToReturn.Add(corps);
            }
        }

        if (corpsToReturn != null)
        {
            foreach (var corps in corpsToReturn)
            {
                // A returned corps is moved to its nation's central province and loses all
                // organisation; if there is no central province it is disbanded instead. The
                // province it left then refreshes its symbol and controlling nation in both cases.
                var returnProv = WorldController.Instance.GetCentralProvince(corps.OwnedBy);
                var corpsPlace = corps.GetPlace();
                
                if (returnProv != null)
                {
                    corps.transform.SetParent(returnProv.transform);
                    corps.MoveTo(returnProv);
                    corps.transform.position = returnProv.transform.position;

                    foreach (var division in corps.Divisions)
                    {
                        division.Organisation = 0f;
                    }

                    returnProv.UpdateArmySymbol();
                    returnProv.UpdateControllingNation();
                }
                else
                {
                    Instance.SuspendCorps(corps);
                }

                corpsPlace.UpdateArmySymbol();
                corpsPlace.UpdateControllingNation();
            }
        }
    }

    /// <summary>
    /// Resolves every nation's queued ICBM strikes after destroying the effect objects spawned
    /// earlier. Each target uses one missile and has its industry, civil structures, material
    /// production, fortress and manpower set to zero, and every corps there is deleted. Once a
    /// nation has no missiles left, its remaining targets are skipped, and its target list is
    /// cleared either way.
    /// </summary>
    public void ExecuteICBMs()
    {
        foreach (Transform transform in WorldController.Instance.ContainerICBMGfx.transform)
        {
            Destroy(transform.gameObject);
        }

        HashSet<Province> provinces = new HashSet<Province>();

        foreach (var nation in WorldController.Instance.Nations)
        {
            if (nation.ICBMTargets.Count > 0)
            {
                foreach (var target in nation.ICBMTargets)
                {
                    if (nation.ICBMs <= 0)
                    {
                        break;
                    }

                    nation.ICBMs--;

                    // Each enhancement level is set to 0 and Calculate is called right after, so
                    // the enhancement recomputes from the new level.
                    target.ResourceIndustry.Amount = 0;
                    target.EnhancementIndustry.Level = 0;
                    target.EnhancementIndustry.Calculate();

                    target.ResourceCivilStructures.Amount = 0;
                    target.EnhancementCS.Level = 0;
                    target.EnhancementCS.Calculate();

                    target.ResourceMaterial.ProductionPerRound = 0;
                    target.EnhancementMaterial.Level = 0;
                    target.EnhancementMaterial.Calculate();

                    target.EnhancementFortress.Level = 0;
                    target.EnhancementFortress.Calculate();

                    target.ResourceManpower.Amount = 0;

                    if (target.CountCorps() > 0)
                    {
                        foreach (var corps in target.GetCorps())
                        {
                            DeleteCorps(corps);
                        }

                        target.UpdateArmySymbol();
                    }

                    // provinces remembers targets that already got an explosion effect, so a
                    // province hit by several missiles, from one nation or several, gets a single
                    // effect object.
                    if (!provinces.Contains(target))
                    {
                        var particles = Instantiate(WorldController.Instance.PrefabICBMParticles);
                        particles.transform.SetParent(WorldController.Instance.ContainerICBMGfx.transform);
                        particles.transform.position = target.transform.position;
                        provinces.Add(target);
                    }
                }

                nation.ICBMTargets.Clear();
            }
        }
    }
}
