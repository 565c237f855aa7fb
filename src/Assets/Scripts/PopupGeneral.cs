using UnityEngine;

/// <summary>
/// Base for popups. A fullscreen popup hides the world every frame; Escape closes only the five
/// listed popup types.
/// </summary>
public class PopupGeneral : MonoBehaviour {


	public bool Hidden;
	public bool FullscreenPopup;
	public bool Blocking;

	/// <summary>
	/// Overrides must call this to keep the world hidden and to keep Escape handling.
	/// </summary>
	public virtual void Update(){
		//Deaktivieren des gesamten backgrounds wenn ein FULLSCREEN popup geöffnet (= nichts unter dem popup)
		if (FullscreenPopup) {
			if (WorldController.Instance != null) {
					if (WorldController.Instance.gameObject.activeSelf) {
							WorldController.Instance.gameObject.SetActive (false);
					}
			}
		}

		// Wenn ESC gedrückt wird, das Fullscreen-Popup schließen
		bool diplomacy = this is PopupDiplomacy;
		bool industry = this is PopupIndustry;
		bool market = this is PopupMarket;
		bool production = this is PopupProduction;
		bool research = this is PopupResearch;

		if (FullscreenPopup && Input.GetKey (KeyCode.Escape)) {
			if (diplomacy || industry || market || production || research) {
				//Show world again (if it's still there)
				if (WorldController.Instance != null) {
					if (!WorldController.Instance.gameObject.activeSelf) {
						WorldController.Instance.gameObject.SetActive (true);
					}
					WorldController.Instance.UpdateCurrentMapmode(Player.Instance.Controlling);
				}
				
				//Reactivate UI
				if (!Can_Game_UI_Code.Instance.gameObject.activeSelf) {
					Can_Game_UI_Code.Instance.gameObject.SetActive (true);
				}
				
				//Deaktiviere das nationenmenu da das existiert bei esc (ist ein overlay)
				if (Panel_Controlmenu.Instance.gameObject.activeSelf) {
					Panel_Controlmenu.Instance.gameObject.SetActive (false);
				}
				
				Player.Instance.Controlling.UpdateNationalResources ();
				Panel_Nation_Code.Instance.Show (Player.Instance.Controlling);
				Close ();
			}
		}
	}

	/// <summary>
	/// Fullscreen popups restore the world and UI first; then the popup leaves ActivePopups and is
	/// destroyed.
	/// </summary>
	public void Close(){
		if (FullscreenPopup) {
			if (WorldController.Instance != null) {
				WorldController.Instance.gameObject.SetActive (true);
			}
			Can_Game_UI_Code.ActivateEverything ();
		}

		Can_Popups_Code.Instance.ActivePopups.Remove (this);
		Destroy (gameObject);
	}
}
