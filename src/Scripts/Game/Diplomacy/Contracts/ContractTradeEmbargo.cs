/*
 * Trade embargo between an initiator and one other member, allowed only when the pair has no
 * alliance, embargo or war, whether active or already offered by the sender.
 */
using UnityEngine;

public class ContractTradeEmbargo : ContractGeneral
{
    public ContractTradeEmbargo()
    {
    }

    public Nation GetVictim()
    {
        // Returns the first member that is not the initiator, or null when every member is the
        // initiator.
        foreach (var member in Members)
        {
            if (member != Initiator)
                return member;
        }
        return null;
    }

    public override bool CanBeSent(Nation sender, Nation receiver)
    {
        bool baseAllows = base.CanBeSent(sender, receiver);
        bool thisAllows = false;

        if (!sender.Diplomacy.HasActive<ContractAlliance>(sender, receiver) && !sender.Diplomacy.HasActive<ContractTradeEmbargo>(sender, receiver) && !sender.Diplomacy.HasActive<ContractWar>(sender, receiver)
            && !sender.Diplomacy.HasSentOffer<ContractAlliance>(receiver) && !sender.Diplomacy.HasSentOffer<ContractTradeEmbargo>(receiver) && !sender.Diplomacy.HasSentOffer<ContractWar>(receiver))
            thisAllows = true;

        return baseAllows && thisAllows;
    }
}
