/*
 * Drives the in-game HUD as a singleton. Each frame it disables the map-mode, nation, province and
 * side-menu buttons while any popup is open, and it shows the take-control button only in debug
 * mode. The button handlers open popups for the controlled nation, switch which nation the player
 * controls, or ask for confirmation through a yes/no popup before quitting or surrendering. The
 * static helpers hide every panel except the nation panel and later restore them. The side menu's
 * earlier state is kept in a static field, so OnlyShowNationPanel must run before
 * ActivateEverything for that state to mean anything.
 */
using UnityEngine;
using UnityEngine.UI;

public class Can_Game_UI_Code : MonoBehaviour
{
    public static Can_Game_UI_Code Instance;

    public GameObject PanelRound;
    public Text Text_Round;

    public Button BtnTakeControl;

    public bool IsZooming;
    bool MouseOnGui = false;

    bool hasPopups = false;

    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        bool activePopups = Can_Popups_Code.HasActivePopups();
        // The turn button is written only when its interactable flag disagrees with the popup
        // state, so it ends up enabled exactly when no popup is active.
        if (Panel_Mapmode_Code.Instance.TurnButton.interactable == activePopups)
        {
            Panel_Mapmode_Code.Instance.TurnButton.interactable = !activePopups;
        }
        // The other buttons are set only when the popup state changes, which is tracked in
        // hasPopups, so other code can change them between transitions without being overwritten
        // every frame.
        if (hasPopups != activePopups)
        {
            hasPopups = activePopups;
            Panel_Mapmode_Code.Instance.PoliticMapButton.interactable = !hasPopups;
            Panel_Mapmode_Code.Instance.ResourcesMapButton.interactable = !hasPopups;
            Panel_Mapmode_Code.Instance.DiplomacyMapButton.interactable = !hasPopups;

            Panel_Nation_Code.Instance.MenuButton.interactable = !hasPopups;
            // Hide menu button if fullscreen popup
            Panel_Nation_Code.Instance.MenuButton.transform.parent.gameObject.SetActive(!Can_Popups_Code.HasActiveFullscreenPopup());

            Panel_Province_Code.Instance.BtnBuildStructure.interactable = !hasPopups;
            Panel_Province_Code.Instance.BtnNation.interactable = !hasPopups;

            // Sidemenu
            Panel_Sidemenu_Code.Instance.BtnViewCorps.interactable = !hasPopups;
            Panel_Sidemenu_Code.Instance.BtnViewProvince.interactable = !hasPopups;

            // Opening a popup also closes the control menu, but closing all popups does not reopen
            // it.
            if (hasPopups)
                Panel_Controlmenu.Instance.gameObject.SetActive(false);
        }

