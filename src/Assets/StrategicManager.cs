using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-nation planner: each round it shares this nation's corps among the StrategicOrder components
/// on this GameObject and issues their move orders.
/// </summary>
public class StrategicManager : MonoBehaviour
{

	public Nation ParentNation;
	public GameObject DivBorderGuard;
    
    // All current strategic orders of this nation
    StrategicOrder[] CurrentOrders;
    // All corps of this nation
    List<Corps> AllCorps;
    // All corps of this nation set as guard corps
    HashSet<Corps> BorderGuards;
    // All corps of this nation not set as guard corps
    List<Corps> AllExceptGuards;

    // Respond to an army order specified by the strategic manager in the turn/round after the order was given
    public void DoNextRound()
    {
        // Cleanup comes first so that the orders read below hold no destroyed corps and no orders
        // whose target nation is gone.
        foreach (StrategicOrder o in GetComponents<StrategicOrder>())
        {
            o.ClearFromNulledCorps();
            o.DestroyIfNeeded();
        }
        // Re-read after cleanup; DistributeCorps and the loop below both work from this array.
        CurrentOrders = GetComponents<StrategicOrder>();
        // Must run before DistributeCorps, which reads AllCorps and BorderGuards.
        UpdateCorpsLists();

        // calculate and set strategic corps
        DistributeCorps();

        // issue orders to all corps, including distribution for each individual order
        foreach (StrategicOrder o in CurrentOrders)
        {
            // Deactivated orders have had their CorpsSet cleared by the Active setter, so both
            // checks skip orders that have nothing to move.
            if (o.CorpsSet.Count > 0 && o.Active)
            {
                // The HashSet drops duplicate provinces, so each target counts once in the
                // per-target share.
                SpreadCorps(o.CorpsSet, new HashSet<Province>(o.GetTargetProvinces()));
            }
        }
    }

    /// <summary>
    /// A corps counts as a guard only if every division has the DivBorderGuard prefab's
    /// DivisionName. A corps with no divisions never clears the flag, so it counts as a guard.
    /// </summary>
    private void UpdateCorpsLists()
    {
        AllCorps = WorldController.Instance.GetCorpsOf(ParentNation);
        AllExceptGuards = new List<Corps>(AllCorps);
        BorderGuards = new HashSet<Corps>();
        foreach (Corps c in AllCorps)
        {
            bool isGuardCorps = true;
            foreach (Division d in c.Divisions)
            {
                if (d.DivisionName != DivBorderGuard.GetComponent<Division>().DivisionName)
                {
                    isGuardCorps = false;
                    break;
                }
            }
            if (isGuardCorps)
            {
                BorderGuards.Add(c);
            }
        }
        // Guards are removed from the copy after the scan, so AllCorps itself is never changed.
        foreach (Corps c in BorderGuards)
        {
            AllExceptGuards.Remove(c);
        }
    }

