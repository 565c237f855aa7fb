using UnityEngine;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;

/// <summary>
/// The main economic component
/// </summary>
public class Industry : MonoBehaviour, XMLManageable
{
	private Nation nation; // reference to avoid useless getcomponent and cast 

	/// <summary>
	/// The Income Point slider for the civil economy
	/// </summary>
	public float SliderCivilEco;
	
	/// <summary>
	/// The Income Point slider for Supplies (own unit supplies)
	/// </summary>
	public float SliderSupplies;
	
	/// <summary>
	/// The Income Point slider for production (buildings and new divisions)
	/// </summary>
	public float SliderProduction;

	private float realSuppliesRatio;
	private float realSuppliesOilRatio;
	private float civEcoPaidResourcesRatio;


	public void Awake()
	{
		nation = this.GetComponent<Nation>();
		
		// By default all industry points go to production.
		SliderCivilEco = 0.0f;
		SliderSupplies = 0.0f;
		SliderProduction = 1.0f;
	}

	/// <summary>
	/// Calculates the IP which are currently used to support the civil economy
	/// </summary>
	/// <returns>The civil eco IP.</returns>
	public float GetCivilEcoIP()
	{
		// For example, slider 0.25 with 40 industry points gives 10 IP.
		return SliderCivilEco * nation.ResourceIndustry.GetComponent<Resource>().Amount;
	}

	/// <summary>
	/// Calculates the IP which are currently provided to produce supplies
	/// </summary>
	/// <returns>The supplies IP.</returns>
	public float GetSuppliesIP()
	{
		return SliderSupplies * nation.ResourceIndustry.GetComponent<Resource>().Amount;
	}

	/// <summary>
	/// Calculates the IP which are provided to produce oil supplies
	/// </summary>
	/// <returns>The oil supplies IP.</returns>
	public float GetOilSuppliesIP()
	{
		float oilUsage = 0f;

		foreach(Division d in WorldController.Instance.GetDivisionsOf(this.gameObject.GetComponent<Nation>()))
		{
			if(d.UsesOil)
			{
				oilUsage += d.SupplyUsage;
			}
		}

		// Oil supplies are a share of the supplies budget, so they are capped by it. For example,
		// oil usage 12 with supplies IP 8 gives 8.
		return Mathf.Clamp(oilUsage, 0f, GetSuppliesIP());
	}
	
	/// <summary>
	/// Calculates the IP which are currently provided to produce buildings and new divisions
	/// </summary>
	/// <returns>The production IP.</returns>
	public float GetProductionIP()
	{
		return SliderProduction * nation.ResourceIndustry.GetComponent<Resource>().Amount;
	}

	/// <summary>
	/// Returns the IP that are needed to support all division for one more round to sustain them
	/// </summary>
	/// <returns>The needed supplies IP.</returns>
	public float GetNeededSuppliesIP()
	{
		float ipNeeded = 0.0f;

		foreach(Division division in WorldController.Instance.GetDivisionsOf(nation))
		{
			ipNeeded += division.SupplyUsage;
		}

		return ipNeeded;
	}

	/// <summary>
	/// Returns the IP needed to sustain all oil-consuming divisions
	/// </summary>
	/// <returns>The needed oil supplies IP.</returns>
	public float GetNeededOilSuppliesIP()
	{
		float ipNeeded = 0f;
		
		foreach(Division division in WorldController.Instance.GetDivisionsOf(nation))
		{
			if(division.UsesOil)
			{
				ipNeeded += division.SupplyUsage;
			}
		}
		
		return ipNeeded;
	}

	/// <summary>
	/// Returns the IP that are needed to support all production procedures for one more round
	/// </summary>
	/// <returns>The needed production IP.</returns>
	public float GetNeededProductionIP()
	{
		float ipNeeded = 0.0f;
		
		foreach(GameObject building in nation.Production.CurrentlyBuilding)
		{
			ipNeeded += building.GetComponent<Buildable>().CostsIndustryPerRound;
		}
		
		return ipNeeded;
	}

