/*
 * Lists the enhancements of one province and, for the selected enhancement, shows its costs,
 * coloured by whether the owning nation can pay them. The build button is enabled only when the
 * enhancement is affordable and its level, plus the levels already queued, is below the maximum.
 * Show must run first because it stores the province that the other methods read. Only one entry
 * is selected at a time, tracked in each entry's Selected flag.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PopupEnhancements : PopupGeneral {

	public GameObject PrefabEnhancementEntry;
	public GameObject EntryList;
	public static PopupEnhancements Instance;

	public Button BtnBuild;

	/// <summary>
	/// Kept separately from the children of EntryList; Show destroys those children and clears this
	/// list together.
	/// </summary>
	List<EnhancementEntry> Entries;

	[Header("PopupObject information")]
	public Text TextObject;
	public Text CostsMetal;
	public Text CostsOil;
	public Text CostsMaterial;
	public Text CostsMoney;
	public Text CostsIndustry;
	public Text CostsTime;
	Province province;

	//Functions-------------------------------------------|

	void Awake(){
		Entries = new List<EnhancementEntry> ();
		Instance = this;
	}

	public void Show (Province province){
		this.province = province;

		//Cleanup old popups
		foreach (Transform child in EntryList.transform) {
			Destroy (child.gameObject);
		}

		//Prepare and add all buildings
		Entries.Clear ();
		foreach (ProvinceEnhancement enh in province.GetEnhancements()) {
			GameObject entryObject = Instantiate (PrefabEnhancementEntry);
			entryObject.transform.SetParent (EntryList.transform);
			entryObject.transform.localScale = Vector3.one;

			EnhancementEntry entry = entryObject.GetComponent<EnhancementEntry> ();
			entry.LinkedEnhancement = enh;
			entry.UpdateData ();
			// Every entry starts unselected, which is why Show clears the cost texts and hides the
			// build button.
			entry.Selected = false;

			Entries.Add (entry);
		}
		ShowTexts (null);

		//Deactivate Build-Button
		BtnBuild.gameObject.SetActive (false);
	}

	/// <summary>
	/// With null, all cost texts are hidden. Otherwise only the nonzero costs are shown, all in
	/// green, and when the nation cannot afford the enhancement each resource it lacks turns red.
	/// The build time is never coloured red.
	/// </summary>
	void ShowTexts(EnhancementEntry entry){
		CostsMetal.gameObject.SetActive (entry != null);
		CostsOil.gameObject.SetActive (entry != null);
		CostsMaterial.gameObject.SetActive (entry != null);
		CostsMoney.gameObject.SetActive (entry != null);
		CostsIndustry.gameObject.SetActive (entry != null);
		CostsTime.gameObject.SetActive (entry != null);
		
		if (entry != null) {
			Buildable build = entry.LinkedEnhancement.GetComponent<Buildable> ();
			CostsMetal.gameObject.SetActive (build.CostsMetal != 0);
			CostsOil.gameObject.SetActive (build.CostsOil != 0);
			CostsMaterial.gameObject.SetActive (build.CostsMaterial != 0);
			CostsMoney.gameObject.SetActive (build.CostsMoney != 0);
			CostsIndustry.gameObject.SetActive (build.CostsIndustryPerRound != 0);
			CostsTime.gameObject.SetActive (build.RoundsToBuild != 0);
			
			TextObject.text = entry.LinkedEnhancement.Title + "\n" + build.Information;
			CostsMetal.text = build.CostsMetal.ToString("0.00");
			CostsOil.text = build.CostsOil.ToString("0.00");
			CostsMaterial.text = build.CostsMaterial.ToString("0.00");
			CostsMoney.text = build.CostsMoney.ToString("0.00");
			CostsIndustry.text = build.CostsIndustryPerRound.ToString("0.00");
			CostsTime.text = build.RoundsToBuild.ToString("0");
			
			CostsMetal.color = Color.green;
			CostsOil.color = Color.green;
			CostsMaterial.color = Color.green;
			CostsMoney.color = Color.green;
			CostsIndustry.color = Color.green;
			CostsTime.color = Color.green;
			
			// For example, a cost of 30 metal against a stock of 20 turns the metal cost red;
			// resources that are covered stay green.
			if (!province.OwnedBy.Production.CanAfford (build)) {
				if (province.OwnedBy.ResourceMetal.GetComponent<Resource> ().Amount < entry.LinkedEnhancement.GetComponent<Buildable>().CostsMetal) {
					CostsMetal.color = Color.red;
				}
				
				if (province.OwnedBy.ResourceOil.GetComponent<Resource> ().Amount < entry.LinkedEnhancement.GetComponent<Buildable>().CostsOil) {
					CostsOil.color = Color.red;
				}
				
				if (province.OwnedBy.ResourceMaterial.GetComponent<Resource> ().Amount < entry.LinkedEnhancement.GetComponent<Buildable>().CostsMaterial) {
					CostsMaterial.color = Color.red;
				}
				
				if (province.OwnedBy.ResourceMoney.GetComponent<Resource> ().Amount < entry.LinkedEnhancement.GetComponent<Buildable>().CostsMoney) {
					CostsMoney.color = Color.red;
				}
				
				if (province.OwnedBy.ResourceIndustry.GetComponent<Resource> ().Amount < entry.LinkedEnhancement.GetComponent<Buildable>().CostsIndustryPerRound) {
					CostsIndustry.color = Color.red;
				}
			}
		} else {
			TextObject.text = string.Empty;
		}

	}

	public void Entry_Click(EnhancementEntry entry){
		// Clicking the selected entry deselects it and hides the build button; selecting an entry
		// deselects all the others.
		entry.Selected = !entry.Selected;
		BtnBuild.gameObject.SetActive (entry.Selected);
		if (entry.Selected) {
			foreach (EnhancementEntry current in Entries) {
				if (entry != current) { //Other entries get deselected
					current.Selected = false;
				}
			}
		}
		ShowTexts (GetSelectedEntry ());

		if (GetSelectedEntry () != null) {
			//Check if we have enough resources to buy this enhancement
			if (province.OwnedBy.Production.CanAfford (GetSelectedEntry ().LinkedEnhancement.GetComponent<Buildable> ())) {
				BtnBuild.interactable = true;
				BtnBuild.transform.FindChild ("Text").GetComponent<Text> ().color = Color.white;
				BtnBuild.transform.FindChild ("Text").GetComponent<Text> ().text = "Build";
			} else {
				BtnBuild.interactable = false;
				BtnBuild.transform.FindChild ("Text").GetComponent<Text> ().color = Color.black;
				BtnBuild.transform.FindChild ("Text").GetComponent<Text> ().text = "Not enough resources";
			}

			//Check if we can build more levels of this
			int buildingsAlready = 0;
			// Counts the queued builds in the owning nation's production that are enhancements
			// linked to this same enhancement.
			foreach (GameObject building in GetSelectedEntry().LinkedEnhancement.GetProvince().OwnedBy.Production.CurrentlyBuilding) {
				if (building.GetComponent<ProvinceEnhancement>() != null) { //Is an enhancement
					if (GetSelectedEntry ().LinkedEnhancement == building.GetComponent<Buildable> ().LinkedEnhancement) { //Already building a level of this type
						buildingsAlready += 1;
					}
				}
			}
			// Queued builds count toward the limit. With Level 2, one level queued and MaxLevel 3,
			// the sum 3 reaches the maximum and building is blocked.
			if (GetSelectedEntry ().LinkedEnhancement.Level + buildingsAlready >= GetSelectedEntry ().LinkedEnhancement.MaxLevel) { //Max level reached
				BtnBuild.interactable = false;
				BtnBuild.transform.FindChild ("Text").GetComponent<Text> ().color = Color.black;
				BtnBuild.transform.FindChild ("Text").GetComponent<Text> ().text = "Max. level reached";
			}
		} else {

		}

	}

	public void Btn_Close_Click(){
		Close ();
	}

	private EnhancementEntry GetSelectedEntry(){
		foreach (EnhancementEntry entry in Entries) {
			if (entry.Selected) {
				return entry;
			}
		}
		return null;
	}

	/// <summary>
	/// Queues the selected enhancement and refreshes its entry.
	/// </summary>
	public void Btn_Build_Click(){
		EnhancementEntry sel = GetSelectedEntry ();

		if (sel != null) {
			province.OwnedBy.Production.BuildEnhancement (sel.LinkedEnhancement);
			sel.UpdateData ();
			// Selected is cleared so that Entry_Click toggles it back on, which keeps the entry
			// selected and recomputes the button for the new queue, where the max level may now be
			// reached.
			sel.Selected = false;
			Entry_Click (sel);
			//UI updaten wegen ressourcen
			Player.Instance.Controlling.UpdateNationalResources();
			Panel_Nation_Code.Instance.Show (Player.Instance.Controlling);
		}
	}
}
