using System.Collections.Generic;
using UnityEngine;

public class AIResearch : AIAbstract
{
	private float Money;

	public override void DoNextRound()
	{
		float num = 0.33f;
		if (GetNation().HasGlobalAim<AimHighTechState>())
		{
			num = 0.5f;
		}
		if (GetNation().HasGlobalAim<AimLowTechState>())
		{
			num = 0.15f;
		}
		if (GetNation().Diplomacy.CountActiveContracts<ContractWar>() > 0)
		{
			num = 0f;
		}
		Resource component = GetNation().ResourceMoney.GetComponent<Resource>();
		Money = (component.Amount + component.ProductionPerRound) * num;
		Money -= GetNation().Research.GetFinalCosts();
		if (!(Money <= 0f))
		{
			float chanceForMilitary = 0.5f;
			if (GetNation().HasGlobalAim<AimMilitaryPower>() && !GetNation().HasGlobalAim<AimEconomyPower>())
			{
				chanceForMilitary = 0.9f;
			}
			if (!GetNation().HasGlobalAim<AimMilitaryPower>() && GetNation().HasGlobalAim<AimEconomyPower>())
			{
				chanceForMilitary = 0.1f;
			}
			DoResearch(chanceForMilitary);
		}
	}

	private void DoResearch(float chanceForMilitary)
	{
		List<Technology> list = new List<Technology>();
		List<Technology> list2 = new List<Technology>();
		list.Add(GetNation().Research.GetTech<TechInfantry>());
		list.Add(GetNation().Research.GetTech<TechVehicles>());
		list.Add(GetNation().Research.GetTech<TechMilitaryEdTraining>());
		list.Add(GetNation().Research.GetTech<TechSupplySystem>());
		list.Add(GetNation().Research.GetTech<TechOffensive>());
		list.Add(GetNation().Research.GetTech<TechDefensive>());
		list.Add(GetNation().Research.GetTech<TechDefPlane>());
		list.Add(GetNation().Research.GetTech<TechDefForest>());
		list.Add(GetNation().Research.GetTech<TechDefMountains>());
		list.Add(GetNation().Research.GetTech<TechDefDesert>());
		list.Add(GetNation().Research.GetTech<TechCamouflage>());
		list.Add(GetNation().Research.GetTech<TechICBM>());
		list2.Add(GetNation().Research.GetTech<TechEarlyIndustry>());
		list2.Add(GetNation().Research.GetTech<TechAdvancedIndustry>());
		list2.Add(GetNation().Research.GetTech<TechMetal>());
		list2.Add(GetNation().Research.GetTech<TechOil>());
		list2.Add(GetNation().Research.GetTech<TechMaterial>());
		foreach (Technology item in new List<Technology>(list2))
		{
			if (item.Active || item.Locked || item.Level == item.MaxLevel)
			{
				list2.Remove(item);
			}
		}
		foreach (Technology item2 in new List<Technology>(list))
		{
			if (item2.Active || item2.Locked || item2.Level == item2.MaxLevel)
			{
				list.Remove(item2);
			}
		}
		while (Money > 0f)
		{
			Technology technology = null;
			if (Random.Range(0f, 1f) < chanceForMilitary)
			{
				if (list.Count > 0)
				{
					technology = list[Random.Range(0, list.Count)];
				}
				else if (list2.Count > 0)
				{
					technology = list2[Random.Range(0, list2.Count)];
				}
			}
			else if (list2.Count > 0)
			{
				technology = list2[Random.Range(0, list2.Count)];
			}
			else if (list.Count > 0)
			{
				technology = list[Random.Range(0, list.Count)];
			}
			if (technology != null)
			{
				if (Money >= technology.MoneyCostsPerRound)
				{
					technology.Active = true;
					Money -= technology.MoneyCostsPerRound;
				}
				if (list2.Contains(technology))
				{
					list2.Remove(technology);
				}
				if (list.Contains(technology))
				{
					list.Remove(technology);
				}
				continue;
			}
			break;
		}
	}
}
