/*
 * Defines four strategic orders. Each one gives its display name, says whether it needs a target,
 * and returns the provinces it aims at for the nation from GetNation.
 */
using UnityEngine;
using System.Collections.Generic;

public class OrderCentralizeTroops : StrategicOrder {
	
	public override string GetName() {
		return "Centralize troops";
	}
	
	public override bool NeedsTarget() {
		return false;
	}
	
	public override List<Province> GetTargetProvinces() {
		List<Province> provinces = new List<Province>();
		
		Province centralProvince = WorldController.Instance.GetCentralProvince(GetNation());
		// Yields an empty list, not a null entry, when no central province is found.
		if (centralProvince != null) {
			provinces.Add(centralProvince);
		}
		
		return provinces;
	}
	
}

public class OrderProtectBeaches : StrategicOrder {
	
	public override string GetName() {
		return "Protect beaches";
	}
	
	public override bool NeedsTarget() {
		return false;
	}
	
	public override List<Province> GetTargetProvinces() {
		List<Province> provinces = new List<Province>();
					
		foreach (Province prov in WorldController.Instance.GetOwnedProvinces_Internal(GetNation())) {
			// Keeps owned beach provinces that this nation also controls, so occupied ones are
			// left out.
			if (prov.IsBeach() && prov.ControlledBy == GetNation()) {
				provinces.Add(prov);
			}
		}
		
		return provinces;
	}
	
}

public class OrderProtectBorders : StrategicOrder {
	
	public override string GetName() {
		return "Protect all borders";
	}
	
	public override bool NeedsTarget() {
		return false;
	}
	
	public override List<Province> GetTargetProvinces() {
		List<Province> provinces = new List<Province>();
		
		foreach (Province prov in GetNation().GetComponent<AIMain>().GetControlledBorderProvinces_Internal(false)) {
			// Of the controlled border provinces, only those the nation also owns are kept, which
			// drops foreign land it occupies.
			if (prov.OwnedBy == GetNation()) {
				provinces.Add(prov);
			}
		}
		
		return provinces;
	}
	
}

public class OrderProtectBordersTo : StrategicOrder {
	
	public override string GetName() {
		return "Protect borders to ...";
	}
	
	public override bool NeedsTarget() {
		return true;
	}
	
	public override List<Province> GetTargetProvinces() {
		// Depends on Target being set on the order, which NeedsTarget returning true signals to
		// callers.
		return GetNation().GetComponent<AIMain>().GetOwnedBorderProvincesTo(Target, false);
	}
}
