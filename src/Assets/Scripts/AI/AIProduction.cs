/*
 * Plans one AI nation's production each round: it sets a supply ceiling, schedules corps for
 * suspension when upkeep exceeds that ceiling, then queues an ICBM, new divisions and province
 * enhancements from whatever industry is left. DoNextRound fixes the order: UpdateMaxSupplyIP must
 * run first, because MarkCorpsForSuspension and BuildDivisions both compare against
 * MaxPossibleSupplyIP and MaxPossibleOilSupplyIP. Suspension is delayed: marking stores a
 * countdown per corps in DivsToSuspend, and SuspendCorps only acts once that countdown reaches
 * zero in a later round.
 */
using UnityEngine;
using System.Collections.Generic;


public class AIProduction : AIAbstract {
	List<Province> controlledBorderProvs = null;
	/// <summary>
	/// Countdown of rounds per corps until it is suspended. Divisions of the same corps share one
	/// entry.
	/// </summary>
	Dictionary<Corps, int> DivsToSuspend;

	/// <summary>
	/// Ceiling on supply upkeep that this AI accepts; recomputed at the start of every round.
	/// </summary>
	float MaxPossibleSupplyIP;
	float MaxPossibleOilSupplyIP;


	public AIProduction () : base() { }

	public override void Init () {
		DivsToSuspend = new Dictionary<Corps, int> ();
	}

	public override void DoNextRound () {
		base.DoNextRound ();
		UpdateMaxSupplyIP ();
		MarkCorpsForSuspension ();
		SuspendCorps ();
		BuildICBMs ();
		BuildDivisions ();

		BuildEnhancements ();
	}

	/// <summary>
	/// The base share of possible supply IP depends on global aims: 0.5 with none or both, 0.25 for
	/// economy only, 0.75 for military only.
	/// </summary>
	void UpdateMaxSupplyIP () {
		float tolerance = 0.5f;
		if (GetNation ().HasGlobalAim<AimEconomyPower> ()) {
			tolerance = 0.25f;
		}
		if (GetNation ().HasGlobalAim<AimMilitaryPower> ()) {
			tolerance = 0.75f;
		}
		if (GetNation ().HasGlobalAim<AimMilitaryPower> () && GetNation ().HasGlobalAim<AimEconomyPower> ()) {
			tolerance = 0.5f;
		}
		MaxPossibleSupplyIP = GetNation ().Industry.GetPossibleSupplyIP () * tolerance;
		MaxPossibleOilSupplyIP = GetNation ().Industry.GetPossibleOilSupplyIP () * tolerance;

		//Increase MaxPossibleSupplyIP if the Nation is aiming a more powerful opponent
		foreach (LocalAimDefendAgainst defendAim in GetNation().GetComponents<LocalAimDefendAgainst>()) {
			float enemy = GetMainAI().GuessArmyOrgAlliance(defendAim.TargetNation);
			if (enemy > GetMainAI().GuessArmyOrgAlliance (GetNation ())) {
				float newMax = GetMainAI ().GuessArmySupplyUsageAlliance (defendAim.TargetNation) * 1.2f;
				if (newMax > MaxPossibleSupplyIP) {
					MaxPossibleSupplyIP = newMax;
				}
			}
		}
		foreach (LocalAimConquer conquerAim in GetNation().GetComponents<LocalAimConquer>()) {
			float enemy = GetMainAI().GuessArmyOrgAlliance(conquerAim.TargetNation);
			if (enemy > GetMainAI().GuessArmyOrgAlliance (GetNation ())) {
				float newMax = GetMainAI ().GuessArmySupplyUsageAlliance (conquerAim.TargetNation) * 1.2f;
				if (newMax > MaxPossibleSupplyIP) {
					MaxPossibleSupplyIP = newMax;
				}
			}
		}
		foreach (ContractWar cWar in GetNation().Diplomacy.GetActiveContracts<ContractWar>()) {
			foreach (Nation mem in cWar.Members) {
				if (mem != GetNation ()) {
					float enemy = GetMainAI().GuessArmyOrgAlliance(mem);
					if (enemy > GetMainAI().GuessArmyOrgAlliance (GetNation ())) {
						float newMax = GetMainAI ().GuessArmySupplyUsageAlliance (mem) * 1.2f;
						if (newMax > MaxPossibleSupplyIP) {
							MaxPossibleSupplyIP = newMax;
						}
					}
				}
			}
		}
		// The oil ceiling is never raised by enemies, and this clamp keeps it at or below the
		// general ceiling.
		MaxPossibleSupplyIP = Mathf.Clamp (MaxPossibleSupplyIP, 0, GetNation ().Industry.GetPossibleSupplyIP () * 0.8f);
		MaxPossibleOilSupplyIP = Mathf.Clamp (MaxPossibleOilSupplyIP, 0, MaxPossibleSupplyIP);
	}

