/*
 * Runs the research popup, which shows a grid of one element for each technology of a nation, the
 * details of the selected technology, and the nation's total research cost. Show rebuilds the
 * grid, Tech_Click keeps at most one element selected and fills the detail texts, and Button_Click
 * toggles whether the selected technology is being researched. The research button is refreshed
 * whenever the details change, and it is shown only for a technology that can still level up.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupResearch : PopupGeneral {
    public static PopupResearch Instance;

    public GameObject PrefabTechGridElement;
    public GameObject Grid;

    public Text TextFinalCosts;
    public Text TextTechTitle;
    public Text TextTechDescr;
    public Text TextTechCosts;

    public Button BtnResearch;
    public Color BtnResearchColor;
    public Color BtnCancelColor;

    Nation nation;
    float FinalCosts;

    void Awake() {
        Instance = this;
        // With no grid elements yet, GetSelectedTech returns null, so this only hides the button's
        // container.
        UpdateButtonColor();
    }

    void UpdateButtonColor() {
        Technology tech = GetSelectedTech();
        // The button is offered only for an unlocked technology below its maximum level. Its label
        // and colour come from Active: "Research" when inactive and "Cancel" when active.
        if (tech != null && tech.Level < tech.MaxLevel && !tech.Locked) {
            BtnResearch.transform.parent.gameObject.SetActive(true);
            Color color = Color.black;
            if (!tech.Active) {
                color = BtnResearchColor;
                BtnResearch.transform.FindChild("Text").GetComponent<Text>().text = "Research";
            } else {
                color = BtnCancelColor;
                BtnResearch.transform.FindChild("Text").GetComponent<Text>().text = "Cancel";
            }

            ColorBlock cb = BtnResearch.colors;
            cb.normalColor = color;
            cb.highlightedColor = color;
            // Pressed is half brightness, and disabled reuses the base colour.
            cb.pressedColor = new Color(color.r * 0.5f, color.g * 0.5f, color.b * 0.5f);
            cb.disabledColor = color;
            BtnResearch.colors = cb;
        } else {
            BtnResearch.transform.parent.gameObject.SetActive(false);
        }
    }

    public void Show(Nation nation) {
        Can_Game_UI_Code.OnlyShowNationPanel();
        this.nation = nation;

        //Reset all items
        foreach (TechGridElement tg in Grid.GetComponentsInChildren<TechGridElement>()) {
            Destroy(tg.gameObject);
        }

        //Add technologies
        foreach (GameObject technology in nation.Research.Technologies) {
            GameObject instance_tech = Instantiate(PrefabTechGridElement);
            instance_tech.GetComponent<TechGridElement>().LinkedTechnology = technology.GetComponent<Technology>();
            instance_tech.transform.SetParent(Grid.transform);
            instance_tech.transform.localScale = Vector3.one;
        }

        ShowTechDetails(null);

        TextFinalCosts.text = nation.Research.GetFinalCosts().ToString("0.00");
    }

    public void Close_Click() {
        //Update mapmode colours
        WorldController.Instance.UpdateCurrentMapmode(Player.Instance.Controlling);

        Can_Game_UI_Code.Instance.gameObject.SetActive(true);
        Panel_Controlmenu.Instance.gameObject.SetActive(false);

        //repaint
        Player.Instance.Controlling.UpdateNationalResources();
        Panel_Nation_Code.Instance.Show(Player.Instance.Controlling);

        Close();
    }

    /// <summary>
    /// Toggles the clicked element, then deselects every other element and sets its dirty flag.
    /// </summary>
    public void Tech_Click(TechGridElement techElement) {
        techElement.Selected = !techElement.Selected;

        foreach (TechGridElement tg in Grid.GetComponentsInChildren<TechGridElement>()) {
            if (tg != techElement) {
                tg.Selected = false;
                tg.dirty = true;
            }
        }

        if (techElement.Selected) {
            ShowTechDetails(techElement.LinkedTechnology);
        } else {
            ShowTechDetails(null);
        }
    }

    /// <summary>
    /// Besides returning the first selected element's technology, this sets that element's dirty
    /// flag.
    /// </summary>
    Technology GetSelectedTech() {
        foreach (TechGridElement tg in Grid.GetComponentsInChildren<TechGridElement>()) {
            if (tg.Selected) {
                tg.dirty = true;
                return tg.LinkedTechnology;
            }
        }
        return null;
    }
    void ShowTechDetails(Technology tech) {
        if (tech != null) {
            TextTechTitle.text = tech.TechName;
            TextTechDescr.text = string.Empty;
            // The "Required:" header appears only if a prerequisite exists. For example, a full
            // requirement A with maximum level 3 plus a one-level requirement B gives
            // "Required:\n'A' Level 3\n'B' Level 1\nEffects:\n" followed by the technology's
            // description.
            if (tech.RequiresFully.Count > 0 || tech.RequiresOneLevel.Count > 0) TextTechDescr.text = "Required:";

            foreach (Technology reqtech in tech.RequiresFully) {
                TextTechDescr.text += "\n";
                TextTechDescr.text += "'" + reqtech.TechName + "' Level " + reqtech.MaxLevel;
            }
            foreach (Technology reqtechone in tech.RequiresOneLevel) {
                TextTechDescr.text += "\n";
                TextTechDescr.text += "'" + reqtechone.TechName + "' Level 1";
            }
            if (tech.RequiresFully.Count > 0 || tech.RequiresOneLevel.Count > 0) TextTechDescr.text += "\n";
            TextTechDescr.text += "Effects:\n" + tech.GetDescription();

            TextTechCosts.text = tech.MoneyCostsPerRound.ToString("0.00");
        } else {
            TextTechTitle.text = string.Empty;
            TextTechDescr.text = string.Empty;
            TextTechCosts.text = string.Empty;
        }
        UpdateButtonColor();
    }

    /// <summary>
    /// Flips Active on the selected technology, then recomputes the displayed total cost. The
    /// result depends on GetSelectedTech returning a technology.
    /// </summary>
    public void Button_Click() {
        Technology tech = GetSelectedTech();

        tech.Active = !tech.Active;

        UpdateButtonColor();

        TextFinalCosts.text = nation.Research.GetFinalCosts().ToString("0.00");
    }

    public void Help_Click() {
        RectTransform rt_area = Can_Popups_Code.Instance.GetComponent<RectTransform>();

        string text = "Research menu\n";
        text += "\n";
        text += "Here you can research new technologies and increase their levels. Some improve your national";
        text += " economy, others improve your army.";
        text += "\n\n";
        text += "Technologies, that are slightly transparent, are locked. You need to research their required predecessors first";
        text += " to unlock them.";

        Can_Tooltips.Instance.CreateTooltip(text, rt_area.rect.width * 0.7f, rt_area.rect.height * 0.9f);
    }
}