    // There are a varying amount of corps, but a strategic order sets number of corps per target regardless.
    // So we spread the corps as even as possible among all targets.
    private void SpreadCorps(IEnumerable<Corps> corpsContainer, HashSet<Province> targetProvinces)
    {
        // Running sum over all corps
        float powerSum = 0;
        // powerPerTarget is the even share per target. Example: corps of 30, 30 and 60 over 2
        // targets give 60 each. With no targets nothing is assigned below, because the greedy loop
        // exits at once.
        foreach (Corps c in corpsContainer)
        {
            powerSum += c.GetMaxOrgLand();
        }
        // Targetted amount of corps per target (province/nation)
        float powerPerTarget = powerSum / targetProvinces.Count;

        // Registers which corps are moving where
        Dictionary<Province, HashSet<Corps>> moveTargets = new Dictionary<Province, HashSet<Corps>>();
        // Every target gets a set up front, so the indexing below never misses a key.
        foreach (Province p in targetProvinces)
        {
            moveTargets.Add(p, new HashSet<Corps>());
        }

        // Manage amount of corps per target (province/nation)
        // Recorded provinces are targets, not sources.
        Dictionary<Province, float> targetCorpsSum = new Dictionary<Province, float>();
        // Check existing corps, stay if targetted, take note if on the way
        foreach (Province currentTarget in targetProvinces)
        {
            // Counts corps standing idle on the target and corps already moving to it. A corps on
            // the target but moving elsewhere is not counted.
            float currentTargetRecord = 0;
            foreach (Corps c in corpsContainer)
            {
                if (c.GetPlace() == currentTarget && !c.HasMoveOrder())
                {
                    currentTargetRecord += c.GetMaxOrgLand();
                    moveTargets[currentTarget].Add(c);
                }
                if (c.GetPlace() != currentTarget && c.HasMoveOrder() && c.GetMoveTarget() == currentTarget)
                {
                    currentTargetRecord += c.GetMaxOrgLand();
                    moveTargets[currentTarget].Add(c);
                }
            }
            targetCorpsSum.Add(currentTarget, currentTargetRecord);
        }


        // Copy, so removals do not disturb the enumeration of corpsContainer.
        List<Corps> corpsToMove = new List<Corps>(corpsContainer);
        // Get rid of active corps, unless it is targetted province and has no current move order
        foreach (Corps c in corpsContainer)
        {
            // Corps that are moving, fighting, surrendered or out of org are left where they are.
            if (c.HasMoveOrder() || c.IsInBattle() || c.Surrendered || c.GetOrg() <= 0)
            {
                corpsToMove.Remove(c);
            }
            // prevent spreading away from current targetted areas => remove from list
            if (targetCorpsSum.ContainsKey(c.GetPlace()) && targetProvinces.Contains(c.GetPlace()) && !c.HasMoveOrder())
            {
                // An idle corps on a target may leave only if the target keeps at least the even
                // share. Example: record 90, share 60. A 40 corps leaves 50, so it stays. A 20
                // corps leaves 70, so it may go, and the record drops to 70.
                float value = c.GetMaxOrgLand();
                // if it would lead to too low org in area, don't include it
                if (targetCorpsSum[c.GetPlace()] - value < powerPerTarget)
                {
                    corpsToMove.Remove(c);
                }
                else
                {
                    targetCorpsSum[c.GetPlace()] -= value;
                }
            }
        }
        // Get the corps from the area with most resources to the area with the least resource
        while (corpsToMove.Count > 0)
        {
            // Greedy step: the first free corps goes to the target with the lowest record, and the
            // record is raised at once so the next pick sees the new total. On ties the first key
            // in dictionary order wins.
            Province lowestProvince = null;
            // get lowest province
            foreach (Province target in targetCorpsSum.Keys)
            {
                if (lowestProvince == null || targetCorpsSum[target] < targetCorpsSum[lowestProvince])
                {
                    lowestProvince = target;
                }
            }
            // if no lowest province was found, exit loop
            if (lowestProvince == null)
            {
                // Only reached when there are no targets.
                break;
            }

            // register corps in move container and update our resource record
            moveTargets[lowestProvince].Add(corpsToMove[0]);
            MilitaryController.Instance.GiveOrderMove(corpsToMove[0], lowestProvince);
            targetCorpsSum[lowestProvince] += corpsToMove[0].GetMaxOrgLand();

            corpsToMove.RemoveAt(0);
        }
        // rebalance move targets
        foreach (Province low in targetProvinces)
        {
            // Second pass: each target below the share takes power from targets above it, either
            // by a plain move or by swapping with the weakest corps on the low target.
            if (targetCorpsSum[low] < powerPerTarget)
            {
                foreach (Province high in targetProvinces)
                {
                    if (high != low && targetCorpsSum[high] > powerPerTarget)
                    {
                        // rebalance original targets
                        if (moveTargets[high].Count > 0)
                        {
                            // get weakest corps of the low target
                            Corps lastAdded = null;
                            // The weakest corps on the low target is the swap candidate. It is
                            // reset to null once swapped, because it has left that target.
                            foreach (Corps corpsToReAdd in moveTargets[low])
                            {
                                if (lastAdded == null || corpsToReAdd.GetMaxOrgLand() < lastAdded.GetMaxOrgLand())
                                {
                                    lastAdded = corpsToReAdd;
                                }
                            }
                            // prepare rebalance
                            foreach (Corps corpsToReAdd in new HashSet<Corps>(moveTargets[high]))
                            {
                                float corpsValue = corpsToReAdd.GetMaxOrgLand();

                                // current imaginary difference
                                float currDiff = targetCorpsSum[high] - targetCorpsSum[low];
                                // imaginary difference if replaced
                                float diffWithoutReplacement = targetCorpsSum[high] - corpsValue - (targetCorpsSum[low] + corpsValue);
                                // is largest corps move target still satisfied if we move away one corps
                                bool isRemoveAllowed = targetCorpsSum[high] - corpsValue >= powerPerTarget;

                                // instant downgrade, if buggers remove-protection or is better than exchanging later
                                if (isRemoveAllowed || Mathf.Abs(diffWithoutReplacement) < Mathf.Abs(currDiff))
                                {
                                    // adapt corps move targets
                                    targetCorpsSum[high] -= corpsValue;
                                    targetCorpsSum[low] += corpsValue;

                                    // update move targets with transfer move
                                    MilitaryController.Instance.GiveOrderMove(corpsToReAdd, low);
                                    moveTargets[high].Remove(corpsToReAdd);
                                    moveTargets[low].Add(corpsToReAdd);
                                }
                                else if (lastAdded != null)
                                {
                                    // imaginary difference if a replacement occurs
                                    float addValue = lastAdded.GetMaxOrgLand();
                                    // Swap example: high 100, low 40, corps 50, weakest low corps
                                    // 10. The result is 60 vs 80, and |-20| < 60, so they swap.
                                    float diffWithReplacement = (targetCorpsSum[high] - corpsValue + addValue) - (targetCorpsSum[low] + corpsValue - addValue);

                                    // if we decrease difference, then it is worth to replace
                                    if (Mathf.Abs(diffWithReplacement) < Mathf.Abs(currDiff))
                                    {
                                        targetCorpsSum[high] -= corpsValue;
                                        targetCorpsSum[high] += addValue;

                                        targetCorpsSum[low] += corpsValue;
                                        targetCorpsSum[low] -= addValue;


                                        MilitaryController.Instance.GiveOrderMove(corpsToReAdd, low);
                                        MilitaryController.Instance.GiveOrderMove(lastAdded, high);

                                        moveTargets[high].Remove(corpsToReAdd);
                                        moveTargets[high].Add(lastAdded);

                                        moveTargets[low].Add(corpsToReAdd);
                                        moveTargets[low].Remove(lastAdded);
                                        // it has left the low target
                                        lastAdded = null;
                                    }
                                }

                                // Stop taking from this high target once the low target reaches
                                // the share.
                                if (targetCorpsSum[low] >= powerPerTarget)
                                {
                                    break;
                                }
                            }
                        }
                        if (targetCorpsSum[low] >= powerPerTarget)
                        {
                            break;
                        }
                    }
                }
            }
        }
    }