	/// <summary>
	/// Returns the ratio between provided and needed IP for supplies
	/// </summary>
	/// <returns>The supplies ratio.</returns>
	private float GetSuppliesRatio()
	{
		// No demand counts as fully supplied. The ratio can exceed 1 when more IP is provided than
		// needed.
		if(GetNeededSuppliesIP() > 0.0f)
			return GetSuppliesIP() / GetNeededSuppliesIP();

		return 1.0f;
	}

	public float GetCivilEcoPaidResourcesRatio()
	{
		return civEcoPaidResourcesRatio;
	}

	/// <summary>
	/// Returns the amount of money the civil economy produces
	/// Formula: Money = MoneyPerCivilEcoIP * (CivilEcoIP * civEco Resources Paid Ratio)
	/// </summary>
	/// <returns>The produced money.</returns>
	public float GetProducedMoney()
	{
		// For example, 10 civil IP with half the resources paid and 2 money per IP gives 2 * (10 *
		// 0.5) = 10.
		return WorldSettings.Instance.MoneyPerCivilEcoIP * (GetCivilEcoIP() * GetCivilEcoPaidResourcesRatio());
	}

	public float GetRealSuppliesRatio()
	{
		return realSuppliesRatio;
	}

	public float GetRealSuppliesOilRatio()
	{
		return realSuppliesOilRatio;
	}

	/// <summary>
	/// Gets the ratio between provided and needed industry points for production.
	/// </summary>
	/// <returns>The buildings ratio.</returns>
	public float GetProductionRatio()
	{
		if(GetNeededProductionIP() > 0.0f)
			return GetProductionIP() / GetNeededProductionIP();

		return 1.0f;
	}

	/// <summary>
	/// executes important processes of Industry component
	/// </summary>
	public void DoNextRound()
	{
		// The paid ratio must be computed from the stock before the civil-eco costs are taken,
		// because the money below depends on it.
		CalculateCivEcoPaidResourcesRatio();

		// Civil Eco
		float civilEco = GetCivilEcoIP ();
		// reduce resources
		nation.ReduceResource(nation.ResourceMaterial, civilEco * WorldSettings.Instance.CostsCivilEcoMatPerIP);
		nation.ReduceResource(nation.ResourceMetal, civilEco * WorldSettings.Instance.CostsCivilEcoMetalPerIP);
		// give money
		nation.ResourceMoney.GetComponent<Resource>().Amount += GetProducedMoney ();

		// Refresh the stockpiles so the supply check below sees what is left after the civil-eco
		// deduction.
		nation.UpdateNationalResources ();

		// supplies need a security check for the case that the user changed slider values but hasn't yet processed with next round
		CalculateRealSupplyRatio();

		float supplies = GetSuppliesIP();
		// reduce recources -> supplies
		nation.ReduceResource(nation.ResourceMetal, supplies * WorldSettings.Instance.CostsSuppliesMetalPerIP);
		nation.ReduceResource(nation.ResourceMaterial, supplies * WorldSettings.Instance.CostsSuppliesMatPerIP);

		nation.ReduceResource(nation.ResourceOil, GetOilSuppliesIP() * WorldSettings.Instance.CostsSuppliesOilPerIP);
	}

