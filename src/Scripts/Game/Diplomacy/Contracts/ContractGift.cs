/*
 * Gift contract: on acceptance the initiator hands a tenth of each tradable resource to the
 * acceptor, matched by resource name, and their relation rises by 10. It can be sent unless the
 * two are at war, a gift between them is active, or the sender has a war or gift offer pending to
 * the receiver.
 */
using UnityEngine;

public class ContractGift : ContractGeneral
{
    // Part of each tradable resource that is handed over, and the rise of the relation
    private const float GiftedPart = 0.1f;
    private const float RelationRise = 10f;

    public ContractGift()
    {
    }

    public override void OnAccept(Nation acceptor)
    {
        base.OnAccept(acceptor);

        foreach (var resource in Initiator.GetTradableResources_Internal())
        {
            // For example, 40 oil gives 4 to the acceptor; a zero amount is skipped.
            float givenAmount = resource.Amount * GiftedPart;
            if (givenAmount > 0)
            {
                Initiator.ReduceResource(resource.gameObject, givenAmount);
                acceptor.IncreaseResource(acceptor.GetResourceByName(resource.ResourceName).gameObject, givenAmount);
            }
        }
        acceptor.UpdateNationalResources();
        Initiator.UpdateNationalResources();

        RelationController.Instance.AddRelation(Initiator, acceptor, RelationRise);
    }

    public override bool CanBeSent(Nation sender, Nation receiver)
    {
        bool baseAllows = base.CanBeSent(sender, receiver);
        bool thisAllows = false;

        if (!sender.Diplomacy.HasActive<ContractWar>(sender, receiver) && !sender.Diplomacy.HasActive<ContractGift>(sender, receiver)
            && !sender.Diplomacy.HasSentOffer<ContractWar>(receiver) && !sender.Diplomacy.HasSentOffer<ContractGift>(receiver))
            thisAllows = true;

        return baseAllows && thisAllows;
    }
}