        // Control button
        if (WorldController.Instance != null && WorldController.Instance.gameObject.activeSelf && BtnTakeControl.gameObject.activeSelf != WorldSettings.Instance.Debug_Mode)
            BtnTakeControl.gameObject.SetActive(WorldSettings.Instance.Debug_Mode);
    }

    public void SetMouseOnGui(bool onGui)
    {
        MouseOnGui = onGui;
    }

    public bool IsMouseOnGui()
    {
        return MouseOnGui;
    }

    /// <summary>
    /// Takes control of the owner of the selected, owned province that comes first in the world's
    /// province list; if no province qualifies, nothing changes.
    /// </summary>
    public void Btn_Control_Click()
    {
        WorldController wc = WorldController.Instance;
        if (wc != null)
            foreach (Province prov in wc.Provinces)
                if (prov.Selected && prov.OwnedBy != null)
                {
                    // Release previous control..
                    if (Player.Instance.Controlling != null)
                        Player.Instance.Controlling.SetAI(true);

                    // Take control..
                    Player.Instance.Controlling = prov.OwnedBy;
                    // The previously controlled nation is given back to the AI before AI is
                    // switched off for the new one, so the old nation is not left without a
                    // controller.
                    Player.Instance.Controlling.SetAI(false);
                    prov.OwnedBy.UpdateNationalResources();

                    // Clear focus..
                    Panel_Requests.Instance.Clear();

                    // Adjust GUI..
                    Panel_Nation_Code.Instance.Show(prov.OwnedBy);
                    WorldController.Instance.UpdateCurrentMapmode(prov.OwnedBy);

                    // Stops at the first match, so when several provinces are selected only the
                    // earliest one in Provinces counts.
                    break;
                }
    }

    public void Btn_Menu_Click()
    {
        // The activation or deactivation event is raised before SetActive, so it runs while the
        // panel still has its old visibility.
        bool state = !Panel_Controlmenu.Instance.gameObject.activeSelf;

        if (state)
            Panel_Controlmenu.Instance.Event_Activated();
        else
            Panel_Controlmenu.Instance.Event_Deactivated();

        Panel_Controlmenu.Instance.gameObject.SetActive(state);
    }

    public void Btn_Industry_Click()
    {
        Can_Popups_Code.CreatePopupIndustry(Player.Instance.Controlling);
    }

    public void Btn_Production_Click()
    {
        Can_Popups_Code.CreatePopupProduction(Player.Instance.Controlling);
    }

    public void Btn_Research_Click()
    {
        Can_Popups_Code.CreatePopupResearch(Player.Instance.Controlling);
    }

    public void Btn_Diplomacy_Click()
    {
        Can_Popups_Code.CreatePopupDiplomacy(Player.Instance.Controlling);
    }

    public void Btn_Diplomacy_Click(Nation preselected)
    {
        // Opens diplomacy with a given nation preselected instead of the controlled nation.
        Can_Popups_Code.CreatePopupDiplomacy(preselected);
    }

    public void Btn_Trade_Click()
    {
        Can_Popups_Code.CreatePopupMarket(Player.Instance.Controlling);
    }

    public void Btn_Exit_Click()
    {
        PopupYesNo popup = Can_Popups_Code.CreatePopupYesNo("Save & quit", "Do you really want to quit the current game?\nYour progress will be saved.");
        // Saving happens only on Yes, and before the return to the main menu; No just closes the
        // popup, because NoClicked is left unset here.
        popup.YesClicked = delegate
        {
            SavegameManager.Instance.CreateSavegame(SavegameManager.SavegamePath);
            Loader.Instance.GoBackToMainMenu();
        };
    }

    public void Btn_Stats_Click()
    {
        // With no controlled nation, the first argument is true; either way the popup does not
        // quit when it is closed.
        Can_Popups_Code.CreatePopupStats(Player.Instance.Controlling == null, false);
    }

    public void Btn_Surr_Click()
    {
        PopupYesNo popup = Can_Popups_Code.CreatePopupYesNo("Surrender", "Do you really want to surrender?\nThis will end the current game without any savegame.");
        // Surrender opens the stats popup with its quit flag set, so closing it returns to the
        // main menu, and no savegame is written here.
        popup.YesClicked = delegate
        {
            Can_Popups_Code.CreatePopupStats(true, true);
        };
    }

    public void UpdateRoundPanel()
    {
        Text_Round.text = "Round " + WorldController.Instance.Round;
    }

    public void Btn_Command_Click()
    {
        Can_Popups_Code.CreatePopupCommand();
    }

    #region STATIC

    /// <summary>
    /// Returns true if the Game UI is visible.
    /// </summary>
    public static bool IsActive()
    {
        // Requires Awake to have set Instance. activeInHierarchy is false whenever any parent is
        // inactive, even if this object itself is active.
        return Instance.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Holds the side menu's visibility, captured by OnlyShowNationPanel and restored by
    /// ActivateEverything; it defaults to false, so calling ActivateEverything first leaves the
    /// side menu hidden.
    /// </summary>
    static bool SidemenuWasActive;

    /// <summary>
    /// Only the nation-panel within the topright corner will be shown, everything else will be hidden.
    /// </summary>
    public static void OnlyShowNationPanel()
    {
        // This must be read before the side menu is deactivated on the next line, or it would
        // always be false.
        SidemenuWasActive = Panel_Sidemenu_Code.Instance.gameObject.activeSelf;
        Panel_Sidemenu_Code.Instance.gameObject.SetActive(false);
        Panel_Mapmode_Code.Instance.gameObject.SetActive(false);
        Panel_TopCenter.Instance.gameObject.SetActive(false);

        Panel_Nation_Code.Instance.gameObject.SetActive(true);
    }

    /// <summary>
    /// All GUI(-Panels) will become active again.
    /// </summary>
    public static void ActivateEverything()
    {
        Panel_Sidemenu_Code.Instance.gameObject.SetActive(SidemenuWasActive);
        // Unlike the side menu, these panels are always switched on, whatever state they had
        // before.
        Panel_Mapmode_Code.Instance.gameObject.SetActive(true);
        Panel_TopCenter.Instance.gameObject.SetActive(true);
        Panel_Nation_Code.Instance.gameObject.SetActive(true);
    }
    #endregion
}
