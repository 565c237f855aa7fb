/*
 * Keeps the game's list of market offers, where each offer is an instance of a prefab placed under
 * a "Market" object inside the world object. DoNextRound ages every offer, caps each one at the
 * seller's current stock and drops any offer that has run out. LetBuy moves the offered resource
 * and the payment resource between buyer and seller, and CanBuy checks both sides' stock
 * separately beforehand. Every search fills and returns the same SearchResults list, so each call
 * overwrites the last result, and each search except GetSimilarOffers leaves out sellers the
 * searcher has an active trade embargo or war with. Awake reads WorldController.Instance, so that
 * instance must already exist.
 */
using UnityEngine;
using System.Collections.Generic;

public class MarketController : MonoBehaviour
{
    GameObject ContainerMarketOffers;
    public static MarketController Instance;

    public GameObject PrefabMarketOffer;
    public List<MarketOffer> Offers;
    /// <summary>
    /// One list is shared by all searches, so a caller that keeps a returned list will see it
    /// change on the next search.
    /// </summary>
    List<MarketOffer> SearchResults;

    void Awake()
    {
        Instance = this;
        Offers = new List<MarketOffer>();

        ContainerMarketOffers = new GameObject("Market");
        ContainerMarketOffers.transform.SetParent(WorldController.Instance.gameObject.transform);
        SearchResults = new List<MarketOffer>();
    }

    public void DoNextRound()
    {
        foreach (var offer in Offers)
        {
            offer.IncreaseAge();
        }

        // This loop runs over a copy because DeleteIfNeeded can remove entries from Offers, and
        // changing the list being enumerated would throw.
        foreach (var offer in new List<MarketOffer>(Offers))
        {
            // MaxUnits is capped at what the seller still holds. For example, MaxUnits 50 with
            // Amount 20 becomes 20, and an Amount of 0 makes it 0, so the offer is deleted on the
            // next line.
            if (offer.Offering.Amount < offer.MaxUnits)
                offer.MaxUnits = offer.Offering.Amount;
            DeleteIfNeeded(offer);
        }
    }
    /// <summary>
    /// An offer is removed once it has no units left, including when MaxUnits drops below zero.
    /// </summary>
    void DeleteIfNeeded(MarketOffer offer)
    {
        if (offer.MaxUnits <= 0)
            DeleteOffer(offer);
    }

    public MarketOffer CreateOffer()
    {
        GameObject result = Object.Instantiate(PrefabMarketOffer);
        result.transform.SetParent(ContainerMarketOffers.transform);

        // The offer is added to Offers before it is returned, so search methods see it at once.
        Offers.Add(result.GetComponent<MarketOffer>());
        return result.GetComponent<MarketOffer>();
    }

    public void DeleteOffer(MarketOffer offer)
    {
        Offers.Remove(offer);
        // DestroyImmediate removes the object during this call instead of at the end of the frame.
        Object.DestroyImmediate(offer.gameObject);
    }

    public List<MarketOffer> GetSimilarOffers(MarketOffer similar)
    {
        SearchResults.Clear();

        foreach (var offer in Offers)
        {
            // Offers count as similar when they have the same seller, the same offered and wanted
            // resource names and exactly the same float price. The passed offer itself is skipped.
            if (offer != similar
                && offer.Seller == similar.Seller
                && offer.Offering.ResourceName == similar.Offering.ResourceName
                && offer.WannaHave.ResourceName == similar.WannaHave.ResourceName
                && offer.CostsPerUnit == similar.CostsPerUnit)
            {
                SearchResults.Add(offer);
            }
        }
        return SearchResults;
    }

