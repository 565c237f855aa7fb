/*
 * Warning from a sender to a receiver, allowed only when no alliance, war or warning between them
 * is active or already offered by the sender; ContractWar.OnAccept penalises a nation that
 * declares war while holding warnings issued by other nations.
 */
using UnityEngine;

public class ContractWarning : ContractGeneral
{
    public ContractWarning()
    {
    }

    public override bool CanBeSent(Nation sender, Nation receiver)
    {
        bool baseAllows = base.CanBeSent(sender, receiver);
        bool thisAllows = false;

        if (!sender.Diplomacy.HasActive<ContractAlliance>(sender, receiver) && !sender.Diplomacy.HasActive<ContractWar>(sender, receiver) && !sender.Diplomacy.HasActive<ContractWarning>(sender, receiver)
            && !sender.Diplomacy.HasSentOffer<ContractAlliance>(receiver) && !sender.Diplomacy.HasSentOffer<ContractWar>(receiver) && !sender.Diplomacy.HasSentOffer<ContractWarning>(receiver))
            thisAllows = true;

        return baseAllows && thisAllows;
    }
}
