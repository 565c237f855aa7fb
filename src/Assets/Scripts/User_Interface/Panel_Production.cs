/*
 * Runs the production popup for one nation, which lists the divisions and other items it can
 * build, lists the items currently being built, and shows the attributes and costs of the selected
 * entry. Show stores the nation, then fills both lists from its Production data and clears the
 * detail fields. Clicking an entry keeps at most one entry selected across both lists and
 * refreshes the details and the build button. The build button's label doubles as its mode flag:
 * "Build" queues the selected option, and any other label aborts the selected queued item. After
 * any build or abort, the national resources and the nation panel are refreshed.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupProduction : PopupGeneral {
    public static PopupProduction Instance;

    Nation nation;

    public Button BuildButton;
    public Button BuildMoreButton;
    public GameObject BuildOptionList;
    public GameObject BuildingList;
    public GameObject PrefabBuildableIcon;

    public Text TxtSoftAttack;
    public Text TxtHardAttack;
    public Text TxtDefense;
    public Text TxtStaticDefense;
    public Text TxtOrganisation;
    public Text TxtSupplyUsage;
    public Text TxtNeedsOil;
    public Text TxtDescription;

    public Text TxtCostsMetal;
    public Text TxtCostsOil;
    public Text TxtCostsMaterial;
    public Text TxtCostsMoney;
    public Text TxtCostsManpower;
    public Text TxtCostsIP;
    public Text TxtCostsRounds;
    public Text TxtBuilding;

    public Color GreenButton;
    public Color RedButton;
    public Color GreyButton;
    public Color PositiveText;
    public Color NegativeText;

    /// <summary>
    /// The icon template is deactivated so each clone can be set up before being activated. With no
    /// entry selected yet, UpdateBuildButton only hides the button group and never touches nation,
    /// which is still null here.
    /// </summary>
    void Awake() {
        Instance = this;
        PrefabBuildableIcon.SetActive(false);
        UpdateBuildButton();
    }

    public void Show(Nation nat) {
        Can_Game_UI_Code.OnlyShowNationPanel();

        nation = nat;

        UpdateBuildOptions();

        UpdateCurrentlyBuilding();

        ShowCosts(null);
        ShowAttributes();
    }

    /// <summary>
    /// Clears Selected on every entry in both lists except the sender, and then toggles the sender,
    /// so at most one entry is selected. Clicking a selected entry again deselects it and resets
    /// the details to empty.
    /// </summary>
    public void BuildableEntry_Click(BuildableEntry sender) {
        //Reset
        foreach (BuildableEntry entry in BuildOptionList.GetComponentsInChildren<BuildableEntry>()) {
            if (entry.gameObject != sender.gameObject) entry.Selected = false;
        }
        foreach (BuildableEntry entry in BuildingList.GetComponentsInChildren<BuildableEntry>()) {
            if (entry.gameObject != sender.gameObject) entry.Selected = false;
        }

        //Toggle
        sender.Selected = !sender.Selected;

        if (sender.Selected) {
            ShowAttributes(sender.LinkedBuildable);
            ShowCosts(sender.LinkedBuildable);
            UpdateBuildButton();
        } else {
            ShowAttributes();
            ShowCosts(null);
            UpdateBuildButton();
        }
    }

    /// <summary>
    /// Sets up the build button area for the current selection. With nothing selected, the button's
    /// grandparent container is hidden. A selected entry inside BuildingList gives a red "Cancel"
    /// button. An affordable build option gives a green "Build" button plus the "build more"
    /// button. An unaffordable option gives a non-interactable "Missing resources" button.
    /// Btn_Build_Click compares the label against "Build" to pick its action, so the label text
    /// must stay in step with these branches.
    /// </summary>
    void UpdateBuildButton() {
        //Check for selected units
        BuildableEntry entry = GetSelectedEntry();
        if (entry == null) {
            BuildButton.transform.parent.parent.gameObject.SetActive(false);
        } else {
            BuildButton.transform.parent.parent.gameObject.SetActive(true);

            if (entry.transform.parent == BuildingList.transform) {
                BuildMoreButton.transform.parent.gameObject.SetActive(false);

                ColorBlock cb = BuildButton.colors;
                cb.normalColor = RedButton;
                cb.highlightedColor = RedButton;
                // The pressed tint is the base colour at half brightness, for example (1, 0.2,
                // 0.2) becomes (0.5, 0.1, 0.1). The three-argument Color constructor sets alpha to
                // 1.
                cb.pressedColor = new Color(RedButton.r * 0.5f, RedButton.g * 0.5f, RedButton.b * 0.5f);
                cb.disabledColor = GreyButton;
                BuildButton.colors = cb;

                BuildButton.interactable = true;

                BuildButton.transform.Find("Text").GetComponent<Text>().text = "Cancel";
                BuildButton.transform.Find("Text").GetComponent<Text>().color = Color.white;
            } else {
                //Check whether we can afford the selected division
                if (nation.Production.CanAfford(entry.LinkedBuildable)) {
                    BuildMoreButton.transform.parent.gameObject.SetActive(true);

                    ColorBlock cb = BuildButton.colors;
                    cb.normalColor = GreenButton;
                    cb.highlightedColor = GreenButton;
                    cb.pressedColor = new Color(GreenButton.r * 0.5f, GreenButton.g * 0.5f, GreenButton.b * 0.5f);
                    cb.disabledColor = GreyButton;
                    BuildButton.colors = cb;

                    BuildButton.interactable = true;

                    BuildButton.transform.Find("Text").GetComponent<Text>().text = "Build";
                    BuildButton.transform.Find("Text").GetComponent<Text>().color = Color.white;
                } else {
                    BuildMoreButton.transform.parent.gameObject.SetActive(false);

                    BuildButton.interactable = false;

                    BuildButton.transform.Find("Text").GetComponent<Text>().text = "Missing resources";
                    BuildButton.transform.Find("Text").GetComponent<Text>().color = Color.white;
                }
            }
        }
    }

    /// <summary>
    /// Division stats are shown only when the buildable carries a Division component. A buildable
    /// without one, such as the ICBM entry, gets empty stat fields but still shows its description.
    /// Passing null clears every field.
    /// </summary>
    public void ShowAttributes(Buildable buildable = null) {
        Division division = null;

        if (buildable != null) division = buildable.gameObject.GetComponent<Division>();

        if (division == null) {
            TxtSoftAttack.text = string.Empty;
            TxtHardAttack.text = string.Empty;
            TxtDefense.text = string.Empty;
            TxtStaticDefense.text = string.Empty;
            TxtOrganisation.text = string.Empty;
            TxtSupplyUsage.text = string.Empty;
            TxtNeedsOil.text = string.Empty;
            TxtDescription.text = string.Empty;
        } else {
            // The "0" format rounds to a whole number, for example 12.6 shows as "13". Supply
            // usage keeps two decimals.
            TxtSoftAttack.text = division.SoftAttack.ToString("0");
            TxtHardAttack.text = division.HardAttack.ToString("0");
            TxtDefense.text = division.Defense.ToString("0");
            TxtStaticDefense.text = division.StaticDefense.ToString("0");
            TxtOrganisation.text = division.MaxOrganisation.ToString("0");
            TxtSupplyUsage.text = division.SupplyUsage.ToString("0.00");
            if (division.UsesOil) TxtNeedsOil.text = "Yes"; else TxtNeedsOil.text = "No";
        }

        if (buildable != null) TxtDescription.text = buildable.Information;
    }

    /// <summary>
    /// Shows the costs of b with one decimal place and its build time in whole rounds. Passing null
    /// blanks the texts but leaves their colours unchanged.
    /// </summary>
    public void ShowCosts(Buildable b) {
        if (b == null) {
            TxtCostsMetal.text = string.Empty;
            TxtCostsOil.text = string.Empty;
            TxtCostsMaterial.text = string.Empty;
            TxtCostsMoney.text = string.Empty;
            TxtCostsManpower.text = string.Empty;
            TxtCostsIP.text = string.Empty;
            TxtCostsRounds.text = string.Empty;
        } else {
            TxtCostsMetal.text = b.CostsMetal.ToString("0.0");
            TxtCostsOil.text = b.CostsOil.ToString("0.0");
            TxtCostsMaterial.text = b.CostsMaterial.ToString("0.0");
            TxtCostsMoney.text = b.CostsMoney.ToString("0.0");
            TxtCostsManpower.text = b.CostsManpower.ToString("0.0");
            TxtCostsIP.text = b.CostsIndustryPerRound.ToString("0.0");
            TxtCostsRounds.text = b.RoundsToBuild.ToString("0");

            // If the item is affordable, every cost is coloured as positive. Otherwise each cost
            // is compared with the nation's matching resource amount on its own, so only the short
            // ones turn negative. For example, with 40 metal and a metal cost of 50, only the
            // metal cost turns red.
            if (nation.Production.CanAfford(b)) {
                TxtCostsMetal.color = PositiveText;
                TxtCostsOil.color = PositiveText;
                TxtCostsMaterial.color = PositiveText;
                TxtCostsMoney.color = PositiveText;
                TxtCostsManpower.color = PositiveText;
                TxtCostsIP.color = PositiveText;
            } else {
                TxtCostsMetal.color = (nation.ResourceMetal.GetComponent<Resource>().Amount < b.CostsMetal) ? NegativeText : PositiveText;
                TxtCostsOil.color = (nation.ResourceOil.GetComponent<Resource>().Amount < b.CostsOil) ? NegativeText : PositiveText;
                TxtCostsMaterial.color = (nation.ResourceMaterial.GetComponent<Resource>().Amount < b.CostsMaterial) ? NegativeText : PositiveText;
                TxtCostsMoney.color = (nation.ResourceMoney.GetComponent<Resource>().Amount < b.CostsMoney) ? NegativeText : PositiveText;
                TxtCostsManpower.color = (nation.ResourceManpower.GetComponent<Resource>().Amount < b.CostsManpower) ? NegativeText : PositiveText;
                TxtCostsIP.color = (nation.ResourceIndustry.GetComponent<Resource>().Amount < b.CostsIndustryPerRound) ? NegativeText : PositiveText;
            }

            TxtCostsRounds.color = PositiveText;
        }
    }

    /// <summary>
    /// Rebuilds the queued list from nation.Production.CurrentlyBuilding. Destroy only takes effect
    /// at the end of the frame, so for the rest of this frame the old icons stay as children in
    /// front of the new ones. Btn_Build_Click relies on this when it computes the index of the next
    /// entry to select.
    /// </summary>
    public void UpdateCurrentlyBuilding() {
        //Remove old one
        foreach(Transform child in BuildingList.transform) {
            Destroy(child.gameObject);
        }

        //Update list
        foreach (GameObject g in nation.Production.CurrentlyBuilding) {
            GameObject icon = Instantiate(PrefabBuildableIcon);
            icon.transform.SetParent(BuildingList.transform);
            icon.transform.localScale = Vector3.one;

            icon.GetComponent<BuildableEntry>().LinkedBuildable = g.GetComponent<Buildable>();
            icon.SetActive(true);
        }

        if (nation.Production.CurrentlyBuilding.Count > 0)
            TxtBuilding.text = "Currently building (" + nation.Production.CurrentlyBuilding.Count + ")";
        else
            TxtBuilding.text = "Currently building";
    }

    /// <summary>
    /// Appends an icon for each unlocked buildable division, then one for the ICBM prefab if it is
    /// unlocked. Locked buildables are left out rather than shown as disabled.
    /// </summary>
    public void UpdateBuildOptions() {
        foreach (GameObject r in nation.Production.BuildableDivisions) {
            //Check whether unit is unlocked
            if (!r.GetComponent<Buildable>().Locked) {
                GameObject icon = Instantiate(PrefabBuildableIcon);
                icon.transform.SetParent(BuildOptionList.transform);
                icon.transform.localScale = Vector3.one;

                icon.GetComponent<BuildableEntry>().LinkedBuildable = r.GetComponent<Buildable>();
                icon.SetActive(true);
            }
        }

        //Add ICBMs
        if (!nation.Production.PrefabICBM.GetComponent<Buildable>().Locked) {
            GameObject icon = Instantiate(PrefabBuildableIcon);
            icon.transform.SetParent(BuildOptionList.transform);
            icon.transform.localScale = Vector3.one;
            icon.GetComponent<BuildableEntry>().LinkedBuildable = nation.Production.PrefabICBM.GetComponent<Buildable>();
            icon.SetActive(true);
        }
    }

    /// <summary>
    /// Searches the options list first, then the queued list, and returns the first selected entry
    /// or null. Because BuildableEntry_Click keeps selection exclusive, at most one entry matches.
    /// </summary>
    BuildableEntry GetSelectedEntry() {
        //In available buildables
        foreach (BuildableEntry entry in BuildOptionList.GetComponentsInChildren<BuildableEntry>()) {
            if (entry.Selected) return entry;
        }
        //In current buildables
        foreach (BuildableEntry entry in BuildingList.GetComponentsInChildren<BuildableEntry>()) {
            if (entry.Selected) return entry;
        }
        return null;
    }
    #region! BUILD RELATED
    public void Btn_Build_Click() {
        //Get the selected entry
        BuildableEntry entry = GetSelectedEntry();
        if (entry != null) {
            // The affordability check is repeated here because resources may have changed since
            // the label was set. Both the confirmed-build path and the failed-check path end with
            // the resource refresh and cleared details below.
            if (BuildButton.transform.Find("Text").GetComponent<Text>().text == "Build") {
                if (nation.Production.CanAfford(entry.LinkedBuildable)) {

                    if (entry.LinkedBuildable.GetComponent<Division>() != null) {
                        nation.Production.BuildDivision(entry.LinkedBuildable.GetComponent<Division>());
                    } else {
                        nation.Production.BuildElse(entry.LinkedBuildable);
                    }

                    //Update whats currently beeing build
                    UpdateCurrentlyBuilding();
                }

                Player.Instance.Controlling.UpdateNationalResources();
                Panel_Nation_Code.Instance.Show(Player.Instance.Controlling);

                ShowAttributes();
                ShowCosts(null);
            } else {
                //Abort building
                nation.Production.AbortBuilding(entry.LinkedBuildable.gameObject);

                Player.Instance.Controlling.UpdateNationalResources();
                Panel_Nation_Code.Instance.Show(Player.Instance.Controlling);

                entry.Selected = false;
                Destroy(entry.gameObject);

                // The aborted entry and the old icons still count as children until the frame
                // ends. Adding the old child count to the entry's sibling index therefore gives
                // the position, among the icons appended by UpdateCurrentlyBuilding, that the
                // aborted item occupied. For example, with 3 queued items and the item at index 1
                // aborted, count is 3 + 1 = 4. After the rebuild there are 3 old and 2 new
                // children, and child 4 is the second new icon. If the last item is aborted, count
                // equals the child count and nothing is selected.
                int count = BuildingList.transform.childCount + entry.transform.GetSiblingIndex();

                //Update whats currently beeing built
                UpdateCurrentlyBuilding();

                //Select the next element
                if (BuildingList.transform.childCount > 0 && count < BuildingList.transform.childCount) {
                    BuildableEntry newentry = BuildingList.transform.GetChild(count).GetComponent<BuildableEntry>();
                    BuildableEntry_Click(newentry);
                }
            }
        }
        UpdateBuildButton();
    }

    /// <summary>
    /// Queues up to four copies of the selected option and stops at the first copy that cannot be
    /// afforded. For example, if resources cover only two copies, two are queued. National
    /// resources are refreshed after each copy, before the next affordability check.
    /// </summary>
    public void Btn_BuildMore_Click() {
        BuildableEntry entry = GetSelectedEntry();
        if (entry != null) {
            for (int i = 0; i < 4; i++) {
                if (nation.Production.CanAfford(entry.LinkedBuildable)) {

                    if (entry.LinkedBuildable.GetComponent<Division>() != null) {
                        nation.Production.BuildDivision(entry.LinkedBuildable.GetComponent<Division>());
                    } else {
                        nation.Production.BuildElse(entry.LinkedBuildable);
                    }

                    //Update whats currently beeing build
                    UpdateCurrentlyBuilding();

                    Player.Instance.Controlling.UpdateNationalResources();
                } else break;
            }

            Panel_Nation_Code.Instance.Show(Player.Instance.Controlling);
            ShowAttributes();
            ShowCosts(null);
            UpdateBuildButton();
        }
    }
    #endregion

    /// <summary>
    /// Closing the popup recolours the map for the controlling player, shows the main game UI again
    /// and hides the control menu.
    /// </summary>
    public void Close_Click() {
        //Update mapmode colours
        WorldController.Instance.UpdateCurrentMapmode(Player.Instance.Controlling);

        Can_Game_UI_Code.Instance.gameObject.SetActive(true);
        Panel_Controlmenu.Instance.gameObject.SetActive(false);
        Close();
    }

    public void Help_Click() {
        RectTransform rt_area = Can_Popups_Code.Instance.GetComponent<RectTransform>();

        string text = "Production menu\n";
        text += "\n";
        text += "In this menu you can build all types of divisions. Some kind of troops like tanks need to be";
        text += " researched first.";
        text += "\n\n";
        text += "Every division you are building costs a certain amount of industry points per round. So you have to make";
        text += " sure that you distributed enough points in the production area in the industry menu.";

        // The tooltip is sized to 70% of the popup canvas width and 90% of its height.
        Can_Tooltips.Instance.CreateTooltip(text, rt_area.rect.width * 0.7f, rt_area.rect.height * 0.9f);
    }
}