    public void LetBuy(MarketOffer offer, float amount, Nation buyer)
    {
        // LetBuy does not check stock itself; that is done by CanBuy. For example, amount 10 at
        // CostsPerUnit 2.5 gives cost 25: the buyer gains 10 of the offered resource and pays 25
        // of the wanted one, and the seller gets the reverse.
        offer.MaxUnits -= amount;
        float cost = amount * offer.CostsPerUnit;

        //Reduce Money by cost & Gain amount
        foreach (var item in buyer.NationalResources)
        {
            // Resources are matched by name, so if the offered and wanted names are the same, both
            // branches act on the same item.
            if (item.ResourceName == offer.Offering.ResourceName)
            {
                buyer.IncreaseResource(item.gameObject, amount);
            }
            if (item.ResourceName == offer.WannaHave.ResourceName)
            {
                buyer.ReduceResource(item.gameObject, cost);
            }
        }

        //Gain Money by Cost & Reduce amount by cost
        foreach (var item in offer.Seller.NationalResources)
        {
            if (item.ResourceName == offer.WannaHave.ResourceName)
            {
                offer.Seller.IncreaseResource(item.gameObject, cost);
            }
            if (item.ResourceName == offer.Offering.ResourceName)
            {
                offer.Seller.ReduceResource(item.gameObject, amount);
            }
        }

        // After the trade the offer is deleted if this purchase used up its last units.
        DeleteIfNeeded(offer);
    }

    /// <summary>
    /// The update flags let a caller skip refreshing a nation's resource amount when it is already
    /// current.
    /// </summary>
    public bool CanBuy(MarketOffer offer, float amount, Nation buyer, bool updateBuyersRes = true, bool updateSellersRes = true)
    {
        float cost = amount * offer.CostsPerUnit;

        if (updateBuyersRes)
            buyer.UpdateNationalResourceAmount(offer.WannaHave.ResourceName);

        // The buyer needs at least the full cost in the wanted resource. For example, a cost of 25
        // against 24.9 held returns false.
        if (buyer.GetResourceByName(offer.WannaHave.ResourceName).Amount < cost)
            return false;

        if (updateSellersRes)
            offer.Seller.UpdateNationalResourceAmount(offer.Offering.ResourceName);

        // The seller must still hold the whole amount being bought, whatever MaxUnits says.
        if (offer.Seller.GetResourceByName(offer.Offering.ResourceName).Amount < amount)
            return false;

        return true;
    }

    public List<MarketOffer> GetFiltered(Nation whoIsSearching, Nation from)
    {
        SearchResults.Clear();
        foreach (var offer in Offers)
        {
            if (offer.Seller == from)
                SearchResults.Add(offer);
        }
        RemoveEmbargoOffers(whoIsSearching, SearchResults);
        return SearchResults;
    }
    public List<MarketOffer> GetFilteredExcept(Nation whoIsSearching, Nation except)
    {
        SearchResults.Clear();
        foreach (var offer in Offers)
        {
            if (offer.Seller != except)
                SearchResults.Add(offer);
        }
        RemoveEmbargoOffers(whoIsSearching, SearchResults);
        return SearchResults;
    }

    public List<MarketOffer> GetFiltered(Nation whoIsSearching, params Resource[] offeredResources)
    {
        SearchResults.Clear();
        foreach (var offer in Offers)
        {
            foreach (var resource in offeredResources)
            {
                if (resource.ResourceName == offer.Offering.ResourceName)
                {
                    SearchResults.Add(offer);
                    break;
                }
            }
        }
        RemoveEmbargoOffers(whoIsSearching, SearchResults);
        return SearchResults;
    }

    public List<MarketOffer> GetFiltered(Nation whoIsSearching, List<Nation> sellers, params Resource[] offeredResources)
    {
        SearchResults.Clear();


        foreach (var offer in Offers)
        {
            if (sellers.Contains(offer.Seller))
            {
                foreach (var resource in offeredResources)
                {
                    if (resource.ResourceName == offer.Offering.ResourceName)
                    {
                        SearchResults.Add(offer);
                        break;
                    }
                }
            }
        }
        RemoveEmbargoOffers(whoIsSearching, SearchResults);
        return SearchResults;
    }

    void RemoveEmbargoOffers(Nation whoIsSearching, List<MarketOffer> offers)
    {
        // i tracks the current count. After a removal, j is stepped back so the element that moved
        // into slot j is checked next, and i shrinks to match.
        for (int i = offers.Count, j = 0; j < i; j++)
        {
            var off = offers[j];

            // A nation's own offers are never filtered out.
            if (off.Seller != whoIsSearching)
                if (whoIsSearching.Diplomacy.HasActive<ContractTradeEmbargo>(whoIsSearching, off.Seller)
                    || whoIsSearching.Diplomacy.HasActive<ContractWar>(whoIsSearching, off.Seller))
                {
                    offers.RemoveAt(j);
                    j--;
                    i--;
                }
        }
    }
}
