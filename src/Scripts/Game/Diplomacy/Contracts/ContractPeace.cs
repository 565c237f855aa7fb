/*
 * Settles a war between the offer's initiator and the nation that accepts it. OnSend fills in the
 * derived terms (aggression cost, annexation, white peace) from the requested provinces and
 * resource share. CanBeSent allows an offer only during an active war. GetWarpointsValue and
 * GetConditions turn the same fields into a 0 to 100 score and a readable list of terms. On
 * acceptance, OnAccept ends the shared wars, moves resources and provinces, pulls both sides out
 * of common battles, hands occupied land back to its owners and moves stranded corps home, then
 * refreshes resources, messages and the world.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class ContractPeace : ContractGeneral
{
    /// <summary>
    /// Set by OnSend when no provinces, resources or annexation are asked for; on acceptance it
    /// lowers aggressiveness and switches the info message.
    /// </summary>
    public bool WhitePeace;
    /// <summary>
    /// Set by OnSend when the claim covers every province the receiver owns; on acceptance the
    /// claim count is recomputed from the map instead of the requested number.
    /// </summary>
    public bool Annexation;

    /// <summary>
    /// Fraction of each tradable resource moved from acceptor to initiator, e.g. 0.25 moves a
    /// quarter; GetConditions shows it multiplied by 100 as a percent.
    /// </summary>
    public float TakeResourcesPercent;
    /// <summary>
    /// Number of claim passes in OnAccept, each moving at most one province to the initiator; a
    /// pass that finds no candidate moves nothing.
    /// </summary>
    public int ClaimedProvinces;

    public ContractPeace()
    {
    }

    public override void OnAccept(Nation acceptor)
    {
        base.OnAccept(acceptor);

        //White peace: if you started the war or joined it for an ally, your aggr is reduced
        if (WhitePeace)
        {
            // For each side, only the first shared war that it started, or that was started by one
            // of its allies, counts; the break keeps the reduction to a single 10-point step,
            // floored at 0.
            foreach (var c in Initiator.Diplomacy.GetActiveContracts<ContractWar>())
            {
                if (c.Members.Contains(acceptor))
                {
                    if (c.Initiator == Initiator || Initiator.Diplomacy.HasActive<ContractAlliance>(Initiator, c.Initiator))
                    {
                        Initiator.Diplomacy.Aggressiveness -= 10;
                        if (Initiator.Diplomacy.Aggressiveness < 0)
                            Initiator.Diplomacy.Aggressiveness = 0;
                        break;
                    }
                }
            }
            foreach (var c in acceptor.Diplomacy.GetActiveContracts<ContractWar>())
            {
                if (c.Members.Contains(Initiator))
                {
                    if (c.Initiator == acceptor || acceptor.Diplomacy.HasActive<ContractAlliance>(acceptor, c.Initiator))
                    {
                        acceptor.Diplomacy.Aggressiveness -= 10;
                        if (acceptor.Diplomacy.Aggressiveness < 0)
                            acceptor.Diplomacy.Aggressiveness = 0;
                        break;
                    }
                }
            }
        }

        // Every active war of the acceptor that lists both nations as members is cancelled, not
        // just the first one.
        foreach (var item in acceptor.Diplomacy.GetActiveContracts<ContractWar>())
        {
            if (item.Members.Contains(acceptor) && item.Members.Contains(Initiator))
                acceptor.Diplomacy.Cancel(item);
        }

        if (TakeResourcesPercent > 0)
        {
            foreach (var resource in acceptor.GetTradableResources_Internal())
            {
                // Example: 200 units at 0.25 gives 50 taken, and the same amount is added to the
                // initiator's resource of the same name.
                float takenAmount = resource.Amount * TakeResourcesPercent;
                if (takenAmount > 0)
                {
                    acceptor.ReduceResource(resource.gameObject, takenAmount);
                    Initiator.IncreaseResource(Initiator.GetResourceByName(resource.ResourceName).gameObject, takenAmount);
                }
            }
        }

        if (Annexation)
        {
            // Annexation replaces the requested number with a count of acceptor-owned provinces
            // held by either side; provinces controlled by a third nation are not counted, so they
            // stay with the acceptor.
            ClaimedProvinces = 0;
            foreach (var p in WorldController.Instance.GetOwnedProvinces_Internal(acceptor))
            {
                if (p.ControlledBy == acceptor || p.ControlledBy == Initiator)
                    ClaimedProvinces++;
            }
        }

        //Finally, it's time to claim the provinces
        if (ClaimedProvinces > 0)
        {
            bool executed = false;
            // Each pass rescans the acceptor's owned provinces, since the previous pass may have
            // moved one to the initiator. Only provinces controlled by the acceptor or the
            // initiator are candidates, rated by how many neighbours the initiator both owns and
            // controls.
            for (int i = 0; i < ClaimedProvinces; i++)
            {
                Province claimed = null;
                Province wasEnemy = null;
                int claimedRating = 0; //rating the enemy
                int wasEnemyRating = 0; //rating the emeny's owned land
                foreach (var p in WorldController.Instance.GetOwnedProvinces_Internal(acceptor))
                {
                    if (p.ControlledBy == acceptor || p.ControlledBy == Initiator)
                    {
                        int initiatorNeighbours = 0;
                        foreach (var n in p.Neighbours)
                        {
                            if (n.OwnedBy == Initiator && n.ControlledBy == Initiator)
                                initiatorNeighbours++;
                        }
                        if (initiatorNeighbours > 0)
                        {
                            // The strict comparison keeps the first province met on a tie. claimed
                            // tracks the best candidate overall, and wasEnemy the best one already
                            // occupied by the initiator, which takes priority below.
                            if (initiatorNeighbours > claimedRating)
                            {
                                claimed = p;
                                claimedRating = initiatorNeighbours;
                            }
                            if (initiatorNeighbours > wasEnemyRating && p.ControlledBy == Initiator)
                            {
                                wasEnemy = p;
                                wasEnemyRating = initiatorNeighbours;
                            }
                        }
                    }
                }

                //Claim the province
                if (wasEnemy != null)
                {
                    WorldController.Instance.SetProvinceOwner(wasEnemy, Initiator);
                    WorldController.Instance.SetProvinceController(wasEnemy, Initiator);
                    wasEnemy.UpdateControllingNation();
                    wasEnemy.UpdateArmySymbol();
                    executed = true;
                }
                else if (claimed != null)
                {
                    WorldController.Instance.SetProvinceOwner(claimed, Initiator);
                    WorldController.Instance.SetProvinceController(claimed, Initiator);
                    claimed.UpdateControllingNation();
                    claimed.UpdateArmySymbol();
                    executed = true;
                }
                else //desperate attempts provinces
                {
                    // Reached only when no candidate borders initiator land. The order is beaches
                    // connected to the initiator that it occupies, then those still held by the
                    // acceptor, then any province the initiator occupies, then any province the
                    // acceptor holds; the pick is random within the first non-empty group.
                    List<Province> tmpProv = new List<Province>();

                    List<Province> tmpBeaches = acceptor.GetComponent<AIMain>().GetOwnedBeachesConnectedTo(Initiator);

                    //Beaches owned by acceptor, controlled by initiator
                    foreach (var p in tmpBeaches)
                    {
                        if (p.ControlledBy == Initiator)
                            tmpProv.Add(p);
                    }
                    if (tmpProv.Count > 0)
                        claimed = tmpProv[UnityEngine.Random.Range(0, tmpProv.Count)];

                    //Beaches owned and controlled by acceptor
                    if (claimed == null)
                    {
                        tmpProv.Clear();
                        foreach (var p in tmpBeaches)
                        {
                            if (p.ControlledBy == acceptor)
                                tmpProv.Add(p);
                        }
                        if (tmpProv.Count > 0)
                            claimed = tmpProv[UnityEngine.Random.Range(0, tmpProv.Count)];
                    }

                    //Owned by acceptor, controlled by initiator
                    if (claimed == null)
                    {
                        tmpProv.Clear();
                        foreach (var p in WorldController.Instance.GetOwnedProvinces_Internal(acceptor))
                        {
                            if (p.ControlledBy == Initiator)
                                tmpProv.Add(p);
                        }
                        if (tmpProv.Count > 0)
                            claimed = tmpProv[UnityEngine.Random.Range(0, tmpProv.Count)];
                    }

                    //Owned and controlled by acceptor
                    if (claimed == null)
                    {
                        tmpProv.Clear();
                        foreach (var p in WorldController.Instance.GetOwnedProvinces_Internal(acceptor))
                        {
                            if (p.ControlledBy == acceptor)
                                tmpProv.Add(p);
                        }
                        if (tmpProv.Count > 0)
                            claimed = tmpProv[UnityEngine.Random.Range(0, tmpProv.Count)];
                    }

                    //Apply the change
                    if (claimed != null)
                    {
                        WorldController.Instance.SetProvinceOwner(claimed, Initiator);
                        WorldController.Instance.SetProvinceController(claimed, Initiator);
                        claimed.UpdateControllingNation();
                        claimed.UpdateArmySymbol();
                        executed = true;
                    }
                }
            }
            // Borders are redrawn once after all passes, and only if at least one province changed
            // hands.
            if (executed)
                WorldController.Instance.UpdateNationBorders();

            //If the victim has no province left, we also obtain all of its money
            if (WorldController.Instance.CountOwnedProvinces(acceptor) == 0)
            {
                // Checked only when provinces were claimed. The full money amount is read first
                // and then moved in one transfer.
                float amountMoney = acceptor.ResourceMoney.GetComponent<Resource>().Amount;
                acceptor.ReduceResource(acceptor.ResourceMoney, amountMoney);
                Initiator.IncreaseResource(Initiator.ResourceMoney, amountMoney);
            }
        }

        //All battles involving these opponents have to be stopped
        foreach (var battle in MilitaryController.Instance.Battles)
        {
            // hadAtt and hadDef mark whether acceptor and initiator corps appear anywhere in the
            // battle, on either side; the scan stops as soon as both are found.
            bool hadAtt = false;
            bool hadDef = false;
            // Attackers and defenders are gathered into a separate list, so the release loop below
            // does not walk the battle's own lists while LetLeave runs.
            List<Corps> corpsCopy = new List<Corps>(battle.Attackers);
            corpsCopy.AddRange(battle.Defenders);
            foreach (var corps in corpsCopy)
            {
                if (corps.OwnedBy == acceptor)
                    hadAtt = true;
                if (corps.OwnedBy == Initiator)
                    hadDef = true;

                if (hadAtt && hadDef)
                    break;
            }

            if (hadAtt && hadDef)
            {
                // Only the two peace partners' corps leave; other participants stay in the battle.
                foreach (var corps in corpsCopy)
                {
                    if (corps.OwnedBy == acceptor || corps.OwnedBy == Initiator)
                    {
                        battle.LetLeave(corps);
                    }
                }
            }
        }

        //Finally, give each nation back control of its own provinces
        foreach (var p in WorldController.Instance.GetOwnedProvinces(acceptor))
        {
            // Occupied provinces go back under their owners' control. Provinces claimed above are
            // already owned and controlled by the initiator, so they are not touched here.
            if (p.ControlledBy == Initiator)
            {
                WorldController.Instance.SetProvinceController(p, acceptor);
                p.UpdateControllingNation();
            }
        }
        foreach (var p in WorldController.Instance.GetOwnedProvinces(Initiator))
        {
            if (p.ControlledBy == acceptor)
            {
                WorldController.Instance.SetProvinceController(p, Initiator);
                p.UpdateControllingNation();
            }
        }

        //Remove all armies that are located on wrong tiles
        Province suspendProvince = WorldController.Instance.GetCentralProvince(Initiator);
        // Initiator corps standing on acceptor-owned land move to the initiator's central province
        // with division organisation reset to 0, or are suspended when there is no central
        // province; the province they left is refreshed.
        foreach (var corp in WorldController.Instance.GetCorpsOf(Initiator))
        {
            if (corp.GetPlace().OwnedBy == acceptor)
            {
                Province pTmp = corp.GetPlace();
                if (suspendProvince != null)
                {
                    corp.transform.SetParent(suspendProvince.transform);
                    corp.MoveTo(suspendProvince);
                    corp.transform.position = suspendProvince.transform.position;
                    foreach (var div in corp.Divisions)
                        div.Organisation = 0;
                }
                else
                    MilitaryController.Instance.SuspendCorps(corp);
                pTmp.UpdateArmySymbol();
                pTmp.UpdateControllingNation();
            }
        }

        // The central province is refreshed once, after all the moves.
        if (suspendProvince != null)
        {
            suspendProvince.UpdateArmySymbol();
            suspendProvince.UpdateControllingNation();
        }

        suspendProvince = WorldController.Instance.GetCentralProvince(acceptor);
        // Same relocation for acceptor corps on initiator-owned land, which includes provinces
        // claimed in this call.
        foreach (var corp in WorldController.Instance.GetCorpsOf(acceptor))
        {
            if (corp.GetPlace().OwnedBy == Initiator)
            {
                Province pTmp = corp.GetPlace();
                if (suspendProvince != null)
                {
                    corp.transform.SetParent(suspendProvince.transform);
                    corp.MoveTo(suspendProvince);
                    corp.transform.position = suspendProvince.transform.position;
                    foreach (var div in corp.Divisions)
                        div.Organisation = 0;
                }
                else
                    MilitaryController.Instance.SuspendCorps(corp);
                pTmp.UpdateArmySymbol();
                pTmp.UpdateControllingNation();
            }
        }

        if (suspendProvince != null)
        {
            suspendProvince.UpdateArmySymbol();
            suspendProvince.UpdateControllingNation();
        }

        acceptor.UpdateNationalResources();
        Initiator.UpdateNationalResources();

        if (!WhitePeace)
        {
            string msgContent = "A nation (left) accepted a peace offer from its former enemy (right) under the following conditions:\n" + GetConditions() + ".";
            WorldController.Instance.CreateInfoMessage(msgContent, true, false, acceptor, Initiator);
        }
        else
            WorldController.Instance.CreateInfoMessage("These nations made white peace", true, true, acceptor, Initiator);
        MilitaryController.Instance.ReturnInvalidCorps();
        WorldController.Instance.MarkWorldAsDirty();

        // The nation panel is reopened for the player's nation after all the changes.
        if (Player.Instance.Controlling != null)
            Panel_Nation_Code.Instance.Show(Player.Instance.Controlling);
    }

    public override void OnSend(Nation receiver)
    {
        base.OnSend(receiver);

        // Aggression cost is one per claimed province plus twice the resource fraction, e.g. 3
        // provinces at 0.5 adds 4.
        AggroForSender += ClaimedProvinces;
        if (TakeResourcesPercent > 0)
            AggroForSender += 2 * TakeResourcesPercent;
        // Claiming exactly as many provinces as the receiver owns turns the offer into annexation,
        // which gets zero duration and cannot be declined.
        if (ClaimedProvinces == WorldController.Instance.CountOwnedProvinces(receiver))
            Annexation = true;

        //Annexation stuff
        if (Annexation)
        {
            Duration = 0;
            NotDeniable = true;
        }

        // Runs after annexation is decided, so white peace applies only when no term remains.
        if (!Annexation && TakeResourcesPercent == 0 && ClaimedProvinces == 0)
            WhitePeace = true;
    }

    /// <summary>
    /// Indicates how high the value of this peace offer is for a receiver nation. Not the same value as this offer itself is offering.
    /// </summary>
    /// <param name="receiver"></param>
    /// <returns></returns>
    public int GetWarpointsValue(Nation receiver)
    {
        // Adds the claimed share of the receiver's provinces, 1 for annexation and the resource
        // fraction, clamps the sum to 0..1, scales it to 0..100 and truncates. Example: 2 of 8
        // provinces plus 0.3 gives 0.25 + 0.3, which is 55; annexation on its own already reaches
        // 100. A receiver with no provinces skips the division.
        float value = 0;
        int ownedProv = WorldController.Instance.CountOwnedProvinces(receiver);
        if (ownedProv > 0)
            value = (float)ClaimedProvinces / ownedProv;

        if (Annexation)
            value += 1;

        value += TakeResourcesPercent;

        return (int)(Mathf.Clamp01(value) * 100);
    }

    public string GetConditions()
    {
        // Each term appends ", " and the last two characters are then cut, e.g. 3 provinces at
        // 0.25 gives "3 of our provinces, 25% of our resources". Annexation replaces the whole
        // text.
        string conds = string.Empty;
        if (WhitePeace)
            conds += "No conditions, ";
        if (ClaimedProvinces > 0)
            conds += ClaimedProvinces + " of our provinces, ";
        if (TakeResourcesPercent > 0)
            conds += (TakeResourcesPercent * 100).ToString("0") + "% of our resources, ";
        if (conds != string.Empty)
            conds = conds.Substring(0, conds.Length - 2);
        if (Annexation)
            conds = "Annexation";
        return conds;
    }

    public override bool CanBeSent(Nation sender, Nation receiver)
    {
        bool baseAllows = base.CanBeSent(sender, receiver);
        bool thisAllows = false;

        // Needs an active war between the two and no peace offer already sent by the sender to
        // this receiver; the base check must pass as well.
        if (sender.Diplomacy.HasActive<ContractWar>(sender, receiver) && !sender.Diplomacy.HasSentOffer<ContractPeace>(receiver))
            thisAllows = true;

        return baseAllows && thisAllows;
    }
}
