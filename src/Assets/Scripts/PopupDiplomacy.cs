/*
 * Runs the diplomacy screen. It builds a nation list sorted by the player's relation to each
 * nation, lists the selected nation's contracts and pending offers, and shows only the offer
 * buttons whose contract prefab reports CanBeSent. The current selection is stored only in the
 * Selected flags of the NationListEntry objects, and GetSelectedNation reads it back from there.
 * Because of this, UpdateContracts, UpdateSelectedNationPanel and UpdateActionButtons only give
 * correct results after UpdateNationList has run. Each offer button opens a yes/no popup. On Yes
 * it sends the contract through the controlling nation's Diplomacy, then rebuilds the contract
 * list and the buttons.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PopupDiplomacy : PopupGeneral {

	/// <summary>
	/// Assigned in Awake and used by other code to reach the popup; if several instances wake, the
	/// last one wins.
	/// </summary>
	public static PopupDiplomacy Instance;

	//Variables-----------------------------------------------------|

	public Color TxtColorRed;
	public Color TxtColorGreen;

	/// <summary>
	/// UpdateActionButtons hides the parent object of every button in this list before it
	/// re-enables the allowed ones, so a button left out of this list keeps whatever visibility it
	/// had.
	/// </summary>
	public List<Button> ContractButtons;

	public Button BtnContractWar;
	public Button BtnContractAlliance;
	public Button BtnInviteToAlliance;
	public Button BtnContractTradeEmbargo;
	public Button BtnContractNonAggression;
	public Button BtnContractWarning;
	public Button BtnContractGift;
	public Button BtnContractPeace;
	public GameObject ButtonList;
	public Text TxtWarningForLock;

	//Nation list
	public GameObject PrefabNationListEntry;
	public GameObject NationList;
	public List<NationListEntry> NationListEntries;

	public GameObject ContractList;
	public GameObject PrefabContractListEntry;
	public List<ContractListEntry> ContractListEntries;

	public Image SelectedNationFlag;
	public Text SelectedNationAggro;
	public Text SelectedNationOurRelation;

	public Toggle ToggleAutoAcceptNAP;

	public GameObject PanelSeparator;
	public GameObject PanelAutoAccept;
	//Functions-----------------------------------------------------|

	void Awake () {
		// Created in Awake rather than in Show, so that ClearAll in the first Show has valid empty
		// lists to iterate.
		NationListEntries = new List<NationListEntry> ();
		ContractListEntries = new List<ContractListEntry> ();
		Instance = this;
	}

	/// <summary>
	/// The order matters: old entries are destroyed, the nation list is rebuilt with its Selected
	/// flags, and only then are the contract list and selected-nation panel filled, since both read
	/// the selection back from those flags.
	/// </summary>
	public void Show(Nation preselected){
		Can_Game_UI_Code.OnlyShowNationPanel ();
		ClearAll ();
		// With a null preselected nation, no entry is marked selected, so UpdateActionButtons
		// finds no selection and leaves every contract button hidden.
		UpdateNationList (preselected);

		if (preselected != null) {
			UpdateContracts (preselected);
			UpdateSelectedNationPanel ();
		}
			
		UpdateActionButtons ();
	}

	/// <summary>
	/// Rebuilds the contract list from three sources: the nation's current contracts, the player's
	/// outgoing offers and invitations (only when the player's own nation is shown), and incoming
	/// offers on the shown nation that the player sent. Both kinds of offer are marked Pending, so
	/// Contract_Click ignores them.
	/// </summary>
	public void UpdateContracts(Nation nation){
		ClearActiveContractList ();

		foreach (ContractGeneral contract in nation.Diplomacy.GetCurrentContracts_Internal()) {

			// A contract with a single member is skipped, so only contracts that already involve
			// two or more nations appear.
			if (contract.Members.Count > 1) { //If list entry is an offer to the player, don't show it.
				GameObject entry = Instantiate (PrefabContractListEntry);
				// After reparenting under the UI list, the scale is reset to one so the entry is
				// not shown resized by the parent's transform.
				entry.transform.SetParent (ContractList.transform);
				entry.transform.localScale = Vector3.one;
				entry.GetComponent<ContractListEntry> ().Contract = contract;
				entry.GetComponent<ContractListEntry> ().CreateFlagSymbols (nation, contract.Members.ToArray ());
				ContractListEntries.Add (entry.GetComponent<ContractListEntry> ());
			}
		}

		//Show outgoing offers
		if (nation == Player.Instance.Controlling) {
			// Outgoing messages hold no live contract members, so the flags are drawn from the
			// message's sender and receiver instead.
			foreach (DiplomaticMessage message in nation.Diplomacy.OutgoingMessages) {
				if (message.IsOffer || message.IsInvitation) {
					GameObject entry = Instantiate (PrefabContractListEntry);
					entry.transform.SetParent (ContractList.transform);
					entry.transform.localScale = Vector3.one;
					entry.GetComponent<ContractListEntry> ().Contract = message.RelatedContract;
					entry.GetComponent<ContractListEntry> ().CreateFlagSymbols (nation, new Nation[]{ message.Sender, message.Receiver });
					entry.GetComponent<ContractListEntry> ().Pending = true;
					ContractListEntries.Add (entry.GetComponent<ContractListEntry> ());
				}
			}
		}

		//Show incoming offers
		foreach (DiplomaticMessage message in nation.Diplomacy.IncomingMessages) {
			if (message.IsOffer || message.IsInvitation) {
				// When another nation is shown, this lists the player's own offers to that nation
				// as pending entries, as seen from the receiver's side.
				if (message.Sender == Player.Instance.Controlling) {
					GameObject entry = Instantiate (PrefabContractListEntry);
					entry.transform.SetParent (ContractList.transform);
					entry.transform.localScale = Vector3.one;
					entry.GetComponent<ContractListEntry> ().Contract = message.RelatedContract;
					entry.GetComponent<ContractListEntry> ().CreateFlagSymbols (nation, new Nation[]{ message.Sender, message.Receiver });
					entry.GetComponent<ContractListEntry> ().Pending = true;
					ContractListEntries.Add (entry.GetComponent<ContractListEntry> ());
				}
			}
		}
	}

	/// <summary>
	/// Bubble sort in descending order of the controlling nation's relation to each nation. For
	/// example, relations 10, 50, -20 end up as 50, 10, -20. Because the comparison is strict,
	/// nations with equal relation keep their list order. Each pass calls GetRelation twice per
	/// adjacent pair, so the cost grows with the square of the nation count.
	/// </summary>
	void UpdateNationList(Nation preselected){
		Nation[] allNations = WorldController.Instance.Nations.ToArray ();

		//Sortieren nach Beziehungswert
		for (int i = 0; i < allNations.Length ; i++) {
			// The upper bound of Length-1 keeps allNations[u+1] inside the array; the outer loop
			// only repeats the passes until the order settles.
			for (int u = 0; u < allNations.Length - 1; u++) { // length-1 prevents out-of-bounds
				float relationA = RelationController.Instance.GetRelation (Player.Instance.Controlling, allNations [u]);
				float relationB = RelationController.Instance.GetRelation (Player.Instance.Controlling, allNations [u+1]);

				if (relationB > relationA) { //switch positions of allNations[u] and allNations[u+1]
					Nation tempNation = allNations [u];
					allNations [u] = allNations [u + 1];
					allNations [u + 1] = tempNation;
				}
			}
		}

		//NationList
		foreach (Nation nation in allNations) {
			GameObject entry = Instantiate (PrefabNationListEntry);
			entry.transform.SetParent (NationList.transform);
			entry.transform.localScale = Vector3.one;
			entry.GetComponent<NationListEntry> ().Nation = nation;
			NationListEntries.Add (entry.GetComponent<NationListEntry> ());

			// Marks the entry for the preselected nation so GetSelectedNation returns it later;
			// the controlling nation is also in this list and can be selected.
			if (entry.GetComponent<NationListEntry> ().Nation == preselected) {
				entry.GetComponent<NationListEntry> ().Selected = true;
			}
		}
	}

	/// <summary>
	/// Returns the first entry flagged Selected, or null when none is; the click handlers keep at
	/// most one entry selected.
	/// </summary>
	public Nation GetSelectedNation(){
		foreach (NationListEntry entry in NationListEntries) {
			if (entry.Selected) {
				return entry.Nation;
			}
		}
		return null;
	}

	void ClearAll(){
		ClearNationList ();
		ClearActiveContractList ();
	}

	void ClearNationList(){
		foreach (NationListEntry entry in NationListEntries) {
			// Unity destroys these objects at the end of the frame, but the list is cleared at
			// once so the rebuild that follows only tracks the new entries.
			Destroy (entry.gameObject);
		}
		NationListEntries.Clear();
	}

	void ClearActiveContractList(){
		foreach (ContractListEntry entry in ContractListEntries) {
			Destroy (entry.gameObject);
		}
		ContractListEntries.Clear();
	}

	//Click-Functions-----------------------------------------------------|
	public void Contract_Click(ContractListEntry sender){
		// A non-pending entry works like a radio button: clicking it toggles it, clears every
		// other contract entry, and shows or hides the details panel to match.
		if (!sender.Pending) { //Pending means: An offer, awaiting to be accepted or declined. These offers cannot be viewed, only accepted or declined.
			sender.Selected = !sender.Selected;
			foreach (ContractListEntry entry in ContractListEntries) {
				if (entry != sender) {
					entry.Selected = false;
				}
			}
			if (sender.Selected) {
				Panel_Contract_Details.Instance.Show (sender.Contract);
			} else {
				Panel_Contract_Details.Instance.Hide ();
			}
		}
	}

	/// <summary>
	/// Hides the details panel along with the highlights, so no contract from the previously
	/// selected nation stays on display.
	/// </summary>
	void DeselectAllContracts (){
		foreach (ContractListEntry entry in ContractListEntries) {
			entry.Selected = false;
		}
		Panel_Contract_Details.Instance.Hide ();
	}

	public void Nation_Click (NationListEntry sender){
		// Contracts are deselected first, because the contract list is about to be replaced with
		// the new nation's contracts.
		DeselectAllContracts ();

		// Clicking the selected nation again deselects it. The contract list is then emptied, the
		// selected-nation panel is hidden and every offer button is hidden.
		sender.Selected = !sender.Selected;
		//Highlight on/off
		if (sender.Selected) {
			foreach (NationListEntry entry in NationListEntries) {
				if (entry != sender) {
					entry.Selected = false;
				}
			}
			UpdateContracts (sender.Nation);
		} else {
			ClearActiveContractList ();
		}
		UpdateSelectedNationPanel ();
		UpdateActionButtons ();
	}


	/// <summary>
	/// Builds the confirmation text from the prefab's MessageForPopup. A positive Duration is
	/// appended rounded to whole rounds, for example 5 gives " (Lasts 5 rounds)". The popup is
	/// returned so the caller can attach YesClicked.
	/// </summary>
	PopupYesNo ShowYesNoForNewContract(GameObject contractPrefab){
		string message = contractPrefab.GetComponent<ContractGeneral>().MessageForPopup;
		if (contractPrefab.GetComponent<ContractGeneral> ().Duration > 0) {
			message += " (Lasts " + contractPrefab.GetComponent<ContractGeneral> ().Duration.ToString ("0") + " rounds)";
		}

		return Can_Popups_Code.CreatePopupYesNo ("Offer diplomatic contract", "This contract will have the following impact: \n" + message + "\n Send this offer to them?");
	}

	#region Buttons

	public void BtnContractWar_Click(){
		// GetSelectedNation is evaluated when Yes is clicked, not when the popup opens, so the
		// offer goes to whichever nation is selected at that moment.
		ShowYesNoForNewContract (WorldController.Instance.PrefabContractWar).YesClicked = delegate {
			Player.Instance.Controlling.Diplomacy.Send (WorldController.Instance.PrefabContractWar, GetSelectedNation ());
			UpdateContracts (GetSelectedNation());
			UpdateActionButtons ();
		};
	}

	public void BtnContractAlliance_Click(){
		ShowYesNoForNewContract (WorldController.Instance.PrefabContractAlliance).YesClicked = delegate {
			Player.Instance.Controlling.Diplomacy.Send (WorldController.Instance.PrefabContractAlliance, GetSelectedNation ());
			UpdateContracts (GetSelectedNation());
			UpdateActionButtons ();
		};
	}

	public void Btn_InviteToAlliance_Click(){
		// The confirmation text comes from the alliance prefab, but the invitation goes into the
		// player's existing alliance. It uses the first active alliance ([0]), and the button is
		// only shown when the player has an active alliance.
		ShowYesNoForNewContract (WorldController.Instance.PrefabContractAlliance).YesClicked = delegate {
			Nation player = Player.Instance.Controlling;
			ContractAlliance alliance = player.Diplomacy.GetActiveContracts<ContractAlliance>() [0];
			player.Diplomacy.Invite (alliance.gameObject, GetSelectedNation ());
			UpdateContracts (GetSelectedNation());
			UpdateActionButtons ();
		};
	}

	public void BtnContractTradeEmbargo_Click(){
		ShowYesNoForNewContract (WorldController.Instance.PrefabContractTradeEmbargo).YesClicked = delegate {
			Player.Instance.Controlling.Diplomacy.Send (WorldController.Instance.PrefabContractTradeEmbargo, GetSelectedNation ());
			UpdateContracts (GetSelectedNation());
			UpdateActionButtons ();
		};
	}

	public void BtnContractNonAggression_Click(){
		ShowYesNoForNewContract (WorldController.Instance.PrefabContractNonAggression).YesClicked = delegate {
			Player.Instance.Controlling.Diplomacy.Send (WorldController.Instance.PrefabContractNonAggression, GetSelectedNation ());
			UpdateContracts (GetSelectedNation());
			UpdateActionButtons ();
		};
	}

	public void BtnContractWarning_Click(){
		ShowYesNoForNewContract (WorldController.Instance.PrefabContractWarning).YesClicked = delegate {
			Player.Instance.Controlling.Diplomacy.Send (WorldController.Instance.PrefabContractWarning, GetSelectedNation ());
			UpdateContracts (GetSelectedNation());
			UpdateActionButtons ();
		};
	}

	public void BtnContractGift_Click(){
		ShowYesNoForNewContract (WorldController.Instance.PrefabContractGift).YesClicked = delegate {
			Player.Instance.Controlling.Diplomacy.Send (WorldController.Instance.PrefabContractGift, GetSelectedNation ());
			UpdateContracts (GetSelectedNation());
			UpdateActionButtons ();
		};
	}
		
	public void BtnContractPeace_Click(){
		// Peace uses its own popup instead of the yes/no confirmation.
		Can_Popups_Code.CreatePopupPeace (GetSelectedNation ());
	}
	#endregion

	/// <summary>
	/// Hides every contract button, then re-shows each one whose contract prefab allows sending
	/// from the controlling nation to the selected one.
	/// </summary>
	public void UpdateActionButtons(){
		Nation player = Player.Instance.Controlling;

		foreach (Button but in ContractButtons) {
			but.transform.parent.gameObject.SetActive (false);
		}
			
		Nation otherNation = GetSelectedNation ();

		// When nothing or the player's own nation is selected, all buttons stay hidden, and
		// ButtonList and the lock warning keep their previous state.
		if (otherNation != null && otherNation != Player.Instance.Controlling) {

			if(WorldController.Instance.PrefabContractWar.GetComponent<ContractWar>().CanBeSent(player, otherNation)){
				BtnContractWar.transform.parent.gameObject.SetActive (true);
			}

			if(WorldController.Instance.PrefabContractAlliance.GetComponent<ContractAlliance>().CanBeSent(player, otherNation)){
				BtnContractAlliance.transform.parent.gameObject.SetActive (true);
			}

			//Show if you have alliance and nation hasn't, you haven't offered an alliance and haven't declared war on them and you aren't at war with them.
			if(Player.Instance.Controlling.Diplomacy.HasActive<ContractAlliance>() && !otherNation.Diplomacy.HasActive<ContractAlliance>() && !player.Diplomacy.HasSentOffer<ContractAlliance>(otherNation) && !player.Diplomacy.HasSentOffer<ContractWar>(otherNation) && !player.Diplomacy.HasActive<ContractWar>(player, otherNation)){
				BtnInviteToAlliance.transform.parent.gameObject.SetActive (true);
			}

			if(WorldController.Instance.PrefabContractTradeEmbargo.GetComponent<ContractTradeEmbargo>().CanBeSent(player, otherNation)){
				BtnContractTradeEmbargo.transform.parent.gameObject.SetActive (true);

			}

			if(WorldController.Instance.PrefabContractNonAggression.GetComponent<ContractNonAggression>().CanBeSent(player, otherNation)){

				BtnContractNonAggression.transform.parent.gameObject.SetActive (true);

			}

			if(WorldController.Instance.PrefabContractWarning.GetComponent<ContractWarning>().CanBeSent(player, otherNation)){
				BtnContractWarning.transform.parent.gameObject.SetActive (true);
			}

			if(WorldController.Instance.PrefabContractGift.GetComponent<ContractGift>().CanBeSent(player, otherNation)){
				// A gift also needs something to give: the amounts of all tradable resources are
				// summed, and the button stays hidden when the total is 0.
				float resources = 0;
				foreach (Resource ressource in player.GetTradableResources_Internal()) {
					resources += ressource.Amount;
				}

				if (resources > 0) {
					BtnContractGift.transform.parent.gameObject.SetActive (true);
				}
			}

			if(WorldController.Instance.PrefabContractPeace.GetComponent<ContractPeace>().CanBeSent(player, otherNation)){
				BtnContractPeace.transform.parent.gameObject.SetActive (true);
			}

			// While CanOfferSomething is false, the button list and its scrollbar are hidden and
			// the warning shows GetLockDuration rounds. The warning text is set even when the
			// warning is hidden.
			ButtonList.SetActive (player.Diplomacy.CanOfferSomething(otherNation));
			ButtonList.transform.parent.GetComponent<ScrollRect> ().verticalScrollbar.gameObject.SetActive (player.Diplomacy.CanOfferSomething(otherNation));
			TxtWarningForLock.gameObject.SetActive (!player.Diplomacy.CanOfferSomething(otherNation));
			TxtWarningForLock.text = "You have to wait " + player.Diplomacy.GetLockDuration(otherNation) + " rounds until you can do any further diplomatic action with this nation.";
		}
	}

	public void UpdateSelectedNationPanel(){
		Nation nation = GetSelectedNation ();

		if (nation != null) {
			// The flag's grandparent is the whole selected-nation panel, so the panel is shown or
			// hidden through it.
			SelectedNationFlag.transform.parent.parent.gameObject.SetActive (true);
			SelectedNationFlag.sprite = nation.Flag;
			//Is flag software generated or a real picture? If it is a real picture, ignore the nation's color completely!
			if (!nation.HasRealFlag) {
				SelectedNationFlag.color = nation.NationColor;
			} else {
				SelectedNationFlag.color = Color.white;
			}
			SelectedNationAggro.text = "Threat level: " + nation.Diplomacy.Aggressiveness.ToString ("0");
			float relation = RelationController.Instance.GetRelation (Player.Instance.Controlling, nation);
			// The relation is rounded to a whole percent. The colour moves from white toward green
			// or red in proportion: 50 is halfway to green and -25 is a quarter of the way to red.
			// Color.Lerp clamps t to between 0 and 1, so values beyond ±100 stay at full colour.
			SelectedNationOurRelation.text = relation.ToString ("0") + "%";
			if (relation == 0) {
				SelectedNationOurRelation.color = Color.white;
			}
			if (relation > 0) {
				SelectedNationOurRelation.color = Color.Lerp (Color.white, TxtColorGreen, relation/100);
			}
			if (relation < 0) {
				SelectedNationOurRelation.color = Color.Lerp (Color.white, TxtColorRed, relation/-100);
			}

			// Auto-accepting is meaningless toward the player's own nation, so its controls are
			// hidden.
			if (nation == Player.Instance.Controlling) {
				PanelSeparator.SetActive (false);
				PanelAutoAccept.SetActive (false);
			} else {
				PanelSeparator.SetActive (true);
				PanelAutoAccept.SetActive (true);
				// Assigning isOn raises the toggle's onValueChanged event when the value actually
				// changes.
				ToggleAutoAcceptNAP.isOn = Player.Instance.HasContractInAutoAccept (nation, WorldController.Instance.PrefabContractNonAggression.GetComponent<ContractNonAggression> ().ContractName);
			}
		} else {
			SelectedNationFlag.transform.parent.parent.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Auto-accept entries are keyed by the non-aggression prefab's ContractName string together
	/// with the selected nation; nothing happens when no nation is selected.
	/// </summary>
	public void ToggleAutoAcceptNAP_Changed(){
		Nation selectedNation = GetSelectedNation ();
		if (selectedNation != null) {
			string contract = WorldController.Instance.PrefabContractNonAggression.GetComponent<ContractNonAggression> ().ContractName;
			if (ToggleAutoAcceptNAP.isOn) {
				Player.Instance.AddContractToAutoAccept (selectedNation, contract);
			}else {
				Player.Instance.RemoveContractFromAutoAccept (selectedNation, contract);
			}
		}
	}

	/// <summary>
	/// Restores the map mode and the game UI and hides the control menu before the base Close,
	/// which re-enables the world for fullscreen popups and destroys this object.
	/// </summary>
	public void Close_Click(){
		WorldController.Instance.UpdateCurrentMapmode (Player.Instance.Controlling);
		Can_Game_UI_Code.Instance.gameObject.SetActive (true);

		Panel_Controlmenu.Instance.gameObject.SetActive (false);
		Close ();
	}

	public void Help_Click(){
		RectTransform parent = Can_Popups_Code.Instance.GetComponent<RectTransform> ();
		string text = "Diplomacy menu\n";
		text += "\n";
		text += "This menu makes it possible to manage your diplomatic relations with other nations.";
		text += "\n\n";
		text += "You can offer new diplomatic contracts to any nation or check their active contracts.";


		// The tooltip is sized to 70% of the width and 90% of the height of the popup canvas.
		Can_Tooltips.Instance.CreateTooltip(text, parent.rect.width * 0.7f, parent.rect.height * 0.9f, -1, true, 1f);

	}
}
