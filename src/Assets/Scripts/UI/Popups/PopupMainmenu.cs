/*
 * Main menu popup: new game and new scenario open the new-game popup, while Continue loads the
 * single savegame at SavegamePath and re-enables the game panels, the camera and the political map
 * view.
 */
using UnityEngine;
using System.IO;

public class PopupMainmenu : PopupGeneral
{

    public GameObject BackgroundPanel;
    public GameObject ContinuePanel;

    void Start()
    {
        this.GetComponent<RectTransform>().offsetMin = new Vector2(0f, 0f);
        this.GetComponent<RectTransform>().offsetMax = new Vector2(0f, 0f);
        // Continue is offered only when the savegame file exists.
        this.ContinuePanel.SetActive(File.Exists(SavegameManager.SavegamePath));
    }

    public void NewGame_Click()
    {
        this.Close();
        Can_Popups_Code.CreatePopupNewGame(false);
    }

    /// <summary>
    /// Same as NewGame_Click, but passes true to the new-game popup.
    /// </summary>
    public void NewScenario_Click()
    {
        this.Close();
        Can_Popups_Code.CreatePopupNewGame(true);
    }

    /// <summary>
    /// Pending requests are cleared before the savegame loads; panels, map mode and camera are
    /// switched on afterwards.
    /// </summary>
    public void Continue_Click()
    {
        this.Close();

        Panel_Requests.Instance.Clear();
        SavegameManager.Instance.LoadSavegame(SavegameManager.SavegamePath);
        Panel_Nation_Code.Instance.gameObject.SetActive(true);
        Panel_Sidemenu_Code.Instance.gameObject.SetActive(true);
        Panel_Mapmode_Code.Instance.gameObject.SetActive(true);
        Can_Game_UI_Code.Instance.PanelRound.SetActive(true);
        Can_Game_UI_Code.Instance.UpdateRoundPanel();

        WorldController.Instance.SwitchMapmode(WorldController.Instance.MapmodePolitical, Player.Instance.Controlling);

        MainCamera.Instance.gameObject.SetActive(true);
        MainCamera.Instance.PointLight.gameObject.SetActive(true);
    }

    public void Exit_Click()
    {
        Application.Quit();
    }
}