	public float GetPossibleSupplyRatio()
	{
		nation.UpdateNationalResources();

		float needed = GetNeededSuppliesIP();

		if(needed == 0.0f)
		{
			return 1.0f;
		}

		// Each resource may be covered by either its production per round or its whole stock,
		// whichever is larger. The scarcer resource then limits the result.
		float metalRatio = nation.ResourceMetal.GetComponent<Resource>().ProductionPerRound / (WorldSettings.Instance.CostsSuppliesMetalPerIP * needed);
		float materialRatio = nation.ResourceMaterial.GetComponent<Resource>().ProductionPerRound / (WorldSettings.Instance.CostsSuppliesMatPerIP * needed);

		if(nation.ResourceMetal.GetComponent<Resource>().Amount / (WorldSettings.Instance.CostsSuppliesMetalPerIP * needed) > metalRatio)
			metalRatio = nation.ResourceMetal.GetComponent<Resource>().Amount / (WorldSettings.Instance.CostsSuppliesMetalPerIP * needed);

		if(nation.ResourceMaterial.GetComponent<Resource>().Amount / (WorldSettings.Instance.CostsSuppliesMatPerIP * needed) > materialRatio)
			materialRatio = nation.ResourceMaterial.GetComponent<Resource>().Amount / (WorldSettings.Instance.CostsSuppliesMatPerIP * needed);

		// For example, needed 10 IP at 2 metal per IP needs 20 metal; a production of 10 gives
		// 0.5, a stock of 30 gives 1.5, and that is clamped to 1 unless material is lower.
		return Mathf.Clamp01(Mathf.Min(metalRatio, materialRatio));
	}

	public float GetPossibleSupplyIP()
	{
		nation.UpdateNationalResources();
		
		Resource industry = nation.ResourceIndustry.GetComponent<Resource>();
		Resource metal = nation.ResourceMetal.GetComponent<Resource>();
		Resource material = nation.ResourceMaterial.GetComponent<Resource>();
		
		float returnIP = 0f;
		
		float metalSupplyIP = metal.ProductionPerRound / WorldSettings.Instance.CostsSuppliesMetalPerIP;
		float materialSupplyIP = material.ProductionPerRound / WorldSettings.Instance.CostsSuppliesMatPerIP;
		
		
		// Only half of the stock is counted here, unlike GetPossibleSupplyRatio, which counts the
		// whole stock.
		if(metal.Amount / 2f / WorldSettings.Instance.CostsSuppliesMetalPerIP > metalSupplyIP)
			metalSupplyIP = metal.Amount / 2f / WorldSettings.Instance.CostsSuppliesMetalPerIP;
		
		if(material.Amount / 2f / WorldSettings.Instance.CostsSuppliesMatPerIP > materialSupplyIP)
			materialSupplyIP = material.Amount / 2f / WorldSettings.Instance.CostsSuppliesMatPerIP;


		returnIP = Mathf.Min(metalSupplyIP, materialSupplyIP);

		// Never more than the nation's total industry points.
		returnIP = Mathf.Clamp(returnIP, 0f, industry.Amount);


		return returnIP;
	}

	public float GetPossibleOilSupplyIP()
	{
		
		nation.UpdateNationalResources();
		
		Resource industry = nation.ResourceIndustry.GetComponent<Resource>();
		Resource oil = nation.ResourceOil.GetComponent<Resource>();
		
		float returnIP = 0f;
		
		float oilSupplyIP = oil.ProductionPerRound / WorldSettings.Instance.CostsSuppliesOilPerIP;
		
		if(oil.Amount / 2f / WorldSettings.Instance.CostsSuppliesOilPerIP > oilSupplyIP)
			oilSupplyIP = oil.Amount / 2f / WorldSettings.Instance.CostsSuppliesOilPerIP;

		returnIP = oilSupplyIP;
		
		returnIP = Mathf.Clamp(returnIP, 0f, industry.Amount);
		
		return returnIP;
	}

	public float GetPossibleOilSupplyRatio()
	{
		nation.UpdateNationalResources();
		
		float needed = GetNeededOilSuppliesIP();
		
		if(needed == 0.0f)
		{
			return 1.0f;
		}
		
		// Only oil production is considered here, not the oil stock.
		float oilRatio = nation.ResourceOil.GetComponent<Resource>().ProductionPerRound / (WorldSettings.Instance.CostsSuppliesOilPerIP * needed);

		
		return Mathf.Clamp01(oilRatio);
	}

