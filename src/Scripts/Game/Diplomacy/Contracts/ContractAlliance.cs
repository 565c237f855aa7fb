/*
 * Alliance contract: a new alliance needs both nations outside any alliance, while CanBeInvite
 * lets an allied sender bring in an unallied receiver.
 */
using UnityEngine;

public class ContractAlliance : ContractGeneral
{
    public ContractAlliance()
    {
    }

    public override bool CanBeSent(Nation sender, Nation receiver)
    {
        bool baseAllows = base.CanBeSent(sender, receiver);
        bool thisAllows = false;

        // Besides no war, no alliance and no pending war or alliance offer between the two,
        // neither side may already hold any alliance.
        if (!sender.Diplomacy.HasActive<ContractWar>(sender, receiver) && !sender.Diplomacy.HasActive<ContractAlliance>(sender, receiver)
            && !sender.Diplomacy.HasSentOffer<ContractAlliance>(receiver) && !sender.Diplomacy.HasSentOffer<ContractWar>(receiver)
            && !sender.Diplomacy.HasActive<ContractAlliance>() && !receiver.Diplomacy.HasActive<ContractAlliance>())
            thisAllows = true;

        return baseAllows && thisAllows;
    }

    /// <summary>
    /// Whether the sender can invite the receiver into its alliance.
    /// </summary>
    public bool CanBeInvite(Nation sender, Nation receiver)
    {
        // Unlike CanBeSent, the base rule of two distinct existing nations is not checked here.
        return sender.Diplomacy.HasActive<ContractAlliance>() && !receiver.Diplomacy.HasActive<ContractAlliance>()
            && !sender.Diplomacy.HasSentOffer<ContractAlliance>(receiver) && !sender.Diplomacy.HasSentOffer<ContractWar>(receiver)
            && !sender.Diplomacy.HasActive<ContractWar>(sender, receiver);
    }
}
