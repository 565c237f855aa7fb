/*
 * Singleton that puts the game into the main-menu state: caps the frame rate, hides in-game panels
 * and opens the main-menu popup. GoBackToMainMenu repeats this after closing popups and destroying
 * the world.
 */
using System.Collections.Generic;
using UnityEngine;

public class Loader : MonoBehaviour {
	public static Loader Instance;

	public GameObject GameWorldPrefab;

	public Camera MainCameraObj;
	public Camera PreviewCameraObj;


	void Awake(){
		Instance = this;
	}

	// Use this for initialization
	void Start () {
		Application.targetFrameRate = 30;

		Panel_Nation_Code.Instance.gameObject.SetActive(false);
		Panel_Sidemenu_Code.Instance.gameObject.SetActive(false);
		Panel_Mapmode_Code.Instance.gameObject.SetActive(false);

		Can_Game_UI_Code.Instance.PanelRound.SetActive(false);

		Can_Popups_Code.CreatePopupMainmenu();

		MainCameraObj = MainCamera.CameraInstance;
		PreviewCameraObj = PreviewCamera.CameraInstance;
	}

	public void GoBackToMainMenu() {
		// Close All Popups.
		foreach (PopupGeneral popup in new List<PopupGeneral>(Can_Popups_Code.Instance.ActivePopups))
			popup.Close();

		// Null when no game world is loaded.
		if (WorldController.Instance != null) {
			Destroy(WorldController.Instance.gameObject);
		}

		Panel_Nation_Code.Instance.gameObject.SetActive(false);
		Panel_Sidemenu_Code.Instance.gameObject.SetActive(false);
		Panel_Mapmode_Code.Instance.gameObject.SetActive(false);

		Can_Game_UI_Code.Instance.PanelRound.SetActive(false);

		PreviewCamera.Instance.gameObject.SetActive(false);

		Can_Popups_Code.CreatePopupMainmenu();
	}
}