	private void CalculateRealSupplyRatio()
	{
		float metalRatio = 1f;
		float materialRatio = 1f;
		float oilRatio = 1f;

		float suppliesIP = GetSuppliesIP();

		if (suppliesIP > 0)
		{
			metalRatio = Mathf.Clamp01(nation.ResourceMetal.GetComponent<Resource>().Amount / (suppliesIP * WorldSettings.Instance.CostsSuppliesMetalPerIP));
			materialRatio = Mathf.Clamp01(nation.ResourceMaterial.GetComponent<Resource>().Amount / (suppliesIP * WorldSettings.Instance.CostsSuppliesMatPerIP));
			if (GetOilSuppliesIP() > 0)
				oilRatio = Mathf.Clamp01(nation.ResourceOil.GetComponent<Resource>().Amount / (GetOilSuppliesIP() * WorldSettings.Instance.CostsSuppliesOilPerIP));
		}

		// Running out of metal or material stops supply production entirely. A partial shortage
		// scales it by the smaller coverage.
		if(metalRatio == 0f || materialRatio == 0f)
		{
			realSuppliesRatio = 0f;
		}
		else
		{
			// For example, metal covers 0.8, material covers 1, and the supply ratio is 0.5, so
			// the result is 0.4.
			realSuppliesRatio = Mathf.Min(metalRatio, materialRatio) * GetSuppliesRatio();
		}

		// The oil ratio is not zeroed by a metal or material shortage. It is only scaled by oil
		// coverage and the supply ratio.
		realSuppliesOilRatio = oilRatio * GetSuppliesRatio();

		if(metalRatio < 1f || materialRatio < 1f || oilRatio < 1f)
		{
			// The shortage popup is only shown for the nation the local player controls.
			if(this.GetComponent<Nation>() == Player.Instance.Controlling)
			{
				List<Resource> resources = new List<Resource>();
				if(metalRatio < 1f)
				{
					resources.Add(this.GetComponent<Nation>().ResourceMetal.GetComponent<Resource>());
				}
				if(materialRatio < 1f)
				{
					resources.Add(this.GetComponent<Nation>().ResourceMaterial.GetComponent<Resource>());
				}
				if(oilRatio < 1f)
				{
					resources.Add(this.GetComponent<Nation>().ResourceOil.GetComponent<Resource>());
				}

				string resourcesString = string.Empty;
				// Joins the names with ", ", with no separator after the last one.
				for(int i = 0; i < resources.Count; i++)
				{
					resourcesString += resources[i].ResourceName;

					if(i == resources.Count - 1)
					{
						break;
					}

					resourcesString += ", ";
				}

				Can_Popups_Code.CreatePopupInfo("Supply production", "We are lacking of resources: " + resourcesString + ". We cannot produce the amount of Supplies you have set.\n Our troops will now fight with an effciency of " + (GetRealSuppliesRatio() * 100f).ToString("0") + "% (divisions that need oil have an efficiency of " + (GetRealSuppliesOilRatio() * 100f).ToString("0") + "%).", true, new Nation[] { Player.Instance.Controlling });
			}
		}
	}

