/*
 * Spends part of an AI nation's money on research each round. DoNextRound chooses a budget share
 * from the nation's global aims and war state, subtracts the cost of research already running, and
 * passes the remainder in the Money field to DoResearch. It also passes a military bias.
 * DoResearch builds a military pool and an economy pool of technologies that can still be started.
 * It then activates random picks until the budget or both pools run out.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIResearch : AIAbstract
{
	/// <summary>
	/// Round budget for new research. DoNextRound sets it and DoResearch spends it down.
	/// </summary>
	private float Money;

	public override void DoNextRound()
	{
		// The checks run in order, so a low-tech aim overrides a high-tech one, and any active war
		// contract sets the share to zero.
		float researchShare = 0.33f;
		if (GetNation().HasGlobalAim<AimHighTechState>())
		{
			researchShare = 0.5f;
		}
		if (GetNation().HasGlobalAim<AimLowTechState>())
		{
			researchShare = 0.15f;
		}
		if (GetNation().Diplomacy.CountActiveContracts<ContractWar>() > 0)
		{
			researchShare = 0f;
		}
		Resource money = GetNation().ResourceMoney.GetComponent<Resource>();
		// Example: 100 money in stock plus 20 income at the default 0.33 share gives 39.6, before
		// current research costs are taken off.
		Money = (money.Amount + money.ProductionPerRound) * researchShare;
		Money -= GetNation().Research.GetFinalCosts();
		if (!(Money <= 0f))
		{
			// With both or neither of the military and economy aims, the bias stays at an even
			// 0.5.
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
		List<Technology> militaryTechs = new List<Technology>();
		List<Technology> economyTechs = new List<Technology>();
		militaryTechs.Add(GetNation().Research.GetTech<TechInfantry>());
		militaryTechs.Add(GetNation().Research.GetTech<TechVehicles>());
		militaryTechs.Add(GetNation().Research.GetTech<TechMilitaryEdTraining>());
		militaryTechs.Add(GetNation().Research.GetTech<TechSupplySystem>());
		militaryTechs.Add(GetNation().Research.GetTech<TechOffensive>());
		militaryTechs.Add(GetNation().Research.GetTech<TechDefensive>());
		militaryTechs.Add(GetNation().Research.GetTech<TechDefPlane>());
		militaryTechs.Add(GetNation().Research.GetTech<TechDefForest>());
		militaryTechs.Add(GetNation().Research.GetTech<TechDefMountains>());
		militaryTechs.Add(GetNation().Research.GetTech<TechDefDesert>());
		militaryTechs.Add(GetNation().Research.GetTech<TechCamouflage>());
		militaryTechs.Add(GetNation().Research.GetTech<TechICBM>());
		economyTechs.Add(GetNation().Research.GetTech<TechEarlyIndustry>());
		economyTechs.Add(GetNation().Research.GetTech<TechAdvancedIndustry>());
		economyTechs.Add(GetNation().Research.GetTech<TechMetal>());
		economyTechs.Add(GetNation().Research.GetTech<TechOil>());
		economyTechs.Add(GetNation().Research.GetTech<TechMaterial>());
		// Iterates over a copy so entries can be removed from the pool during the loop. Techs that
		// are active, locked or at max level are dropped.
		foreach (Technology tech in new List<Technology>(economyTechs))
		{
			if (tech.Active || tech.Locked || tech.Level == tech.MaxLevel)
			{
				economyTechs.Remove(tech);
			}
		}
		foreach (Technology tech in new List<Technology>(militaryTechs))
		{
			if (tech.Active || tech.Locked || tech.Level == tech.MaxLevel)
			{
				militaryTechs.Remove(tech);
			}
		}
		while (Money > 0f)
		{
			Technology technology = null;
			// If the preferred pool is empty, the pick falls back to the other one, so the loop
			// only breaks when both pools are empty.
			if (Random.Range(0f, 1f) < chanceForMilitary)
			{
				if (militaryTechs.Count > 0)
				{
					technology = militaryTechs[Random.Range(0, militaryTechs.Count)];
				}
				else if (economyTechs.Count > 0)
				{
					technology = economyTechs[Random.Range(0, economyTechs.Count)];
				}
			}
			else if (economyTechs.Count > 0)
			{
				technology = economyTechs[Random.Range(0, economyTechs.Count)];
			}
			else if (militaryTechs.Count > 0)
			{
				technology = militaryTechs[Random.Range(0, militaryTechs.Count)];
			}
			if (technology != null)
			{
				// A tech costing more than the remaining budget is not activated but still leaves
				// its pool. Each tech is therefore tried at most once and the loop always ends.
				if (Money >= technology.MoneyCostsPerRound)
				{
					technology.Active = true;
					Money -= technology.MoneyCostsPerRound;
				}
				if (economyTechs.Contains(technology))
				{
					economyTechs.Remove(technology);
				}
				if (militaryTechs.Contains(technology))
				{
					militaryTechs.Remove(technology);
				}
				continue;
			}
			break;
		}
	}
}
