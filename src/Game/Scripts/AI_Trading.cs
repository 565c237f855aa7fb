using System.Collections.Generic;
using UnityEngine;

public class AITrading : AIAbstract
{
	private float AvgAmount;

	private HashSet<Resource> ToSell;

	private HashSet<Resource> ToBuy;

	private Dictionary<Resource, float> ToBuyAmount;

	private List<Resource> WannaHaves;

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
		foreach (Resource tradableResources_Internal in GetNation().GetTradableResources_Internal())
		{
			AvgAmount += tradableResources_Internal.Amount;
		}
		AvgAmount /= (float)GetNation().GetTradableResources_Internal().Count;
		foreach (Resource tradableResources_Internal2 in GetNation().GetTradableResources_Internal())
		{
			if (tradableResources_Internal2.ProductionPerRound > 0f && tradableResources_Internal2.Amount > 0f)
			{
				ToSell.Add(tradableResources_Internal2);
			}
		}
		foreach (Resource tradableResources_Internal3 in GetNation().GetTradableResources_Internal())
		{
			if (tradableResources_Internal3.Amount < AvgAmount)
			{
				ToBuy.Add(tradableResources_Internal3);
				ToBuyAmount.Add(tradableResources_Internal3, AvgAmount - tradableResources_Internal3.Amount);
			}
		}
	}

	private void DeleteObsoleteOffers()
	{
		foreach (MarketOffer item in MarketController.Instance.GetFiltered(GetNation(), GetNation()))
		{
			if (!ToSell.Contains(item.Offering))
			{
				MarketController.Instance.DeleteOffer(item);
			}
		}
	}

	private void Sell()
	{
		foreach (Resource sellee in ToSell)
		{
			Nation seller = GetNation();
			Resource offering = sellee;
			float maxUnits = sellee.ProductionPerRound * 0.25f;
			float costsPerUnit = 1f;
			WannaHaves.Clear();
			if (ToBuy.Count > 0)
			{
				WannaHaves.AddRange(ToBuy);
			}
			else
			{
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
				MarketOffer marketOffer2 = MarketController.Instance.CreateOffer();
				marketOffer2.Seller = seller;
				marketOffer2.Offering = offering;
				marketOffer2.MaxUnits = maxUnits;
				marketOffer2.CostsPerUnit = costsPerUnit;
				marketOffer2.WannaHave = wannaHave;
			}
		}
	}

	public void Buy()
	{
		List<MarketOffer> list = null;
		if (ToBuy.Count <= 0 || ToSell.Count <= 0)
		{
			return;
		}
		foreach (MarketOffer item in MarketController.Instance.GetFilteredExcept(GetNation(), GetNation()))
		{
			Resource resourceByName = GetNation().GetResourceByName(item.WannaHave.ResourceName);
			Resource resourceByName2 = GetNation().GetResourceByName(item.Offering.ResourceName);
			if (ToBuy.Contains(resourceByName2) && ToBuyAmount[resourceByName2] > 0f && ToSell.Contains(resourceByName))
			{
				if (list == null)
				{
					list = new List<MarketOffer>();
				}
				list.Add(item);
			}
		}
		if (list == null)
		{
			return;
		}
		while (list.Count > 0)
		{
			MarketOffer marketOffer = list[Random.Range(0, list.Count)];
			Resource resourceByName3 = GetNation().GetResourceByName(marketOffer.Offering.ResourceName);
			float num = Mathf.Clamp(AvgAmount - resourceByName3.Amount, 0f, marketOffer.MaxUnits);
			if (num > 0f && ToBuyAmount.ContainsKey(resourceByName3) && ToBuyAmount[resourceByName3] > 0f && ToBuy.Contains(resourceByName3))
			{
				marketOffer.Seller.UpdateNationalResourceAmount(marketOffer.Offering.ResourceName);
				if (MarketController.Instance.CanBuy(marketOffer, num, GetNation(), updateBuyersRes: true, updateSellersRes: true))
				{
					MarketController.Instance.LetBuy(marketOffer, num, GetNation());
					ToBuyAmount[resourceByName3] -= num;
					if (ToBuyAmount[resourceByName3] <= 0f)
					{
						ToBuyAmount.Remove(resourceByName3);
						ToBuy.Remove(resourceByName3);
					}
					if (marketOffer.Seller == Player.Instance.Controlling)
					{
						string text = "We sold " + num.ToString("0.00") + " " + marketOffer.Offering.ResourceName + "\n";
						text += "for " + num.ToString("0.00") + " " + marketOffer.WannaHave.ResourceName;
						WorldController.Instance.CreateInfoMessage(text, hideIfPlayerIsRelated: false, showAsNewsItem: true, GetNation());
					}
				}
			}
			list.Remove(marketOffer);
			if (list.Count == 0)
			{
				break;
			}
		}
	}
}
