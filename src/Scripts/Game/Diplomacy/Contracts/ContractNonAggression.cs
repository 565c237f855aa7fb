/*
 * Non-aggression pact: sendable only between two distinct existing nations with no active war,
 * alliance or pact between them and no pending war, alliance or pact offer from the sender.
 */
using UnityEngine;

public class ContractNonAggression : ContractGeneral
{
    public ContractNonAggression()
    {
    }

    public override bool CanBeSent(Nation sender, Nation receiver)
    {
        bool baseAllows = base.CanBeSent(sender, receiver);
        bool thisAllows = false;

        if (!sender.Diplomacy.HasActive<ContractWar>(sender, receiver) && !sender.Diplomacy.HasActive<ContractAlliance>(sender, receiver) && !sender.Diplomacy.HasActive<ContractNonAggression>(sender, receiver)
            && !sender.Diplomacy.HasSentOffer<ContractWar>(receiver) && !sender.Diplomacy.HasSentOffer<ContractAlliance>(receiver) && !sender.Diplomacy.HasSentOffer<ContractNonAggression>(receiver))
            thisAllows = true;

        return baseAllows && thisAllows;
    }
}
