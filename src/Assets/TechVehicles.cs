/*
 * Applies vehicle research to HardTarget divisions. ActivateEffects unlocks buildable divisions
 * whose required vehicle level has been reached, then writes the current Level into the modernizer
 * of the buildable prototypes, the placable prototypes and every existing division of the owner.
 */
using UnityEngine;

public class TechVehicles : Technology
{
	public override void Init()
	{
		// Calls ActivateEffects directly, so the effects of the current Level apply at
		// initialization.
		ActivateEffects();
	}

	public override void ActivateEffects()
	{
		base.ActivateEffects();

		foreach (var divisionType in GetOwner().Production.BuildableDivisions) {
			Division division = divisionType.GetComponent<Division> ();
			// Only unlocks and never relocks. Example: Level 1 unlocks the HardTarget divisions
			// that require 0 or 1.
			if (division.RequiredVehTechLvl <= Level && division.HardTarget) {
				division.GetComponent<Buildable> ().Locked = false;
			}
		}

		foreach (var divisionType in GetOwner().Production.BuildableDivisions) {
			Division division = divisionType.GetComponent<Division> ();
			if (division.HardTarget) {
				division.GetComponent<DivisionModernizer> ().CurrentLevel = Level;
				division.GetComponent<DivisionModernizer> ().CalculateFinalValues (false);
			}
		}

		foreach (var divisionType in GetOwner().Production.PlacableDivisions) {
			Division division = divisionType.GetComponent<Division> ();
			if (division.HardTarget) {
				division.GetComponent<DivisionModernizer> ().CurrentLevel = Level;
				division.GetComponent<DivisionModernizer> ().CalculateFinalValues (true);
			}
		}

		foreach (var division in WorldController.Instance.GetDivisionsOf(GetOwner())) {
			if (division.HardTarget) {
				division.GetComponent<DivisionModernizer> ().CurrentLevel = Level;
				division.GetComponent<DivisionModernizer> ().CalculateFinalValues (true);
				// After recalculation, OnEnteringWater is called for divisions whose corps stand
				// on water terrain.
				if (division.GetCorps ().GetPlace ().Terrain.Water) {
					division.GetCorps ().OnEnteringWater ();
				}
			}
		}
	}

	public override string GetDescription()
	{
		string divs = string.Empty;


		foreach (var divisionType in GetOwner().Production.BuildableDivisions) 
		{
			Division division = divisionType.GetComponent<Division> ();
			// Lists only the divisions unlocked by the next level. For example, Level 1 lists
			// those requiring 2; if there are none, only the heading is returned.
			if (division.RequiredVehTechLvl == Level + 1 && division.HardTarget) 
			{
				if (divs != string.Empty) 
				{
					divs += ", ";
				}
				divs += division.DivisionName;
			}
		}
		return "New division(s) available:\n" + divs;
	}
}