    // The order distribution is based on the combat org power a corps has at full health.
    // First order rule: one order has x % of the total combat power
    // Second order rule: each corps only matched to a single order
    // Third order rule: these orders allow distinction between border guard and offensive corps

    private void DistributeCorps()
    {
        // Guard corps are in this case corps with own set div all; other armies are considered front line corps.
        // Note that divisions ondemand are not considered as guard corps even when they are defensive.

        // Get amount of combat org point in guards and non-guards.
        float combatPowerInBorderGuards = 0;
        // Totals count only corps whose OwnedBy is ParentNation. An order's budget is taken from
        // the pool its army type may draw on.
        float combatPowerWithinNonGuards = 0;
        // all xp = guards + non-guars
        float combatPowerOverall = 0;
        foreach (Corps c in AllCorps)
        {
            if (c.OwnedBy == ParentNation)
            {
                float corpsCombatPower = c.GetMaxOrgLand();
                combatPowerOverall += corpsCombatPower;
                if (BorderGuards.Contains(c))
                {
                    combatPowerInBorderGuards += corpsCombatPower;
                }
                else
                {
                    combatPowerWithinNonGuards += corpsCombatPower;
                }
            }
        }

        // first order rule: one order has x% of total combat power
        // we take the number of provinces as priority (feature, subject to change)
        // corpsNum = targetedProvinces / TargetedProvinces_Full
        float numOfTargedProvinces = 0;
        // An order's share follows its target province count. Example: UseAll orders with 2 and 6
        // provinces and 800 total power get budgets of 200 and 600.
        foreach (StrategicOrder o in CurrentOrders)
        {
            numOfTargedProvinces += o.GetTargetProvinces().Count;
        }
        Dictionary<StrategicOrder, float> numOfCorpsPerOrder = new Dictionary<StrategicOrder, float>();
        foreach (StrategicOrder o in CurrentOrders)
        {
            // assuming corps strength = corps size
            float percentage = o.GetTargetProvinces().Count / numOfTargedProvinces;
            if (o.Armytype_UseAll)
            {
                numOfCorpsPerOrder.Add(o, percentage * combatPowerOverall);
            }
            if (o.Armytype_GuardsOnly)
            {
                numOfCorpsPerOrder.Add(o, percentage * combatPowerInBorderGuards);
            }
            if (o.Armytype_NoGuards)
            {
                numOfCorpsPerOrder.Add(o, percentage * combatPowerWithinNonGuards);
            }
        }

        // Corps not yet distributed to an order
        List<Corps> toDistributeTo = new List<Corps>(AllCorps);
        // Corps already in other orders
        foreach (Corps c in new List<Corps>(toDistributeTo))
        {
            // Corps already held by an order keep it; only unassigned corps are distributed.
            if (IsInOrder(c))
            {
                toDistributeTo.Remove(c);
            }
        }
        // run until corps pool is empty or state has not changed since last loop
        // if we fill orders one-by-one, order we fill is prioritized
        bool recentDistribution = true;
        // Each pass gives at most one corps to each order below its budget, so orders fill in
        // turn. Earlier orders in CurrentOrders pick first. The loop ends when a pass assigns
        // nothing.
        while (toDistributeTo.Count > 0 && recentDistribution)
        {
            recentDistribution = false;
            foreach (StrategicOrder o in CurrentOrders)
            {
                if (o.GetMaxOrg() < numOfCorpsPerOrder[o])
                {
                    Corps distCorps = null;
                    foreach (Corps c in toDistributeTo)
                    {
                        // second order rule: hold priority off current_armytype, just fill until full
                        // third order rule: if not enough corps of one type, transfer priority to UseAll order
                        if (o.Armytype_UseAll || (o.Armytype_GuardsOnly && BorderGuards.Contains(c)) || (o.Armytype_NoGuards && !BorderGuards.Contains(c)) )
                        {
                            // Takes the first matching corps in list order.
                            distCorps = c;
                            break;
                        }
                    }
                    // found suitible corps
                    if (distCorps != null)
                    {
                        o.CorpsSet.Add(distCorps);
                        toDistributeTo.Remove(distCorps);
                        recentDistribution = true;
                    }
                    if (toDistributeTo.Count == 0)
                    {
                        break;
                    }
                }
            }
        }

        // rest of corps in pool that could not be distributed
        if (toDistributeTo.Count > 0 && CurrentOrders.Length > 0)
        {
            // distribute randomly until pool is empty or no progress could be made
            List<StrategicOrder> ordersUseAll = new List<StrategicOrder>();
            // Leftovers ignore budgets: each pass visits every order once in random order and
            // offers it the head of the pool.
            List<StrategicOrder> ordersGuards = new List<StrategicOrder>();
            List<StrategicOrder> orderNoGuards = new List<StrategicOrder>();
            // assign orders to a specific criterion as specified in a strategy order
            foreach (StrategicOrder o in CurrentOrders)
            {
                if (o.Armytype_UseAll)
                {
                    ordersUseAll.Add(o);
                }
                if (o.Armytype_GuardsOnly)
                {
                    ordersGuards.Add(o);
                }
                if (o.Armytype_NoGuards)
                {
                    orderNoGuards.Add(o);
                }
            }

            bool anyChange = true;
            // run while pool is not empty and some change has occured in the last run
            while (toDistributeTo.Count > 0 && anyChange)
            {
                anyChange = false;
                // set up temporary list...
                List<StrategicOrder> ordersNotVisited = new List<StrategicOrder>(CurrentOrders);
                // ...until list is empty...
                while (ordersNotVisited.Count > 0 && toDistributeTo.Count > 0)
                {
                    // ...choose some order randomly...
                    StrategicOrder virginOrder = ordersNotVisited[Random.Range(0, ordersNotVisited.Count)];
                    // ...and try...
                    if (virginOrder.Armytype_UseAll)
                    {
                        virginOrder.CorpsSet.Add(toDistributeTo[0]);
                        toDistributeTo.RemoveAt(0);
                        ordersNotVisited.Remove(virginOrder);
                        anyChange = true;
                    }
                    if (virginOrder.Armytype_GuardsOnly && BorderGuards.Contains(toDistributeTo[0]))
                    {
                        virginOrder.CorpsSet.Add(toDistributeTo[0]);
                        toDistributeTo.RemoveAt(0);
                        ordersNotVisited.Remove(virginOrder);
                        anyChange = true;
                    }
                    if (virginOrder.Armytype_NoGuards && !BorderGuards.Contains(toDistributeTo[0]))
                    {
                        virginOrder.CorpsSet.Add(toDistributeTo[0]);
                        toDistributeTo.RemoveAt(0);
                        ordersNotVisited.Remove(virginOrder);
                        anyChange = true;
                    }

                    ordersNotVisited.Remove(virginOrder);
                }
                // the first corps fits no order: drop it from the pool and try the next
                if (!anyChange)
                {
                    // Ensures termination: every outer pass either assigns or drops a corps.
                    // Dropped corps get no order this round.
                    toDistributeTo.RemoveAt(0);
                    anyChange = true;
                }
            }
        }

        // first corps distribution finished; if there are orders with less than expected org points, take from the others
        foreach (StrategicOrder shortOrder in CurrentOrders)
        {
            // another distribution needed?
            // this is a quick safety solution: if we couldn't hold the expected number of combat org points requested by the order,
            // we still try to do some use of leftover points
            if (shortOrder.GetMaxOrg() < numOfCorpsPerOrder[shortOrder])
            {
                // take from another order
                foreach (StrategicOrder specOrder in CurrentOrders)
                {
                    // A short order is topped up only from orders above their own budget, and only
                    // while the donor stays at or above it.
                    if (specOrder != shortOrder)
                    {
                        float usedValue = specOrder.GetMaxOrg();
                        // only respond if specOrder has value
                        if (usedValue > numOfCorpsPerOrder[specOrder])
                        {
                            // Copy, because specOrder.CorpsSet is modified in the loop.
                            foreach (Corps c in new HashSet<Corps>(specOrder.CorpsSet))
                            {
                                // Satisfy corps type
                                if (shortOrder.Armytype_UseAll || (shortOrder.Armytype_GuardsOnly && BorderGuards.Contains(c)) || (shortOrder.Armytype_NoGuards && !BorderGuards.Contains(c)))
                                {
                                    // don't remove if expected value falls under
                                    if (usedValue - c.GetMaxOrg() >= numOfCorpsPerOrder[specOrder])
                                    {
                                        specOrder.CorpsSet.Remove(c);
                                        shortOrder.CorpsSet.Add(c);
                                        usedValue -= c.GetMaxOrg();
                                        // more corps needed?
                                        if (shortOrder.GetMaxOrg() >= numOfCorpsPerOrder[shortOrder])
                                        {
                                            break;
                                        }
                                    }
                                }
                            }

                            // more corps needed?
                            if (shortOrder.GetMaxOrg() >= numOfCorpsPerOrder[shortOrder])
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the components live rather than CurrentOrders, so it sees every order currently
    /// attached.
    /// </summary>
    private bool IsInOrder(Corps c)
	{
		foreach(StrategicOrder o in GetComponents<StrategicOrder>())
		{
			if(o.CorpsSet.Contains(c))
			{
				return true;
			}
		}
		return false;
	}
}
