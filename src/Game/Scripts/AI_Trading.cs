/*
 * Runs an AI nation's market trading each round. DetectImportantData first rebuilds the ToSell,
 * ToBuy and ToBuyAmount collections from current stocks. The later steps read those collections,
 * so it must run first. DeleteObsoleteOffers then drops this nation's offers for resources no
 * longer sold. Sell refreshes or creates one offer per sold resource. Buy accepts other nations'
 * offers that cover a shortage and are paid with a resource this nation sells.
 */
using System.Collections.Generic;
using UnityEngine;

public class AITrading : AIAbstract
{
	/// <summary>
	/// Mean stock across all tradable resources. Resources below it are wanted, and Buy tops them
	/// up toward this level.
	/// </summary>
	private float AvgAmount;

	private HashSet<Resource> ToSell;

	private HashSet<Resource> ToBuy;

	private Dictionary<Resource, float> ToBuyAmount;

	/// <summary>
	/// Scratch list reused in Sell to choose the resource each offer asks for in return.
	/// </summary>
	private List<Resource> WannaHaves;

	/// <summary>
	/// The collections are created here, so the other methods depend on Init having run.
	/// </summary>
	public override void Init()
	{
		ToSell = new HashSet<Resource>();
		ToBuy = new HashSet<Resource>();
		ToBuyAmount = new Dictionary<Resource, float>();
		WannaHaves = new List<Resource>();
	}

	public override void DoNextRound()
	{
		base.DoNextRound();
		DetectImportantData();
		DeleteObsoleteOffers();
		Sell();
		Buy();
	}

	private void DetectImportantData()
	{
		ToSell.Clear();
		ToBuy.Clear();
		ToBuyAmount.Clear();
		AvgAmount = 0f;
		foreach (Resource resource in GetNation().GetTradableResources_Internal())
		{
			AvgAmount += resource.Amount;
		}
		// Example: stocks of 10, 30 and 50 give an average of 30, so the first resource becomes
		// wanted with a deficit of 20.
		AvgAmount /= GetNation().GetTradableResources_Internal().Count;
		foreach (Resource resource in GetNation().GetTradableResources_Internal())
		{
			// A resource is offered only if it is both produced and in stock. A resource below
			// average can sit on both lists.
			if (resource.ProductionPerRound > 0f && resource.Amount > 0f)
			{
				ToSell.Add(resource);
			}
		}
		foreach (Resource resource in GetNation().GetTradableResources_Internal())
		{
			if (resource.Amount < AvgAmount)
			{
				ToBuy.Add(resource);
				ToBuyAmount.Add(resource, AvgAmount - resource.Amount);
			}
		}
	}

	private void DeleteObsoleteOffers()
	{
		foreach (MarketOffer offer in MarketController.Instance.GetFiltered(GetNation(), GetNation()))
		{
			if (!ToSell.Contains(offer.Offering))
			{
				MarketController.Instance.DeleteOffer(offer);
			}
		}
	}

	private void Sell()
	{
		foreach (Resource sellee in ToSell)
		{
			Nation seller = GetNation();
			Resource offering = sellee;
			// Each offer caps sales at a quarter of per-round production, at a fixed price of 1
			// per unit.
			float maxUnits = sellee.ProductionPerRound * 0.25f;
			float costsPerUnit = 1f;
			WannaHaves.Clear();
			if (ToBuy.Count > 0)
			{
				WannaHaves.AddRange(ToBuy);
			}
			else
			{
				// When nothing is short, any other tradable resource is asked for in return.
				WannaHaves.AddRange(GetNation().GetTradableResources_Internal());
			}
			WannaHaves.Remove(sellee);
			if (WannaHaves.Count <= 0)
			{
				continue;
			}
			Resource wannaHave = WannaHaves[Random.Range(0, WannaHaves.Count)];
			MarketOffer marketOffer = null;
			foreach (MarketOffer offer in MarketController.Instance.Offers)
			{
				// An existing offer is matched by seller, resource name and price. Its cap is
				// always refreshed, but the requested resource changes only after the offer is 5
				// or more rounds old.
				if (offer.Seller == seller && offer.Offering.ResourceName == offering.ResourceName && offer.CostsPerUnit == costsPerUnit)
				{
					marketOffer = offer;
					offer.MaxUnits = maxUnits;
					if (offer.GetAgeInRounds() >= 5)
					{
						offer.WannaHave = wannaHave;
					}
					break;
				}
			}
			if (marketOffer == null)
			{
				MarketOffer newOffer = MarketController.Instance.CreateOffer();
				newOffer.Seller = seller;
				newOffer.Offering = offering;
				newOffer.MaxUnits = maxUnits;
				newOffer.CostsPerUnit = costsPerUnit;
				newOffer.WannaHave = wannaHave;
			}
		}
	}

	public void Buy()
	{
		List<MarketOffer> wantedOffers = null;
		// Buying needs both something wanted and something to pay with.
		if (ToBuy.Count <= 0 || ToSell.Count <= 0)
		{
			return;
		}
		foreach (MarketOffer offer in MarketController.Instance.GetFilteredExcept(GetNation(), GetNation()))
		{
			Resource paidWith = GetNation().GetResourceByName(offer.WannaHave.ResourceName);
			Resource offered = GetNation().GetResourceByName(offer.Offering.ResourceName);
			if (ToBuy.Contains(offered) && ToBuyAmount[offered] > 0f && ToSell.Contains(paidWith))
			{
				if (wantedOffers == null)
				{
					wantedOffers = new List<MarketOffer>();
				}
				wantedOffers.Add(offer);
			}
		}
		if (wantedOffers == null)
		{
			return;
		}
		while (wantedOffers.Count > 0)
		{
			MarketOffer marketOffer = wantedOffers[Random.Range(0, wantedOffers.Count)];
			Resource offered = GetNation().GetResourceByName(marketOffer.Offering.ResourceName);
			// Units are clamped between 0 and the offer's cap. Purchases earlier in this loop
			// raise the stock and can drive this to zero.
			float units = Mathf.Clamp(AvgAmount - offered.Amount, 0f, marketOffer.MaxUnits);
			if (units > 0f && ToBuyAmount.ContainsKey(offered) && ToBuyAmount[offered] > 0f && ToBuy.Contains(offered))
			{
				// Refreshes the seller's stock before CanBuy checks it.
				marketOffer.Seller.UpdateNationalResourceAmount(marketOffer.Offering.ResourceName);
				if (MarketController.Instance.CanBuy(marketOffer, units, GetNation(), updateBuyersRes: true, updateSellersRes: true))
				{
					MarketController.Instance.LetBuy(marketOffer, units, GetNation());
					ToBuyAmount[offered] -= units;
					// Once a deficit is filled, the resource leaves both buy collections, so later
					// offers for it are skipped.
					if (ToBuyAmount[offered] <= 0f)
					{
						ToBuyAmount.Remove(offered);
						ToBuy.Remove(offered);
					}
					if (marketOffer.Seller == Player.Instance.Controlling)
					{
						string text = "We sold " + units.ToString("0.00") + " " + marketOffer.Offering.ResourceName + "\n";
						text += "for " + units.ToString("0.00") + " " + marketOffer.WannaHave.ResourceName;
						WorldController.Instance.CreateInfoMessage(text, hideIfPlayerIsRelated: false, showAsNewsItem: true, GetNation());
					}
				}
			}
			// Offers are tried in random order, and each one only once.
			wantedOffers.Remove(marketOffer);
			if (wantedOffers.Count == 0)
			{
				break;
			}
		}
	}
}