	void MarkCorpsForSuspension () {
		//decrease timer
		foreach (Corps c in new List<Corps>(DivsToSuspend.Keys)) {
			if (DivsToSuspend.ContainsKey(c)) {
				DivsToSuspend[c]--;
			}
		}

		// Taking the max means needed exceeds the ceiling only when real upkeep is above it.
		float needed = Mathf.Max (GetNation ().Industry.GetNeededSuppliesIP (), MaxPossibleSupplyIP);
		float neededOil = Mathf.Max (GetNation ().Industry.GetNeededOilSuppliesIP (), MaxPossibleOilSupplyIP);

		List<Division> divList = null;
		if (needed > MaxPossibleSupplyIP) {
			float override_needed = needed - MaxPossibleSupplyIP;
			divList = WorldController.Instance.GetDivisionsOf (GetNation ());
			// Marks one division per pass, and only divisions that are outside battle on the
			// nation's own land. Example: with needed 90 and ceiling 80, two divisions using 6
			// each get marked, leaving override_needed at -2. The break after Remove keeps the
			// foreach from continuing over the changed list.
			while (override_needed > 0) {
				bool found = false;
				foreach (Division div in divList) {
					if (div != null && div.SupplyUsage > 0 && !div.GetCorps().IsInBattle() && div.GetCorps().GetPlace().OwnedBy == GetNation()) {
						divList.Remove(div);
						MarkDivForSuspension(div);
						override_needed -= div.SupplyUsage;
						needed -= div.SupplyUsage;
						// Oil users marked here also lower the oil overage, so the oil pass below
						// does not count them twice.
						if (div.UsesOil) {
							neededOil -= div.SupplyUsage;
						}
						found = true;
						break;
					}
				}
				if (!found) {
					break;
				}
			}
		}
		// Only oil-using divisions qualify in this pass.
		if (neededOil > MaxPossibleOilSupplyIP) {
			float override_needed = neededOil - MaxPossibleOilSupplyIP;
			// keep the list of the first pass: its marked divisions are already counted
			if (divList == null) {
				divList = WorldController.Instance.GetDivisionsOf (GetNation ());
			}
			while (override_needed > 0) {
				bool found = false;
				foreach (Division div in divList) {
					if (div != null && div.UsesOil && div.SupplyUsage > 0 && !div.GetCorps().IsInBattle() && div.GetCorps().GetPlace().OwnedBy == GetNation()) {
						divList.Remove(div);
						MarkDivForSuspension(div);
						override_needed -= div.SupplyUsage;
						found = true;
						break;
					}
				}
				if (!found) {
					break;
				}
			}
		}
	}

	/// <summary>
	/// Each round has a 50% chance to queue an ICBM. It is skipped while the ICBM is locked, while
	/// one with the same BuildName is already being built, or when it cannot be afforded.
	/// </summary>
	void BuildICBMs () {
		if (Random.Range (0f, 1f) < 0.5f) {
			Buildable icbm = GetNation ().Production.PrefabICBM.GetComponent<Buildable> ();
			if (icbm.Locked) {
				return;
			}
			bool buildICBM = false;
			foreach (GameObject build in GetNation().Production.CurrentlyBuilding) {
				if (build.GetComponent<Buildable> ().BuildName == icbm.BuildName) {
					buildICBM = true;
					break;
				}
			}
			if (!buildICBM) {
				if (GetNation ().Production.CanAfford (icbm)) {
					GetNation ().Production.BuildElse (icbm);
				}
			}
		}
	}

