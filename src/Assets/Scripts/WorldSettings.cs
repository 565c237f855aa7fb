/*
 * Holds scene-configured tuning values for costs, manpower, organisation regeneration, diplomacy
 * locks, AI limits, starting resources and game-mode flags, all reachable through the static
 * Instance.
 */
using UnityEngine;

public class WorldSettings : MonoBehaviour {

	public static WorldSettings Instance;
	
	public float CostsCivilEcoMetalPerIP;
	public float CostsCivilEcoMatPerIP;
	public float CostsSuppliesMetalPerIP;
	public float CostsSuppliesMatPerIP;
	public float CostsSuppliesOilPerIP;
	public float MoneyPerCivilEcoIP;
	
	public float ManpowerRatePerCS;
	public float ManpowerRatePerProvince;
	public float OrgRegenerationPerRound;
	
	public float CivilEcoRequiredPerProvince;
	public float CivilEcoRequiredPerCS;
	
	public int LockForDiplomaticActions;
	
	public int AI_MaxLocalAims;
	
	public int StartMetalPerIncome;
	public int StartOilPerIncome;
	public int StartMaterialPerIncome;
	public int StartMoneyPerProvince;
	
	public bool FogOfWar;
	public bool AI_Enabled;
	public bool Demo_Mode;
	
	public bool Debug_Mode;
		
	// Use this for initialization
	void Awake () {
		// Assigned in Awake, so Instance stays null for any script that reads it before this
		// object wakes.
		Instance = this;
	}
		
}
