/*
 * Declaration of war between an initiator and a receiver. OnSend spreads the same contract object
 * to the allies of both sides. OnAccept applies the relation and aggressiveness effects of the
 * declaration. CanBeSent blocks a declaration while any war, alliance, non-aggression or peace
 * contract is active or offered between the pair.
 */
using System.Collections.Generic;
using UnityEngine;

public class ContractWar : ContractGeneral
{

    public ContractWar()
    {
    }

    public override void OnAccept(Nation acceptor)
    {
        base.OnAccept(acceptor);
        WorldController.Instance.CreateInfoMessage("A nation (top) declared war to another nation (bottom).", true, true, Initiator, acceptor);

        List<ContractGeneral> warnings = new List<ContractGeneral>();
        // Each warning issued to the initiator by another nation costs 25 relation with that
        // nation and 2 aggressiveness; the warnings are collected and cancelled silently after the
        // loop.
        foreach (var warning in Initiator.Diplomacy.GetActiveContracts<ContractWarning>())
        {
            if (warning.Initiator != Initiator)
            {
                RelationController.Instance.AddRelation(Initiator, warning.Initiator, -25f);
                Initiator.Diplomacy.Aggressiveness += 2;
                warnings.Add(warning);
            }
        }

        //Using the opponents enemies and friends to plot against them
        foreach (var item in WorldController.Instance.Nations)
        {
            if (item != acceptor && item != Initiator)
            {
                // Each third nation's relation with the initiator shifts by a quarter of its
                // relation to the acceptor, with the sign reversed: +40 toward the acceptor gives
                // -10, -60 gives +15, and 0 changes nothing.
                float relation = RelationController.Instance.GetRelation(item, acceptor);
                if (relation > 0)
                {
                    RelationController.Instance.AddRelation(Initiator, item, -relation * 0.25f);
                }
                else if (relation < 0)
                {
                    RelationController.Instance.AddRelation(Initiator, item, Mathf.Abs(relation) * 0.25f);
                }
            }
        }

        foreach (var w in warnings)
        {
            w.Initiator.Diplomacy.CancelSilent(w);
        }
    }

    public override void OnSend(Nation receiver)
    {
        base.OnSend(receiver);

        //Send this to all members of the defender's alliance(s)
        foreach (var c in receiver.Diplomacy.GetActiveContracts<ContractAlliance>())
        {
            // Each of the receiver's allies gets the same contract object from the initiator,
            // skipped when a war between them is already pending or active.
            foreach (var n in c.Members)
            {
                if (n != receiver && !Initiator.Diplomacy.HasPendingOrActive<ContractWar>(n, Initiator))
                {
                    Initiator.Diplomacy.Send(gameObject, n);
                }
            }
        }

        //Send that to all members of our alliance(s)
        foreach (var c in Initiator.Diplomacy.GetActiveContracts<ContractAlliance>())
        {
            // Each of the initiator's allies sends the contract to the receiver itself, under the
            // same pending-or-active check; only the player's nation gets the info message.
            foreach (var n in c.Members)
            {
                if (n != Initiator && !n.Diplomacy.HasPendingOrActive<ContractWar>(n, receiver))
                {
                    n.Diplomacy.Send(gameObject, receiver);

                    if (n == Player.Instance.Controlling)
                    {
                        string msg = "Our whole alliance is now in a war against the nation shown above.";
                        WorldController.Instance.CreateInfoMessage(msg, false, false, receiver);
                    }
                }
            }
        }
    }

    public override bool CanBeSent(Nation sender, Nation receiver)
    {
        bool baseAllows = base.CanBeSent(sender, receiver);
        bool thisAllows = false;

        if (!sender.Diplomacy.HasActive<ContractWar>(sender, receiver) && !sender.Diplomacy.HasActive<ContractAlliance>(sender, receiver) && !sender.Diplomacy.HasActive<ContractNonAggression>(sender, receiver) && !sender.Diplomacy.HasActive<ContractPeace>(sender, receiver)
            && !sender.Diplomacy.HasSentOffer<ContractAlliance>(receiver) && !sender.Diplomacy.HasSentOffer<ContractWar>(receiver) && !sender.Diplomacy.HasSentOffer<ContractNonAggression>(receiver) && !sender.Diplomacy.HasSentOffer<ContractPeace>(receiver))
            thisAllows = true;

        return baseAllows && thisAllows;
    }
}