	void BuildDivisions () {
		float needed = GetNation ().Industry.GetNeededSuppliesIP ();
		float neededOil = GetNation().Industry.GetNeededOilSuppliesIP ();
		// No new divisions while current upkeep has already reached the ceiling.
		if (needed >= MaxPossibleSupplyIP) {
			return;
		}

		float freeIP = GetFreeIP ();
		// IP and percentage ratio for additional corps
		float freeIPForCorps = 0;
		freeIPForCorps = freeIP * 0.5f;
		if(GetNation().HasGlobalAim<AimMilitaryPower>() && ! GetNation().HasGlobalAim<AimEconomyPower>()) {
			freeIPForCorps = freeIP*0.75f;
		}
		
		if(GetNation().HasGlobalAim<AimEconomyPower>() && ! GetNation().HasGlobalAim<AimMilitaryPower>()) {
			freeIPForCorps = freeIP*0.25f;
		}		
		if(GetNation().HasGlobalAim<AimEconomyPower>() && GetNation().HasGlobalAim<AimMilitaryPower>()) {
			freeIPForCorps = freeIP*0.5f;
		}
		
		List<Division> allDivsN = null;
		List<Division> allDivsO = null;
		
		// Unlocked divisions are split by HardTarget into two candidate lists.
		foreach (GameObject g in GetNation().Production.BuildableDivisions) {
			if (!g.GetComponent<Buildable>().Locked) {
				if (!g.GetComponent<Division>().HardTarget) {
					if (allDivsN == null) {
						allDivsN = new List<Division>();
					}
					allDivsN.Add(g.GetComponent<Division>());
				} else {
					if (allDivsO == null) {
						allDivsO = new List<Division>();
					}
					allDivsO.Add (g.GetComponent<Division>());
				}
			}
		}
		
		// Divisions still queued or waiting to be placed are added here so their upkeep counts
		// against the ceiling before they exist.
		float usedUpSupply = 0f;
		float usedUpOilSupply = 0f;
		foreach (GameObject g in GetNation().Production.CurrentlyBuilding) {
			if (g.GetComponent<Division>() != null) {
				usedUpSupply += g.GetComponent<Division>().SupplyUsage;
				if (g.GetComponent<Division>().UsesOil) {
					usedUpOilSupply += g.GetComponent<Division>().SupplyUsage;
				}
			}
		}
		foreach (GameObject g in GetNation().Production.PlacableDivisions) {
			usedUpSupply += g.GetComponent<Division>().SupplyUsage;
			if (g.GetComponent<Division>().UsesOil) {
				usedUpOilSupply += g.GetComponent<Division>().SupplyUsage;
			}
		}
		List<Division> divisions = null;
		// Each pass builds at most one division. The loop ends when the budget or supply headroom
		// runs out, when nothing can be chosen, or when the choice is unaffordable.
		while (freeIPForCorps > 0 && needed + usedUpSupply < MaxPossibleSupplyIP) {
			divisions = allDivsN;
			if(GetMainAI().Char_ArmyType_Infanterist && ! GetMainAI().Char_ArmyType_Motorized) {
				divisions = allDivsN;
			}
			// HardTarget divisions are only considered while there is oil headroom: a 75% chance
			// for a motorized-only character, 33% when neither character flag is set.
			if(neededOil + usedUpOilSupply < MaxPossibleOilSupplyIP) {
				if(GetMainAI().Char_ArmyType_Motorized && ! GetMainAI().Char_ArmyType_Infanterist) {
					if(Random.Range(0f,1f) <= 0.75f) {
						divisions = allDivsO;
					} else {
						divisions = allDivsN;
					}
				}
				if(! GetMainAI().Char_ArmyType_Motorized && ! GetMainAI().Char_ArmyType_Infanterist) {
					if(Random.Range(0f,1f) <= 0.33f) {
						divisions = allDivsO;
					} else {
						divisions = allDivsN;
					}
				}
			}
			
			
			if (divisions == null || divisions.Count == 0) {
				break;
			}
			
			List<Division> divisionsN = new List<Division>();
			// A copy is filtered so that allDivsN and allDivsO stay intact for the next pass.
			divisions = new List<Division>(divisions);
			foreach (Division d in new List<Division>(divisions)) {
				if (d.AI_Standard_Div) {
					divisionsN.Add(d);
					divisions.Remove(d);
				}
				if (d.AI_Never_Build) {
					divisions.Remove (d);
				}
			}
			Division buildDiv = null;
			// AI_Standard_Div entries are preferred with a 75% chance, and each list serves as a
			// fallback for the other.
			if(Random.Range(0f, 1f)<0.75f && (divisionsN).Count > 0) {
				buildDiv = divisionsN[Random.Range(0, divisionsN.Count)];
			} else if(divisions.Count > 0) {
				buildDiv = divisions[Random.Range(0, divisions.Count)];
			} else if(divisionsN.Count>0) {
				buildDiv = divisionsN[Random.Range(0, divisionsN.Count)];
			}
			
			if (buildDiv != null) {
				if (GetNation().Production.CanAfford(buildDiv.GetComponent<Buildable>())) {
					GetNation().Production.BuildDivision(buildDiv);
					usedUpSupply += buildDiv.SupplyUsage;
					if (buildDiv.UsesOil) {
						usedUpOilSupply += buildDiv.SupplyUsage;
					}



					// The budget is reduced by the per-round cost. Example: 30 IP with a cost of
					// 12 allows three builds (30, 18, 6, then -6).
					freeIPForCorps -= buildDiv.GetComponent<Buildable>().CostsIndustryPerRound;
				} else {
					break;
				}
			} else {
				break;
			}
		}
	}

