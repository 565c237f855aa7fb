/*
 * Runs one nation's diplomacy each round. DoNextRound marks answered incoming messages as
 * processed, queues candidate contracts for each receiver, sends at most one queued contract per
 * receiver, and then may cancel alliances and embargoes. Every choice is a random roll against a
 * probability built from the nation's global aims, its relations, aggressiveness, army
 * organisation and warpoints. Random.Range(0f, 1f) never returns more than 1, so a probability of
 * 1.1 makes any "<" roll certain. The public CheckIncomingContracts answers pending offers and
 * invitations separately. The aim flags are shared fields refreshed before use, and SendQueue
 * persists between rounds, so unsent contracts carry over.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class AIDiplomacy : AIAbstract {

    /// <summary>
    /// Holds, for each receiver, a FIFO of contract GameObjects waiting to go out. Entries are
    /// either shared prefabs or per-nation instances, such as a fresh peace or an existing
    /// alliance. It is created in Init, so it exists once Awake has run.
    /// </summary>
    public Dictionary<Nation, Queue<GameObject>> SendQueue;

    int countDivsAlliance;
    /// <summary>
    /// Holds this nation's own total army organisation, refreshed at the start of DoNextRound.
    /// CheckAlliance compares it against aggressive neighbours. It stays 0 until the first round.
    /// </summary>
    int armyOrg;

    /// <summary>
    /// Global-aim flags shared with the Check* helpers. They are valid only after EnqueueContracts
    /// or CheckIncomingContracts has refreshed them.
    /// </summary>
    bool isNeutralState = false;
    bool isWorldPolice = false;
    bool isWorldDominator = false;
    bool isAlliedState = false;

    /// <summary>
    /// Runs from the base Awake, so the queue is ready before any round or incoming check.
    /// </summary>
    public override void Init()
    {
        base.Init();
        SendQueue = new Dictionary<Nation, Queue<GameObject>>();
    }

    public override void DoNextRound()
    {
        base.DoNextRound();

        // Must be refreshed every round, because CheckAlliance, reached through
        // CheckIncomingContracts, reads the field and not a fresh total.
        armyOrg = WorldController.Instance.GetTotalArmyOrg(GetNation());

        // Mark all answered messages as processed
        foreach (DiplomaticMessage msg in GetNation().Diplomacy.IncomingMessages)
        {
            // Any answered message is flagged, whatever the answer was, so CheckIncomingContracts
            // skips it from now on. Enqueueing comes before sending so that contracts chosen this
            // round can go out at once.
            if (msg.Accepted || msg.Canceled || msg.Declined)
            {
                msg.AlreadyProcessed = true;
            }
        }

        // Enqueue Contracts
        EnqueueContracts();

        // Send all Contracts
        SendAllContracts();

        // Cancel or Edit Contracts
        CheckContractsToCancel();
    }

    /// <summary>
    /// Makes one cancel roll per current contract. Alliances are considered only while the nation
    /// has no active war, counted once before the loop. Embargoes are considered only when this
    /// nation initiated them.
    /// </summary>
    private void CheckContractsToCancel()
    {
        float probability = 0f;

        // WAR Contract per se needs to be made ended by Peace
        int warCnt = GetNation().Diplomacy.CountActiveContracts<ContractWar>();

        // A copy is iterated so that Cancel changing the nation's contract list cannot disturb the
        // enumeration.
        List<ContractGeneral> currentContracts = new List<ContractGeneral>(GetNation().Diplomacy.GetCurrentContracts_Internal());
        foreach (ContractGeneral con in currentContracts)
        {
            probability = 0f;

            // ALLIANCE
            if (con is ContractAlliance && warCnt == 0)
            {
                // Averages relation and aggressiveness over the other non-null members only.
                float avgRel = 0;
                float avgAgress = 0;
                int cnt = 0;
                foreach (Nation member in con.Members)
                {
                    if (member != GetNation() && member != null)
                    {
                        cnt++;
                        avgRel += RelationController.Instance.GetRelation(GetNation(), member);
                        avgAgress += member.Diplomacy.Aggressiveness;
                    }
                }
                // If no other non-null member exists, cnt is 0 and both float divisions give NaN.
                // The "> 0" and "< 0" tests below are then false, so probability stays 0.
                avgRel /= cnt;
                avgAgress /= cnt;
                if (avgAgress > 0)
                {
                    // Example: an average aggressiveness of 15 gives Clamp01(0.5) * 0.33 = 0.165,
                    // and 30 or more caps the chance at 0.33. A world-domination aim zeroes it,
                    // but a negative average relation below forces 1 regardless.
                    probability = Mathf.Clamp01(avgAgress / 30f) * 0.33f;
                    if (GetNation().HasGlobalAim<AimWorldDomination>())
                    {
                        probability = 0f;
                    }
                }
                if (avgRel < 0)
                {
                    probability = 1f;
                }

                // break
                if (UnityEngine.Random.Range(0f, 1f) <= probability)
                {
                    GetNation().Diplomacy.Cancel(con);
                }
            }

            // EMBARGO
            probability = 0f;
            // The probability is reset here because the alliance branch may have raised it for
            // this same contract.
            if (con is ContractTradeEmbargo && con.Initiator == GetNation())
            {
                Nation memb = ((ContractTradeEmbargo)con).GetVictim();
                // A contract without a resolvable victim is left untouched.
                if (memb != null )
                {
                    // World-Police will keep embargo against possifik, neutralstates will always alter it
                    if (!GetNation().HasGlobalAim<AimWorldPolice>() && memb.Diplomacy.Aggressiveness <= 5)
                    {
                        // Nations that are not world police lift an embargo once the victim's
                        // aggressiveness is at most 5. World police keep it until the victim's
                        // aggressiveness reaches 0 or below.
                        probability = 1f;
                    }
                    if (GetNation().HasGlobalAim<AimWorldPolice>() && memb.Diplomacy.Aggressiveness <= 0)
                    {
                        probability = 1f;
                    }
                    if (probability == 0f)
                    {
                        // An alliance with the victim lifts the embargo too, but it is checked
                        // only when neither aggressiveness rule applied.
                        if (GetNation().Diplomacy.HasActive<ContractAlliance>(GetNation(),memb))
                        {
                            probability = 1f;
                        }
                    }
                    if (UnityEngine.Random.Range(0f, 1f) < probability)
                    {
                        GetNation().Diplomacy.Cancel(con);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Answers every unprocessed, deniable offer or invitation. Non-aggression, alliance and peace
    /// contracts each go to their own helper, and each helper ends in Accept or Refuse. Messages of
    /// any other contract type get no answer here.
    /// </summary>
    public void CheckIncomingContracts()
    {
        // These flags are refreshed first because the helpers below read them instead of querying
        // the aims again.
        isNeutralState = GetNation().HasGlobalAim<AimNeutralState>();
        isWorldPolice = GetNation().HasGlobalAim<AimWorldPolice>();
        isWorldDominator = GetNation().HasGlobalAim<AimWorldDomination>();
        isAlliedState = GetNation().HasGlobalAim<AimAlliedState>();

        // Marking a message as processed after it is answered is left to DoNextRound, which checks
        // Accepted, Canceled or Declined on the next round.
        foreach (DiplomaticMessage msg in GetNation().Diplomacy.IncomingMessages)
        {
            // Ignore processed messages
            if (msg.AlreadyProcessed) continue;

            // Only accept/decline Offers/Invitations
            if (msg.IsOffer || msg.IsInvitation)
            {
                // and only things which could be denied
                if (msg.RelatedContract.NotDeniable)
                {
                    // Non-deniable contracts are skipped without being marked, so they are seen
                    // again on every call.
                    continue;
                }

                // Who sent = member of alliance who invites us or offers from other one we want us part of 
                if (msg.Sender == null || msg.RelatedContract.Initiator == null)
                {
                    // sender no longer exists
                    msg.AlreadyProcessed = true;
                    // Marking the message here stops a sender that no longer exists from being
                    // checked again.
                    continue;
                }

                // NON AGGRESSION CONTRACT
                if (msg.RelatedContract is ContractNonAggression)
                {
                    // These are separate ifs, not else-ifs, but a contract normally matches only
                    // one of the three types.
                    CheckNonAggression(msg);
                }

                // ALLIANCE
                if (msg.RelatedContract is ContractAlliance)
                {
                    CheckAlliance(msg);
                }

                // PEACE
                if (msg.RelatedContract is ContractPeace)
                {
                    CheckPeace(msg);
                }
            }
        }
    }

    /// <summary>
    /// Refuses outright when the sender is already at war or allied with us, or when a
    /// non-aggression pact already exists, because probability stays 0 and no roll is below 0.
    /// Otherwise each rule below can only raise the chance.
    /// </summary>
    private void CheckNonAggression(DiplomaticMessage msg)
    {
        float probability = 0.0f;
        
        // check special of NON AGGRESSION
        bool ok = true;
        // The war and alliance checks look at the sender's Diplomacy, while the existing-pact
        // check looks at ours.
        if (msg.Sender.Diplomacy.HasActive<ContractWar>(msg.Sender, GetNation())) ok = false;
        if (msg.Sender.Diplomacy.HasActive<ContractAlliance>(msg.Sender, GetNation())) ok = false;
        if (GetNation().Diplomacy.HasActive<ContractNonAggression>(GetNation(), msg.Sender)) ok = false;
        if (ok)
        {
            // Neutral States accept
            if (isNeutralState)
            {
                // A value of 1.1 exceeds every roll, so acceptance is certain.
                probability = 1.1f;
            }

            // Compares guessed organisation of the whole alliance on each side. A stronger sender
            // bloc makes acceptance certain.
            if (GetMainAI().GuessArmyOrgAlliance(msg.Sender) > GetMainAI().GuessArmyOrgAlliance(GetNation()))
            {
                probability = 1.1f;
            }

            // defend against accepts unless we want to conquer
            if (GetNation().HasLocalAim<LocalAimDefendAgainst>(msg.Sender) && !GetNation().HasLocalAim<LocalAimConquer>(msg.Sender))
            {
                // A defend-against aim makes acceptance certain only if we do not also aim to
                // conquer the sender.
                probability = 1.1f;
            }

            // WORLD POLICE should accept anyway if enemy is not aggressive
            if (isWorldPolice && msg.Sender.Diplomacy.Aggressiveness == 0 && RelationController.Instance.GetRelation(msg.Sender, GetNation()) >= 50f && !GetNation().HasLocalAim<LocalAimConquer>(msg.Sender))
            {
                // Floors only raise the chance, so an earlier 1.1 survives. This one applies to
                // world police facing a sender with aggressiveness 0 and a relation of at least
                // 50.
                if (probability < 0.75f) probability = 0.75f;
            }

            // World Dominator accepts with low chance on good relations
            if (isWorldDominator && RelationController.Instance.GetRelation(msg.Sender, GetNation()) >= 50f && !GetNation().HasLocalAim<LocalAimConquer>(msg.Sender))
            {
                // World dominators with a relation of at least 50 and no conquer aim get a floor
                // of 0.25.
                if (probability < 0.25f) probability = 0.25f;
            }

            // ANY OTHER (mid-sized states)
            if (!isWorldDominator && !isWorldPolice && !isNeutralState && RelationController.Instance.GetRelation(msg.Sender, GetNation()) >= 50f && !GetNation().HasLocalAim<LocalAimConquer>(msg.Sender))
            {
                // Nations with none of the three big aims get a floor of 0.5 when the relation is
                // at least 50 and they have no conquer aim.
                if (probability < 0.5f) probability = 0.5f;
            }
        }

        // Any answer other than acceptance, including every blocked case, becomes Refuse.
        if (UnityEngine.Random.Range(0f, 1f) < probability)
        {
            GetNation().Diplomacy.Accept(msg);
        }
        else
        {
            GetNation().Diplomacy.Refuse(msg);
        }
    }

    /// <summary>
    /// Considers an alliance only when we have none yet, the sender is at no war, we are not
    /// already allied with it, and we do not aim to conquer it. Here the rules overwrite each other
    /// in order rather than raising a floor. For example, a neutral nation with relation 95 gets
    /// 0.25 and then 0.
    /// </summary>
    private void CheckAlliance(DiplomaticMessage msg)
    {
        float probability = 0.0f;
        // If any of these preconditions fails, probability stays 0 and the offer is refused.
        if (GetNation().Diplomacy.CountActiveContracts<ContractAlliance>() == 0 && msg.Sender.Diplomacy.CountActiveContracts<ContractWar>() == 0
            && !msg.Sender.Diplomacy.HasActive<ContractAlliance>(msg.Sender, GetNation()) && !GetNation().HasLocalAim<LocalAimConquer>(msg.Sender))
        {
            // very good relations
            if (RelationController.Instance.GetRelation(GetNation(), msg.Sender) >= 90f)
            {
                probability = 0.25f;
            }

            // Neutral States should not agree
            if (isNeutralState)
            {
                // A neutral aim cancels the "very good relations" chance. Neither of the later
                // rules that could make acceptance certain applies to a neutral nation.
                probability = 0f;
            }

            // but world police should only accept if he is no possifik and has good relations
            if (isWorldPolice && msg.Sender.Diplomacy.Aggressiveness == 0 && RelationController.Instance.GetRelation(GetNation(), msg.Sender) >= 90f)
            {
                // World police need a sender with aggressiveness 0 as well as a relation of at
                // least 90, and then get 0.25.
                probability = 0.25f;
            }

            // world dominator wants no global peace
            if (isWorldDominator && RelationController.Instance.GetRelation(GetNation(), msg.Sender) >= 90f)
            {
                probability = 0.25f;
            }
            if (isAlliedState && RelationController.Instance.GetRelation(GetNation(), msg.Sender) >= 25f)
            {
                // An allied-state aim accepts with certainty from a relation of only 25.
                probability = 1.1f;
            }

            // if aggressive neighbours are at least as strong as we are, accept support
            if (!isNeutralState && RelationController.Instance.GetRelation(GetNation(), msg.Sender) >= 25f)
            {
                // Sums the guessed organisation of every neighbour with positive aggressiveness.
                // For example, neighbours at 40 and 70 give 110, which meets an armyOrg of 100 and
                // forces acceptance.
                int possifikOrg = 0;
                foreach (Nation poss in GetMainAI().GetNeighbours_Internal())
                {
                    if (poss.Diplomacy.Aggressiveness > 0)
                    {
                        possifikOrg += GetMainAI().GuessArmyOrg(poss);
                    }
                }
                // armyOrg is the field set by DoNextRound. Before the first round it is 0, so this
                // test passes whenever the relation rule holds.
                if (possifikOrg >= armyOrg)
                {
                    probability = 1.1f;
                }
            }
        }

        // Certain outcomes use 1.1 because a roll of exactly 1.0 is never below 1.
        if (UnityEngine.Random.Range(0f, 1f) < probability)
        {
            GetNation().Diplomacy.Accept(msg);
        }
        else
        {
            GetNation().Diplomacy.Refuse(msg);
        }
    }

    /// <summary>
    /// Weighs a peace only from a nation we are at war with, and refuses any other.
    /// </summary>
    private void CheckPeace(DiplomaticMessage msg)
    {
        if (GetNation().Diplomacy.HasActive<ContractWar>(GetNation(), msg.Sender))
        {
            // valueForMe comes from the peace contract itself. valueForOpp is taken from the
            // sender's own AIMain, so the sender must carry that component. myWarpoints comes from
            // our AIMain.
            ContractPeace peace = (ContractPeace)msg.RelatedContract;
            int valueForMe = peace.GetWarpointsValue(GetNation());
            int valueForOpp = msg.Sender.GetComponent<AIMain>().GetWarpoints(GetNation());
            int myWarpoints = GetMainAI().GetWarpoints(msg.Sender);

            // Enemy can't react anyway
            if (GetNation().Industry.GetRealSuppliesRatio() == 0f && valueForOpp >= myWarpoints)
            {
                // With no real supplies and the sender level or ahead on warpoints, we accept
                // without any roll.
                GetNation().Diplomacy.Accept(msg);
                return;
            }

            // special case: we have no controlled provinces left
            if (WorldController.Instance.GetControlledProvinces_Internal(GetNation()).Count == 0)
            {
                // A nation that controls no provinces accepts any peace at once.
                GetNation().Diplomacy.Accept(msg);
                return;
            }

            // Each rule below overwrites the last. The warpoint comparison at the end decides
            // whenever the two sides differ: behind means certain acceptance, ahead means refusal.
            // Only a tie keeps the aim-based chance.
            if (valueForMe == 0)
            {
                // accept lower values
                float prob = 0.5f;
                if (isNeutralState) prob = 1.1f;

                if (isWorldPolice) prob = 0.33f;
                if (isWorldDominator) prob = 0.25f;
                // A conquer aim against the sender overrides the aim-based values with 0.05.
                if (GetNation().HasLocalAim<LocalAimConquer>(msg.Sender)) prob = 0.05f;
                if (myWarpoints > valueForOpp) prob = 0f;
                if (myWarpoints < valueForOpp) prob = 1.1f;

                if (UnityEngine.Random.Range(0f, 1f) < prob)
                {
                    GetNation().Diplomacy.Accept(msg);
                }
                else
                {
                    GetNation().Diplomacy.Refuse(msg);
                }
            }
            else if (valueForMe > 0 && valueForOpp >= valueForMe)
            {
                // The chance equals the sender's warpoints as a fraction, so 60 gives 0.6. Exactly
                // 100 is raised to 1.1 so that a roll of 1.0 cannot refuse, and values above 100
                // already exceed every roll.
                float prob = valueForOpp / 100f;
                if (Mathf.Approximately(prob,1f))
                {
                    prob = 1.1f;
                }
                if (UnityEngine.Random.Range(0f, 1f) < prob)
                {
                    GetNation().Diplomacy.Accept(msg);
                }
                else
                {
                    GetNation().Diplomacy.Refuse(msg);
                }
            }
            else
            {
                // This branch covers a negative valueForMe and any case where the sender has fewer
                // warpoints than the peace is worth to us.
                GetNation().Diplomacy.Refuse(msg);
            }
        }
        else
        {
            GetNation().Diplomacy.Refuse(msg);
        }
    }

    /// <summary>
    /// Rolls for gifts, war, non-aggression, warnings, alliances, embargoes and peace, and adds
    /// each candidate to SendQueue through EnqueueContract. Nothing is sent here.
    /// </summary>
    private void EnqueueContracts()
    {
        isNeutralState = GetNation().HasGlobalAim<AimNeutralState>();
        isWorldPolice = GetNation().HasGlobalAim<AimWorldPolice>();
        isWorldDominator = GetNation().HasGlobalAim<AimWorldDomination>();
        isAlliedState = GetNation().HasGlobalAim<AimAlliedState>();

        // This local is the guessed organisation of our whole alliance. It hides the field of the
        // same name, which holds only our own total.
        int armyOrg = GetMainAI().GuessArmyOrgAlliance(GetNation());

        // true = only neighbours, false = any
        bool onlyNeighbours = false;
        // One roll for the round: 75% of the time, non-aggression and alliance candidates are
        // limited to land neighbours.
        if (UnityEngine.Random.Range(0f,1f) <= 0.75f)
        {
            onlyNeighbours = true;
        }

        // MAYBE SEND GIFT
        ContractGift gift = WorldController.Instance.PrefabContractGift.GetComponent<ContractGift>();
        // The gift prefab's component serves only for CanBeSent checks. The prefab GameObject
        // itself is what gets queued.
        float tradableResources = 0f;
        bool calcTL = false;
        // One roll per improve-relation aim: 0.33 for every aim set except an allied state, which
        // gets 0.66.
        foreach (LocalAimImproveRelation localAimImproveRelation in GetNation().GetComponents<LocalAimImproveRelation>())
        {
            float probability = 0.33f;

            if (isWorldDominator) probability = 0.33f;
            if (isWorldPolice) probability = 0.33f;
            if (isNeutralState) probability = 0.33f;
            if (isAlliedState) probability = 0.66f;

            if (UnityEngine.Random.Range(0f, 1f) < probability)
            {
                if (gift.CanBeSent(GetNation(), localAimImproveRelation.TargetNation))
                {
                    // The tradable total is summed lazily, once, on the first aim that passes both
                    // the roll and CanBeSent. A total of 0 then blocks every gift.
                    if (!calcTL)
                    {
                        foreach (Resource res in GetNation().GetTradableResources_Internal())
                        {
                            tradableResources += res.Amount;
                        }
                        calcTL = true;
                    }
                    if (tradableResources > 0)
                    {
                        EnqueueContract(localAimImproveRelation.TargetNation, WorldController.Instance.PrefabContractGift);
                    }
                }
            }
        }

        // MAYBE DECLARE WAR
        if (!isNeutralState && armyOrg > 0)
        {
            ContractWar war = WorldController.Instance.PrefabContractWar.GetComponent<ContractWar>();
            foreach (LocalAimConquer localAimConquer in GetNation().GetComponents<LocalAimConquer>())
            {
                // factor scales how strong the target's alliance may be relative to ours: 1.15 for
                // world dominators, otherwise 1.
                float probability = 0.5f;
                int maxAgress = 0;
                float factor = 1f;
                if (isWorldDominator) factor = 1.15f;

                // Check how much provinces target has been already conquered
                WorldController wo = WorldController.Instance;
                // If the target owns no provinces, the float division gives infinity or NaN. The
                // "ratio < 1" test then fails and factor is left as it was.
                float ratio = (float)wo.GetControlledProvinces_Internal(localAimConquer.TargetNation).Count / wo.GetOwnedProvinces_Internal(localAimConquer.TargetNation).Count;
                if (ratio < 1)
                {
                    factor *= ratio;
                }
                // Example: a dominator whose target still controls 5 of its 10 owned provinces
                // gets 1.15 * 0.5 = 0.575, so a half-beaten target needs less superiority. The
                // clamp keeps factor between 0.2 and 1.15.
                factor = Mathf.Clamp(factor, 0.2f, 1.15f);

                if (UnityEngine.Random.Range(0f, 1f) < probability)
                {
                    // With maxAgress at 0, this passes only while our aggressiveness, truncated to
                    // int, is 0 or below.
                    if ((int)GetNation().Diplomacy.Aggressiveness <= maxAgress || maxAgress == -1)
                    {
                        // Declaring war also needs no current war, our alliance organisation at
                        // least factor times the target's, and full possible supply and oil
                        // ratios.
                        if (war.CanBeSent(GetNation(), localAimConquer.TargetNation) && GetNation().Diplomacy.CountActiveContracts<ContractWar>() == 0
                            && armyOrg >= GetMainAI().GuessArmyOrgAlliance(localAimConquer.TargetNation)*factor &&
                            GetNation().Industry.GetPossibleSupplyRatio() == 1f && GetNation().Industry.GetPossibleOilSupplyRatio() == 1f)
                        {
                            EnqueueContract(localAimConquer.TargetNation, WorldController.Instance.PrefabContractWar);
                        }
                    }
                }
            }
        }
          
        // MAYBE NON AGGRESSION
        ContractNonAggression nonAggression = WorldController.Instance.PrefabContractNonAggression.GetComponent<ContractNonAggression>();
        // The neighbour list may include this nation itself, which is skipped.
        foreach (Nation nei in GetMainAI().GetNeighbours_Internal())
        {
            if (nei == GetNation())
            {
                continue;
            }
            // Since && binds tighter than ||, this reads as "a land neighbour while restricted, or
            // unrestricted, or no land neighbours at all".
            if (onlyNeighbours && GetMainAI().LandNeighbours.Contains(nei) || (!onlyNeighbours || GetMainAI().LandNeighbours.Count == 0))
            {
                if (isNeutralState)
                {
                    float probability = 0.5f;
                    if (UnityEngine.Random.Range(0f, 1f) < probability)
                    {
                        if (nonAggression.CanBeSent(GetNation(), nei))
                        {
                            EnqueueContract(nei, WorldController.Instance.PrefabContractNonAggression);
                        }
                    }
                }
                else
                {
                    float probability = 0.5f;
                    if (UnityEngine.Random.Range(0f, 1f) < probability)
                    {
                        // Non-neutral nations propose non-aggression only to alliances guessed to
                        // be stronger than theirs. Neutral nations ask any eligible neighbour on a
                        // 0.5 roll.
                        if (nonAggression.CanBeSent(GetNation(), nei) && armyOrg < GetMainAI().GuessArmyOrgAlliance(nei))
                        {
                            EnqueueContract(nei, WorldController.Instance.PrefabContractNonAggression);
                        }
                    }
                }
            }
        }

        // MAYBE DECLARE WARNING
        if (!isNeutralState)
        {
            ContractWarning warning = WorldController.Instance.PrefabContractWarning.GetComponent<ContractWarning>();
            foreach (Nation nei in WorldController.Instance.Nations)
            {
                // Aggressiveness above 10 gives 0.25. World police warn any nation with positive
                // aggressiveness for certain.
                float probability = 0f;
                if (nei.Diplomacy.Aggressiveness > 10)
                {
                    probability = 0.25f;
                }
                if (isWorldDominator && nei.Diplomacy.Aggressiveness > 10)
                {
                    probability = 0.25f;
                }
                if (isWorldPolice && nei.Diplomacy.Aggressiveness > 0)
                {
                    probability = 1.1f;
                }
                if (isNeutralState) probability = 0f;
                if (isAlliedState && nei.Diplomacy.Aggressiveness > 10)
                {
                    probability = 0.25f;
                }

                // The roll also needs positive aggressiveness, so the 0.25 cases are really
                // limited to aggressiveness above 10.
                if (UnityEngine.Random.Range(0f, 1f) < probability && nei.Diplomacy.Aggressiveness > 0)
                {
                    if (warning.CanBeSent(GetNation(), nei))
                    {
                        EnqueueContract(nei, WorldController.Instance.PrefabContractWarning);
                    }
                }
            }
        } // NOT NEUTRAL

        // MAYBE CREATE ALLIANCE
        if (!isNeutralState)
        {
            ContractAlliance alliance = WorldController.Instance.PrefabContractAlliance.GetComponent<ContractAlliance>();
            // The first successful proposal or invitation breaks the loop, so at most one alliance
            // candidate is queued per round.
            foreach (Nation nei in GetMainAI().GetNeighbours_Internal())
            {
                if (nei != GetNation() && !GetNation().HasLocalAim<LocalAimConquer>(nei))
                {
                    if (onlyNeighbours && GetMainAI().LandNeighbours.Contains(nei) || (!onlyNeighbours || GetMainAI().LandNeighbours.Count == 0))
                    {
                        float probability = 0f;

                        // neighbour has already good relation, we want him to become even better
                        if (RelationController.Instance.GetRelation(GetNation(), nei) >= 90f)
                        {
                            // With a relation of at least 90, peaceful neighbours get 0.33 (0.25
                            // for dominators and police). Aggressive neighbours get 0.1 (0.25 for
                            // dominators, 0 for police). An allied-state aim makes either certain.
                            if (nei.Diplomacy.Aggressiveness == 0)
                            {
                                probability = 0.33f;
                                if (isWorldDominator) probability = 0.25f;
                                if (isWorldPolice) probability = 0.25f;
                                if (isNeutralState) probability = 0f;
                                if (isAlliedState) probability = 1.1f;
                            }
                            else
                            {
                                probability = 0.1f;
                                if (isWorldDominator) probability = 0.25f;
                                if (isWorldPolice) probability = 0f;
                                if (isNeutralState) probability = 0f;
                                if (isAlliedState) probability = 1.1f;
                            }
                        }
                        else if (RelationController.Instance.GetRelation(GetNation(), nei) >= 25f)
                        {
                            // With a relation from 25 up to 90, only allied-state nations try, at
                            // 0.75.
                            probability = 0f;
                            if (isAlliedState) probability = 0.75f;
                        }

                        if (UnityEngine.Random.Range(0f, 1f) < probability)
                        {
                            if (alliance.CanBeSent(GetNation(), nei))
                            {
                                EnqueueContract(nei, WorldController.Instance.PrefabContractAlliance);
                                break;
                            }
                            else if (alliance.CanBeInvite(GetNation(), nei) && GetNation().Diplomacy.GetActiveContracts<ContractAlliance>()[0] != null)
                            {
                                // If a new alliance cannot be sent but the neighbour can be
                                // invited, our first active alliance is queued instead of the
                                // prefab. SendAllContracts then invites into that existing
                                // contract.
                                EnqueueContract(nei, GetNation().Diplomacy.GetActiveContracts<ContractAlliance>()[0].gameObject);
                                break;
                            }
                        }
                    }
                }
            }
        } // NOT NEUTRAL

        // MAYBE TRADE EMBARGO
        if (!isNeutralState && !isWorldDominator)
        {
            ContractTradeEmbargo embargo = WorldController.Instance.PrefabContractTradeEmbargo.GetComponent<ContractTradeEmbargo>();
            foreach (Nation nei in WorldController.Instance.Nations)
            {
                float probability = 0f;
                if (nei.Diplomacy.Aggressiveness > 10)
                {
                    // Example: aggressiveness 16 gives Clamp01(0.8) * 0.75 = 0.6, and 20 or more
                    // caps the chance at 0.75. World police embargo any nation with positive
                    // aggressiveness.
                    probability = Mathf.Clamp01(nei.Diplomacy.Aggressiveness / 20f) * 0.75f;
                }
                if (isWorldDominator) probability = 0f;
                if (isNeutralState) probability = 0f;
                if (isWorldPolice) probability = 1.1f;

                if (UnityEngine.Random.Range(0f, 1f) < probability && nei.Diplomacy.Aggressiveness > 0)
                {
                    if (embargo.CanBeSent(GetNation(), nei))
                    {
                        EnqueueContract(nei, WorldController.Instance.PrefabContractTradeEmbargo);
                    }
                }
            }
        } // NOT NEUTRAL

        // PEACE IF WAR
        if (GetNation().Diplomacy.CountActiveContracts<ContractWar>() > 0)
        {
            foreach (ContractWar warC in GetNation().Diplomacy.GetActiveContracts<ContractWar>())
            {
                // The enemy is the last member of the war contract other than us.
                Nation enemy = null;
                foreach (Nation iter in warC.Members)
                {
                    if (iter != GetNation())
                    {
                        enemy = iter;
                    }
                }

                if (enemy != null)
                {
                    int enemyWarpoints = GetMainAI().GetWarpoints(enemy);
                    if (enemyWarpoints > 0)
                    {
                        // Thresholds for demanding peace: 50 by default, 25 for neutral states, 66
                        // for world police and 75 for world dominators.
                        int lowestWarPoints = 50;
                        if (isNeutralState) lowestWarPoints = 25;
                        if (isWorldPolice) lowestWarPoints = 66;
                        if (isWorldDominator) lowestWarPoints = 75;
                        // A 4% roll, or an enemy with no owned or controlled provinces, lowers the
                        // threshold to the current warpoints, so the demand goes out now.
                        if (UnityEngine.Random.Range(0f, 1f) < 0.04f) lowestWarPoints = enemyWarpoints;
                        if (WorldController.Instance.CountOwnedAndControlledProvinces(enemy) == 0) lowestWarPoints = enemyWarpoints;

                        // Each successful demand below breaks out of the whole war loop, so at
                        // most one winning peace is queued per round.
                        if (enemyWarpoints >= lowestWarPoints)
                        {

                            // NORMAL PEACE
                            ContractPeace p = CreatePeace();

                            // neutral states go easy
                            if (isNeutralState)
                            {
                                // maybe total annexation
                                if (enemyWarpoints == 100 && UnityEngine.Random.Range(0f, 1f) < 0.1f)
                                {
                                    p.Annexation = true;
                                    EnqueueContract(enemy, p.gameObject);
                                    break;
                                }

                                // normal peace 25% of claims, 75% of resources
                                p.ClaimedProvinces = (int)(WorldController.Instance.CountOwnedProvinces(enemy) * ((enemyWarpoints * 0.25f) / 100f));
                                // Example: 80 warpoints against an enemy owning 20 provinces
                                // claims (int)(20 * 0.2) = 4 provinces and takes 0.6 of resources.
                                p.TakeResourcesPercent = (enemyWarpoints * 0.75f) / 100f;
                                EnqueueContract(enemy, p.gameObject);
                                break;
                            }
                            // World domination states take most of the land
                            else if (isWorldDominator)
                            {
                                // maybe total annexation
                                if (enemyWarpoints == 100 && UnityEngine.Random.Range(0f, 1f) < 0.5f)
                                {
                                    p.Annexation = true;
                                    EnqueueContract(enemy, p.gameObject);
                                    break;
                                }

                                // normal peace 80% of claims, 20% of resources
                                p.ClaimedProvinces = (int)(WorldController.Instance.CountOwnedProvinces(enemy) * ((enemyWarpoints * 0.8f) / 100f));
                                // Example: 80 warpoints against 20 owned provinces claims (int)(20
                                // * 0.64) = 12 provinces and takes 0.16 of resources.
                                p.TakeResourcesPercent = (enemyWarpoints * 0.2f) / 100f;
                                EnqueueContract(enemy, p.gameObject);
                                break;
                            }
                            // world police should destroy fiends
                            else if (isWorldPolice)
                            {
                                // maybe total annexation
                                if (enemyWarpoints == 100 && UnityEngine.Random.Range(0f, 1f) < 0.25f)
                                {
                                    p.Annexation = true;
                                    EnqueueContract(enemy, p.gameObject);
                                    break;
                                }

                                // normal peace 66% of claims, 33% of resources
                                p.ClaimedProvinces = (int)(WorldController.Instance.CountOwnedProvinces(enemy) * ((enemyWarpoints * 0.66f) / 100f));
                                // Example: 50 warpoints against 10 owned provinces claims (int)(10
                                // * 0.33) = 3 provinces and takes 0.165 of resources.
                                p.TakeResourcesPercent = (enemyWarpoints * 0.33f) / 100f;
                                EnqueueContract(enemy, p.gameObject);
                                break;
                            }
                            // other states are between
                            else
                            {
                                // maybe total annexation
                                if (enemyWarpoints >= 100 && UnityEngine.Random.Range(0f, 1f) < 0.33f)
                                {
                                    p.Annexation = true;
                                    EnqueueContract(enemy, p.gameObject);
                                    break;
                                }

                                // normal peace
                                p.ClaimedProvinces = (int)(WorldController.Instance.CountOwnedProvinces(enemy) * ((enemyWarpoints * 0.5f) / 100f));
                                // Example: 60 warpoints against 10 owned provinces claims 3
                                // provinces and takes 0.3 of resources.
                                p.TakeResourcesPercent = (enemyWarpoints / 2f) / 100f;

                                EnqueueContract(enemy, p.gameObject);
                                break;
                            }
                        }
                    }
                    // WHITE PEACE if losing
                    if (enemyWarpoints < 0)
                    {
                        // A white peace for a negative score is queued for every such war without
                        // breaking, unlike the other cases.
                        ContractPeace p = CreatePeace();
                        p.WhitePeace = true;
                        EnqueueContract(enemy, p.gameObject);
                    }
                    // also neutral states do white peace instead
                    if (enemyWarpoints == 0)
                    {
                        // At 0 warpoints the white-peace chance is 7% by default, 15% for neutral
                        // states, and 4% for dominators, police or nations with a conquer aim.
                        float probability = 0.07f;
                        if (isNeutralState) probability = 0.15f;
                        if (isWorldDominator) probability = 0.04f;
                        if (isWorldPolice) probability = 0.04f;
                        if (GetNation().HasLocalAim<LocalAimConquer>(enemy)) probability = 0.04f;
                        if (UnityEngine.Random.Range(0f, 1f) < probability)
                        {
                            ContractPeace p = CreatePeace();
                            p.WhitePeace = true;
                            EnqueueContract(enemy, p.gameObject);
                            break;
                        }
                    }
                }
            }
        } // WAR
    }

    /// <summary>
    /// Adds a contract to the receiver's queue unless one with the same ContractName is already
    /// waiting. A second peace is therefore dropped even if its terms differ. A rejected peace
    /// instance is destroyed, while a rejected prefab is left untouched.
    /// </summary>
    private void EnqueueContract(Nation receiver, GameObject contractPrefab)
    {
        if (SendQueue.ContainsKey(receiver))
        {
            bool alreadyIn = false;
            foreach (GameObject inQueueObject in SendQueue[receiver])
            {
                // Unity's overloaded null check also treats destroyed objects as null, so they are
                // ignored in the comparison.
                if (inQueueObject != null) {
                    ContractGeneral inQueue = inQueueObject.GetComponent<ContractGeneral>();
                    if (inQueue.ContractName == contractPrefab.GetComponent<ContractGeneral>().ContractName)
                    {
                        alreadyIn = true;
                        break;
                    }
                }
            }
            if (!alreadyIn)
            {
                SendQueue[receiver].Enqueue(contractPrefab); 
            }
            // a peace not enqueued is not needed anymore
            else if (contractPrefab.GetComponent<ContractGeneral>() is ContractPeace)
            {
                Destroy(contractPrefab);
            }
        } else
        {
            // The first contract for a receiver creates its queue.
            SendQueue.Add(receiver, new Queue<GameObject>());
            SendQueue[receiver].Enqueue(contractPrefab);
        }
    }

    /// <summary>
    /// For each receiver, at most one contract is dequeued per round. This happens only when the
    /// nation can offer the receiver something and has no sent offer matching the head contract. A
    /// head contract that cannot be sent or used for an invitation is dropped, not requeued.
    /// </summary>
    private void SendAllContracts()
    {
        // first clear all nulls from Queues
        ClearSendQueueFromNulls();

        // now send 
        foreach (Nation receiver in SendQueue.Keys)
        {
            // Iterating Keys is fine here because the loop changes only the queues, never the
            // dictionary.
            if (GetNation().Diplomacy.CanOfferSomething(receiver))
            {
                // Nulls were cleared just before, so Peek does not hand a destroyed object to
                // GetComponent.
                if (SendQueue.ContainsKey(receiver) && SendQueue[receiver].Count > 0 && !GetNation().Diplomacy.HasSentOffer(SendQueue[receiver].Peek().GetComponent<ContractGeneral>(), receiver))
                {
                    GameObject contractObj = SendQueue[receiver].Dequeue();
                    if (contractObj != null) {
                        if (contractObj.GetComponent<ContractGeneral>().CanBeSent(GetNation(), receiver))
                        {
                            GetNation().Diplomacy.Send(contractObj, receiver);
                        }
                        else if (contractObj.GetComponent<ContractGeneral>() is ContractAlliance && contractObj.GetComponent<ContractAlliance>().CanBeInvite(GetNation(), receiver))
                        {
                            // An existing alliance instance receives the invitation directly. If
                            // the prefab itself was queued, the invitation goes into our first
                            // active alliance.
                            if (contractObj.gameObject != WorldController.Instance.PrefabContractAlliance)
                            {
                                GetNation().Diplomacy.Invite(contractObj, receiver);
                            } else
                            {
                                GetNation().Diplomacy.Invite(GetNation().Diplomacy.GetActiveContracts<ContractAlliance>()[0].gameObject, receiver); 
                            }
                            
                        }
                        // peace should be destroyed anyway
                        if (contractObj.GetComponent<ContractGeneral>() is ContractPeace)
                        {
                            // A dequeued peace instance is destroyed whether or not it was sent.
                            Destroy(contractObj.gameObject);
                        }
                    }
                } 
            }
        }
    }

    /// <summary>
    /// Creates a fresh peace from the prefab, parented under this nation's GameObject. Terms can
    /// then be set for each enemy without changing the prefab.
    /// </summary>
    private ContractPeace CreatePeace()
    {
        GameObject p = Instantiate(WorldController.Instance.PrefabContractPeace);
        p.transform.SetParent(GetNation().gameObject.transform);
        return p.GetComponent<ContractPeace>();
    }

    /// <summary>
    /// Rebuilds only the queues that contain a null or destroyed entry, and keeps the remaining
    /// entries in order.
    /// </summary>
    public void ClearSendQueueFromNulls()
    {
        foreach (Queue<GameObject> queue in SendQueue.Values)
        {
            // The scan finishes before the queue is changed, because modifying a Queue while
            // enumerating it throws.
            bool nullFound = false;
            foreach (GameObject ob in queue)
            {
                if (ob == null)
                {
                    nullFound = true;
                    break;
                }
            }
            if (nullFound)
            {
                // The list copy is filtered and then poured back, since Queue has no
                // remove-by-value.
                List<GameObject> obList = new List<GameObject>(queue);
                obList.RemoveAll(item => item == null);
                if (queue.Count != obList.Count)
                {
                    queue.Clear();
                    foreach (GameObject g in obList)
                    {
                        queue.Enqueue(g);
                    }
                }
            }
        }
    }
}
