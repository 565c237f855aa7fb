/*
 * Sets up a new game. The player either generates a square map sized by two sliders or picks a
 * scenario from a list read from a resource, then picks a nation on a preview world and starts
 * play. Awake points the preview camera at a render texture shown in the panel. Update keeps the
 * slider labels, the visible panels and the Play button state current each frame. Generating a map
 * and choosing a scenario each run in a coroutine behind a loading popup, which destroys any
 * existing world, instantiates a fresh one and switches to the nation-picking map mode.
 * OnNationSelect records the pick, and Play_Click hands that nation to the player and swaps the
 * preview for the game UI.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Xml;

public class PopupNewGame : PopupGeneral {
    /// <summary>
    /// Static handle to the popup, set in Awake.
    /// </summary>
    public static PopupNewGame Instance;
    public Slider Slider1, Slider2;
    public Text TxtSlider1, TxtSlider2;
    public Text TxtDescription;
    public RectTransform RenderPanelRectT;
    public RenderTexture CamTexture;
    public GameObject RenderPanel;
    public GameObject InfoPanelPick, InfoPanelPicked, GeneratePanel, ScenarioPanel, PrefabScenarioEntry, GenerateButtonPanel;
    public Image InfoPanelPickedImage;
    public Button PlayButton;
    public Toggle ToggleTutorial;

    /// <summary>
    /// Chooses what Update shows: false for the generator sliders, true for the scenario list.
    /// </summary>
    public bool Scenarios = false;
    /// <summary>
    /// Scenario whose world is currently built; while it is null, Update treats Play as released
    /// whatever the demo setting.
    /// </summary>
    ScenarioEntry SelectedScenario = null;
    Nation selectedNation;
    /// <summary>
    /// mapSize is the side length of the square map; the old copies let Update rewrite the slider
    /// labels only when a value changes.
    /// </summary>
    int oldMapSize, oldAmountNations, mapSize, amountNations;
    /// <summary>
    /// Set once the panels for the current mode have been switched, so Update does not redo the
    /// switch every frame.
    /// </summary>
    bool menuUpdated = false;
    List<ScenarioEntry> ScenarioEntries;
    bool mouseIsDown;
    Vector3 firstMousePos;

    private void Awake() {
        Instance = this;
        ScenarioEntries = new List<ScenarioEntry>();
        //Setup RenderPanel
        PreviewCamera.Instance.gameObject.SetActive(true);
        // The preview camera draws into the render texture shown in the panel, not to the screen.
        PreviewCamera.CameraInstance.targetTexture = CamTexture;
        // The main camera's light stays off during the preview; Play_Click turns it back on.
        MainCamera.Instance.PointLight.gameObject.SetActive(false);
        // Passing null shows the 'pick a nation' panel; the eco view is only switched off if a
        // world already exists.
        OnNationSelect(null);
        TxtDescription.text = string.Empty;
        RenderPanelRectT = RenderPanel.GetComponent<RectTransform>();
        ToggleTutorial.isOn = true;
    }
    public override void Update() {
        if (!Scenarios) {
            if (!menuUpdated) {
                GenerateButtonPanel.SetActive(true);
                GeneratePanel.SetActive(true);
                ScenarioPanel.SetActive(false);
                menuUpdated = true;
            }

            // The previous frame's values are kept before the sliders are read, so the label
            // updates below fire only on a change.
            oldMapSize = mapSize;
            oldAmountNations = amountNations;

            mapSize = (int)Slider1.value;
            // Slider2 is the fraction of provinces that become nations; e.g. size 10 and 0.2 give
            // 100 provinces and 20 nations, and the cast truncates any remainder.
            amountNations = (int)(((mapSize * mapSize) * Slider2.value));

            if (oldMapSize != mapSize) {
                TxtSlider1.text = mapSize * mapSize + " Provinces";
            }

            if (oldAmountNations != amountNations) {
                TxtSlider2.text = amountNations + " Nations";
            }
        }
        else {
            if (!menuUpdated) {
                GenerateButtonPanel.SetActive(false);
                GeneratePanel.SetActive(false);
                ScenarioPanel.SetActive(true);
                // UpdateScenarios sets menuUpdated itself, so the list is built once rather than
                // every frame.
                UpdateScenarios();
            }
        }

        //Update aspect ratio.
        Rect rect = RenderPanelRectT.rect;
        // The preview camera's aspect follows the panel's size so the rendered map is not
        // stretched; e.g. a 400 by 200 panel gives 2.
        var screenRatio = rect.width / rect.height;
        if (screenRatio != PreviewCamera.CameraInstance.aspect) {
            PreviewCamera.CameraInstance.aspect = screenRatio;
        }

        // Play is released with no scenario chosen, or with a scenario when demo mode is off or
        // the scenario is available in demo mode; a nation must also be picked.
        bool been_released = false;
        if (SelectedScenario != null) {
            if(WorldSettings.Instance.Demo_Mode && SelectedScenario.InDemoAvailable || !WorldSettings.Instance.Demo_Mode) {
                been_released = true;
            }
        } else {
            been_released = true;
        }
        PlayButton.interactable = (been_released && selectedNation != null);

    }
    private void UpdateScenarios() {
        //Clear list of any possible clones.
        for (int i = 0; i < ScenarioEntries.Count; i++) {
            // Entries are clones of the prefab, so destroying them leaves the template in place.
            Destroy(ScenarioEntries[i].gameObject);
        }
        ScenarioEntries.Clear();
        //Load from file.
        XmlDocument doc = new XmlDocument();
        // The scenarios text asset comes from a Resources folder; each child of the first
        // scenarios element becomes one entry.
        doc.LoadXml((Resources.Load("scenarios") as TextAsset).text);
        foreach (XmlElement entry in doc.GetElementsByTagName("scenarios")[0].ChildNodes) {
            // Each clone sits beside the template under the same parent. Scale and position are
            // reset after reparenting so the layout places it.
            GameObject entryObject = Instantiate(PrefabScenarioEntry);
            entryObject.transform.SetParent(PrefabScenarioEntry.transform.parent);
            entryObject.transform.localScale = Vector3.one;
            entryObject.transform.localPosition = Vector3.zero;
            entryObject.SetActive(true);
            entryObject.GetComponent<ScenarioEntry>().ParseFromXML(entry);
            ScenarioEntries.Add(entryObject.GetComponent<ScenarioEntry>());
        }
        //Set active
        menuUpdated = true;
    }
    public void Generate_Click() {
        // The loading popup is shown first; the coroutine then waits a frame before the blocking
        // world build.
        Can_Popups_Code.CreatePopupLoading(string.Empty, false);
        // The coroutine is started by name, so this string must match the method name exactly.
        StartCoroutine("Generate_Click_Co");
    }
    /// <summary>
    /// Rebuilds the world from the slider values: it destroys the old world, instantiates the
    /// prefab, sets it up as mapSize by mapSize with amountNations nations, refreshes the camera
    /// bounds, centres the preview and switches to nation picking.
    /// </summary>
    IEnumerator Generate_Click_Co() {
        // Waiting one frame lets the loading popup render before the heavy work below.
        yield return null;
        //Destroy the old world, if there is one.
        if (WorldController.Instance != null) {
            // DestroyImmediate removes the old world at once, rather than at the end of the frame
            // while the new prefab already exists.
            DestroyImmediate(WorldController.Instance.gameObject);
        }
        //Instantiate a new empty world.
        Instantiate(Loader.Instance.GameWorldPrefab);
        //Setup the world with arguments from the slider.
        WorldController.Instance.SetupWorld(mapSize, mapSize, amountNations);
        //Re-fetch the boundaries.
        MainCamera.Instance.GetComponent<CamTouchScrolling>().DetectBounds();
        //Zoom in on center.
        WorldController.Instance.CenterCamera(Loader.Instance.PreviewCameraObj);
        // Generated maps are previewed at orthographic size 5; scenario previews use 10.
        Loader.Instance.PreviewCameraObj.orthographicSize = 5;
        //Set new mapmode to display nations.
        WorldController.Instance.SwitchMapmode(WorldController.Instance.MapmodeNationPicking, null, false);
        Can_Popups_Code.ClosePopupLoading();
        //Update CameraMipmaps.
        PreviewCamera.Instance.UpdateMipmaps(); //Because we moved the camera.
        PreviewCamera.Instance.DetectBounds(); //Because we can hide the map now.
    }
    /// <summary>
    /// Update only enables Play when selectedNation is set, so the nation is used here without a
    /// null check. The popup closes, the preview camera is swapped for the main one, the game
    /// panels turn on, and the map returns to the political mode before the nation is handed to the
    /// player.
    /// </summary>
    public void Play_Click() {
        //Close this window.
        Close();
        //Setup player stuff.
        Player.Instance.Awake();
        // The tutorial toggle defaults to on in Awake.
        Player.Instance.Tutorials.Active = ToggleTutorial.isOn;
        Panel_Requests.Instance.Clear();
        //Setup game world.
        PreviewCamera.Instance.gameObject.SetActive(false);

        MainCamera.Instance.gameObject.SetActive(true);
        MainCamera.Instance.PointLight.gameObject.SetActive(true);

        Panel_Nation_Code.Instance.gameObject.SetActive(true);
        Panel_Sidemenu_Code.Instance.gameObject.SetActive(true);
        Panel_Mapmode_Code.Instance.gameObject.SetActive(true);
        Can_Game_UI_Code.Instance.PanelRound.SetActive(true);
        Can_Game_UI_Code.Instance.UpdateRoundPanel();
        //Switch off preview ecoview.
        WorldController.Instance.SwitchEcoView(false, null);
        //Switch mapmode back to default.
        WorldController.Instance.SwitchMapmode(WorldController.Instance.MapmodePolitical, null, false);
        //Focus the camera on the player.
        WorldController.Instance.CenterCameraOn(MainCamera.CameraInstance, selectedNation);
        //Add mouse scripts to all provinces.
        foreach (Province province in WorldController.Instance.Provinces) {
            // Provinces get mouse controllers only when play starts, not during the preview.
            province.gameObject.AddComponent<ProvinceMouseController>();
        }
        //Set player.
        Player.Instance.Controlling = selectedNation;
        // The player's nation is no longer run by the AI.
        Player.Instance.Controlling.SetAI(false);
        Player.Instance.Controlling.UpdateNationalResources();
        //Show player stuff.
        Panel_Nation_Code.Instance.Show(Player.Instance.Controlling);
        WorldController.Instance.UpdateCurrentMapmode(Player.Instance.Controlling);
        //Show a new window with information on what to do.
        Can_Popups_Code.CreatePopupInfo("Winning conditions", "The last nation that is left will win the game.", false);
        MainCamera.Instance.GetComponent<CamTouchZoom>().UpdateMipmaps(); //Because we changed the map's height.
        //Update all nation pics.
        Player.Instance.Controlling.UpdateNationalResources();
        Panel_Nation_Code.Instance.Show(Player.Instance.Controlling);
    }
    public void Back_Click() {
        Loader.Instance.GoBackToMainMenu();
    }
    /// <summary>
    /// Null clears the pick. A real nation shows its flag: generated flags are tinted with the
    /// nation colour and real flags stay white. The eco view is switched off and then on again for
    /// the new nation.
    /// </summary>
    public void OnNationSelect(Nation selected) {
        selectedNation = selected;
        if (selected != null) {
            InfoPanelPick.SetActive(false);
            InfoPanelPicked.SetActive(true);
            InfoPanelPickedImage.sprite = selected.Flag;
            if (!selected.HasRealFlag) {
                InfoPanelPickedImage.color = selected.NationColor;
            } else {
                InfoPanelPickedImage.color = Color.white;
            }
            WorldController.Instance.SwitchEcoView(false, null);
            WorldController.Instance.SwitchEcoView(true, selected);
        } else {
            InfoPanelPicked.SetActive(false);
            InfoPanelPick.SetActive(true);
            // Guarded because Awake calls this with null before any world may exist.
            if (WorldController.Instance != null) { WorldController.Instance.SwitchEcoView(false, null); }
        }
    }
    //Scenario Related
    public void ScenarioEntry_Click(ScenarioEntry entry) {
        // Clicking the entry that is already selected does nothing.
        if (!entry.Selected) {
            Can_Popups_Code.CreatePopupLoading(string.Empty, false);
            StartCoroutine(ScenarioEntry_Click_Co(entry));
        }
    }
    IEnumerator ScenarioEntry_Click_Co(ScenarioEntry entry) {
        yield return null;
        // Checked again because the entry may have been selected during the one-frame wait, e.g.
        // by a second click.
        if (!entry.Selected) {
            //Select it.
            foreach (ScenarioEntry e in ScenarioEntries) {
                // All other entries are deselected, so only one entry is selected at a time.
                if (e != entry) {
                    e.Selected = false;
                }
            }
            entry.Selected = true;
            SelectedScenario = entry;
            if (entry.Selected) {
                //Destroy the old world, if there is one.
                if (WorldController.Instance != null) {
                    DestroyImmediate(WorldController.Instance.gameObject);
                }
                //Instantiate a new empty world.
                Instantiate(Loader.Instance.GameWorldPrefab);
                //Setup the world with arguments from the scenario entry.
                WorldController.Instance.SetupWorld(entry);
                //Zoom in on center.
                WorldController.Instance.CenterCamera(Loader.Instance.PreviewCameraObj);
                // Scenario maps are previewed at orthographic size 10.
                Loader.Instance.PreviewCameraObj.orthographicSize = 10;
                //Set new mapmode to display nations.
                WorldController.Instance.SwitchMapmode(WorldController.Instance.MapmodeNationPicking, null, false);
                // This is the same demo rule Update applies. A locked scenario still builds its
                // world for the preview, but it shows a notice, and Update keeps Play disabled for
                // it on later frames.
                if (WorldSettings.Instance.Demo_Mode && entry.InDemoAvailable || !WorldSettings.Instance.Demo_Mode) {
                    TxtDescription.text = entry.Description;
                } else {
                    TxtDescription.text = "This scenario is not available in the Lite version of this game.";
                    PlayButton.interactable = false;
                }
                //Update CameraMipmaps.
                PreviewCamera.Instance.UpdateMipmaps(); //Because we moved the camera.
                PreviewCamera.Instance.DetectBounds(); //Because we can hide the map now.
            }
        }
        // The loading popup closes even when the entry was already selected.
        Can_Popups_Code.ClosePopupLoading();
    }
}