	/// <summary>
	/// Free IP is the stock minus next round's supply IP from AIIndustry and minus the IP needed
	/// for current production. It can be negative.
	/// </summary>
	float GetFreeIP () {
		Resource ip = GetNation ().ResourceIndustry.GetComponent<Resource> ();
		AIIndustry indAI = GetComponent<AIIndustry> ();
		float freeIP = ip.Amount - indAI.GetNextSuppliesIP ();
		
		freeIP -= GetNation ().Industry.GetNeededProductionIP ();
		return freeIP;
	}
	void BuildEnhancements () {
		List<Province> prov = null;
		float ip = GetFreeIP ();
		if (ip > 0) {
			prov = WorldController.Instance.GetOwnedAndControlledProvinces (GetNation ());
		}
		// Because of short-circuiting, prov is only read when it was fetched.
		if (ip > 0 && prov.Count > 0) {
			List<Province> controlledBorderProvince_Internal = GetMainAI ().GetControlledBorderProvinces_Internal (false);
			while (ip > 0) {
				// Interior provinces draw r from 0 to 2, so a fortress (r 3) can only be picked on
				// border provinces.
				int randType = 3;
				Province p = prov [Random.Range (0, prov.Count)];
				if(controlledBorderProvince_Internal.Contains(p)) {
					randType = 4;
				}

				int r = Random.Range (0, randType);
				if (p.EnhancementCS.Level < p.EnhancementCS.MaxLevel && r == 0 && GetNation().Production.CanAfford(p.EnhancementCS.GetComponent<Buildable>())) {
					GetNation().Production.BuildEnhancement(p.EnhancementCS);
					ip -= p.EnhancementCS.GetComponent<Buildable>().CostsIndustryPerRound;
				} else if (p.EnhancementIndustry.Level < p.EnhancementIndustry.MaxLevel && r == 1 && GetNation().Production.CanAfford(p.EnhancementIndustry.GetComponent<Buildable>())) {
					GetNation().Production.BuildEnhancement(p.EnhancementIndustry);
					ip -= p.EnhancementIndustry.GetComponent<Buildable>().CostsIndustryPerRound;
				} else if (p.EnhancementMaterial.Level < p.EnhancementMaterial.MaxLevel && r == 2 && GetNation().Production.CanAfford(p.EnhancementMaterial.GetComponent<Buildable>())) {
					GetNation().Production.BuildEnhancement(p.EnhancementMaterial);
					ip -= p.EnhancementMaterial.GetComponent<Buildable>().CostsIndustryPerRound;
				} else if (p.EnhancementFortress.Level < p.EnhancementFortress.MaxLevel && r == 3 && GetNation().Production.CanAfford(p.EnhancementFortress.GetComponent<Buildable>())) {
					GetNation().Production.BuildEnhancement(p.EnhancementFortress);
					ip -= p.EnhancementFortress.GetComponent<Buildable>().CostsIndustryPerRound;
				} else {
					break;
				}

			}
		}
	}

	/// <summary>
	/// Always sets the countdown to 2, so a corps marked again starts over. Marked in round N, it
	/// reaches 1 in N+1 and 0 in N+2, when SuspendCorps acts if it was not marked again.
	/// </summary>
	void MarkDivForSuspension (Division div) {
		if (!DivsToSuspend.ContainsKey (div.GetCorps ())) {
			DivsToSuspend.Add (div.GetCorps (), 2);
		} else {
			DivsToSuspend [div.GetCorps ()] = 2;
		}
	}

	void SuspendCorps () {
		// Iterates over a copy because entries are removed inside the loop.
		foreach (Corps c in new List<Corps>(DivsToSuspend.Keys)) {
			if (DivsToSuspend.ContainsKey(c)) {
				if (DivsToSuspend[c] <= 0) {
					if (c != null && !c.IsInBattle()) {
						MilitaryController.Instance.SuspendCorps(c);
					}
					// The entry is dropped even if the corps was in battle and so not suspended.
					DivsToSuspend.Remove(c);
				}
			}
		}
	}
}