	private void CalculateCivEcoPaidResourcesRatio()
	{
		float metalRatio = 1f;
		float materialRatio = 1f;
		
		float civEcoIP = GetCivilEcoIP();
		
		if (civEcoIP > 0)
		{
			metalRatio = Mathf.Clamp01(nation.ResourceMetal.GetComponent<Resource>().Amount / (civEcoIP * WorldSettings.Instance.CostsCivilEcoMetalPerIP));
			materialRatio = Mathf.Clamp01(nation.ResourceMaterial.GetComponent<Resource>().Amount / (civEcoIP * WorldSettings.Instance.CostsCivilEcoMatPerIP));
		}
		
		if(metalRatio == 0f || materialRatio == 0f)
		{
			civEcoPaidResourcesRatio = 0f;
		}
		else
		{
			civEcoPaidResourcesRatio = (metalRatio <= materialRatio ? metalRatio : materialRatio);
		}
		
		if(metalRatio < 1f || materialRatio < 1f)
		{
			if(this.GetComponent<Nation>() == Player.Instance.Controlling)
			{
				List<Resource> resources = new List<Resource>();
				if(metalRatio < 1f)
				{
					resources.Add(this.GetComponent<Nation>().ResourceMetal.GetComponent<Resource>());
				}
				if(materialRatio < 1f)
				{
					resources.Add(this.GetComponent<Nation>().ResourceMaterial.GetComponent<Resource>());
				}
				
				string resourcesString = string.Empty;
				for(int i = 0; i < resources.Count; i++)
				{
					resourcesString += resources[i].ResourceName;
					
					if(i == resources.Count - 1)
					{
						break;
					}
					
					resourcesString += ", ";
				}

				float producedMoney = GetProducedMoney();
				
				Can_Popups_Code.CreatePopupInfo("Civil economy", "We are lacking of resources: " + resourcesString + ". We cannot invest the amount of industry points you have set.\n Our civil economy only generates " + producedMoney.ToString("0.00")  + " money (" + (100f * civEcoPaidResourcesRatio).ToString("0") + "%).", true, new Nation[] { Player.Instance.Controlling });
			}
		}
	}

	/// <summary>
	/// Balances the industry points after increase so that all values are precisely adjusted
	/// </summary>
	public void BalanceIPAfterIncrease()
	{
		// Read the IP values before refreshing resources, so civil eco and supplies keep their
		// absolute IP. Production takes the whole change.
		float civilEco = GetCivilEcoIP();
		float supplies = GetSuppliesIP();

		nation.UpdateNationalResources();
		
		Resource industry = nation.ResourceIndustry.GetComponent<Resource>();

		SliderCivilEco = civilEco / industry.Amount;
		SliderSupplies = supplies / industry.Amount;

		// For example, civil 10 and supplies 5 IP with industry rising from 40 to 50 gives 0.2 and
		// 0.1, so production becomes 0.7.
		SliderProduction = 1.0f - SliderCivilEco - SliderSupplies;
	}

	//------------------------ XML Handling -------------------------
	
	public XmlElement GetXMLElement(XmlDocument document)
	{
		XmlElement element = document.CreateElement("industry");

		element.SetAttribute("sliderCivEco", SliderCivilEco.ToString(CultureInfo.InvariantCulture));
		element.SetAttribute("sliderSupplies", SliderSupplies.ToString(CultureInfo.InvariantCulture));
		element.SetAttribute("sliderProduction", SliderProduction.ToString(CultureInfo.InvariantCulture));

		// These ratios are only recalculated during DoNextRound, so they are stored to keep their
		// values after loading.
		element.SetAttribute("realSuppliesRatio", realSuppliesRatio.ToString(CultureInfo.InvariantCulture));
		element.SetAttribute("realSuppliesOilRatio", realSuppliesOilRatio.ToString(CultureInfo.InvariantCulture));
		element.SetAttribute("realCivEcoPaidResRatio", civEcoPaidResourcesRatio.ToString(CultureInfo.InvariantCulture));

		return element;
	}

	public void ParseFromXML(XmlElement element)
	{
		SliderCivilEco = float.Parse(element.GetAttribute("sliderCivEco"), CultureInfo.InvariantCulture);
		SliderSupplies = float.Parse(element.GetAttribute("sliderSupplies"), CultureInfo.InvariantCulture);
		SliderProduction = float.Parse(element.GetAttribute("sliderProduction"), CultureInfo.InvariantCulture);

		realSuppliesRatio = float.Parse(element.GetAttribute("realSuppliesRatio"), CultureInfo.InvariantCulture);
		realSuppliesOilRatio = float.Parse(element.GetAttribute("realSuppliesOilRatio"), CultureInfo.InvariantCulture);
		civEcoPaidResourcesRatio = float.Parse(element.GetAttribute("realCivEcoPaidResRatio"), CultureInfo.InvariantCulture);
	}
}
