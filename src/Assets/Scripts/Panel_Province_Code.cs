/*
 * Shows a selected province's owner flag, its resource rates and amounts, and whether the
 * controlled nation may build there. Show stores the province in selectedProvince, which
 * UpdateData, UpdateBuildButton, ColorizeTexts and BuildBtn_Click read later. With null, the texts
 * and the flag sprite keep their previous values and only the flag button color is reset to white.
 * Terrain_Click stands apart and opens a fixed help tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

public class Panel_Province_Code : MonoBehaviour
{
    public Sprite EmptyFlag;

    Province selectedProvince;

    public static Panel_Province_Code Instance;

    public Text Text_Res_Material_Rate;
    public Text Text_Res_Metal_Rate;
    public Text Text_Res_Oil_Rate;
    public Text Text_Res_Manpower_Rate;

    public Text Text_Res_Industry_Amount;
    public Text Text_Res_CS_Amount;
    public Text Text_Res_Bunkers_Amount;

    public Text Text_Res_Material_Amount;
    public Text Text_Res_Metal_Amount;
    public Text Text_Res_Oil_Amount;
    public Text Text_Res_Manpower_Amount;

    public Color GreenText;
    public Color RedText;

    public Button BtnBuildStructure;

    public Button BtnNation;

    void Awake()
    {
        Instance = this;
    }

    public void HideMenu()
    {
        gameObject.SetActive(false);
    }

    public void Show(Province province)
    {
        //Keep the reference
        selectedProvince = province;

        Color flagColor = Color.white;
        if (province != null && province.OwnedBy != null && !province.OwnedBy.HasRealFlag) //If it has a real flag, color has to stay reading, otherwise we take the color of th nation on the image
        {
            flagColor = province.OwnedBy.NationColor;
        }
        ColorBlock cb = BtnNation.colors;
        cb.normalColor = flagColor;
        // Color multiplication scales all four channels, so the pressed color is 75 percent of the
        // tint, alpha included; white becomes (0.75, 0.75, 0.75, 0.75).
        cb.pressedColor = flagColor * 0.75f;
        cb.highlightedColor = flagColor;
        BtnNation.colors = cb;

        //Show nation-flag if there is something to show
        if (province != null)
        {
            if (province.OwnedBy != null)
            {
                BtnNation.GetComponent<Image>().sprite = province.OwnedBy.Flag;
            }
            else
            {
                // An unowned province shows EmptyFlag.
                BtnNation.GetComponent<Image>().sprite = EmptyFlag;
            }
        }

        //Updateprovince-menu only for not-nullprovinces
        if (province != null)
        {
            // Rates and stored amounts use two decimals, and stored amounts are wrapped in
            // parentheses; industry, civil structures and fortress level are whole numbers.
            Text_Res_Metal_Rate.text = province.ResourceMetal.ProductionPerRound.ToString("0.00");
            Text_Res_Oil_Rate.text = province.ResourceOil.ProductionPerRound.ToString("0.00");
            Text_Res_Material_Rate.text = province.ResourceMaterial.ProductionPerRound.ToString("0.00");
            Text_Res_Manpower_Rate.text = province.ResourceManpower.ProductionPerRound.ToString("0.00");
            Text_Res_Industry_Amount.text = province.ResourceIndustry.Amount.ToString("0");
            Text_Res_CS_Amount.text = province.ResourceCivilStructures.Amount.ToString("0");
            Text_Res_Bunkers_Amount.text = province.EnhancementFortress.Level.ToString("0");
            Text_Res_Metal_Amount.text = "(" + province.ResourceMetal.Amount.ToString("0.00") + ")";
            Text_Res_Oil_Amount.text = "(" + province.ResourceOil.Amount.ToString("0.00") + ")";
            Text_Res_Material_Amount.text = "(" + province.ResourceMaterial.Amount.ToString("0.00") + ")";
            Text_Res_Manpower_Amount.text = "(" + province.ResourceManpower.Amount.ToString("0.00") + ")";
        }

        UpdateBuildButton();
        ColorizeTexts();
    }

    void UpdateBuildButton()
    {
        if (selectedProvince != null)
        {
            Nation n = Player.Instance.Controlling;
            // Visible only when the controlled nation both owns and controls the province, so a
            // province it owns but another nation controls hides the button. With a null selection
            // the button keeps its last state.
            BtnBuildStructure.transform.parent.gameObject.SetActive(n == selectedProvince.OwnedBy && n == selectedProvince.ControlledBy);
        }
    }

    void ColorizeTexts()
    {
        if (selectedProvince != null)
        {
            // Values above zero are green and zero or negative values are red; a fortress level of
            // 0 shows red.
            Text_Res_Metal_Rate.color = selectedProvince.ResourceMetal.ProductionPerRound > 0 ? GreenText : RedText;
            Text_Res_Oil_Rate.color = selectedProvince.ResourceOil.ProductionPerRound > 0 ? GreenText : RedText;
            Text_Res_Material_Rate.color = selectedProvince.ResourceMaterial.ProductionPerRound > 0 ? GreenText : RedText;
            Text_Res_Manpower_Rate.color = selectedProvince.ResourceManpower.ProductionPerRound > 0 ? GreenText : RedText;

            Text_Res_Industry_Amount.color = selectedProvince.ResourceIndustry.Amount > 0 ? GreenText : RedText;
            Text_Res_CS_Amount.color = selectedProvince.ResourceCivilStructures.Amount > 0 ? GreenText : RedText;
            Text_Res_Bunkers_Amount.color = selectedProvince.EnhancementFortress.Level > 0 ? GreenText : RedText;

            Text_Res_Metal_Amount.color = selectedProvince.ResourceMetal.Amount > 0 ? GreenText : RedText;
            Text_Res_Oil_Amount.color = selectedProvince.ResourceOil.Amount > 0 ? GreenText : RedText;
            Text_Res_Material_Amount.color = selectedProvince.ResourceMaterial.Amount > 0 ? GreenText : RedText;
            Text_Res_Manpower_Amount.color = selectedProvince.ResourceManpower.Amount > 0 ? GreenText : RedText;
        }
    }

    public void BuildBtn_Click()
    {
        // Uses the province from the last Show call.
        Can_Popups_Code.CreatePopupEnhancements(selectedProvince);
    }

    public void UpdateData()
    {
        // Re-runs Show on the stored province, so texts, colors and the build button reflect its
        // current values.
        Show(selectedProvince);
    }

    public void Terrain_Click()
    {
        RectTransform canvas = Can_Game_UI_Code.Instance.GetComponent<RectTransform>();

        string text = "Terrain types";
        text += "\n\n";
        text += "There are several terrain types in the game that can influence the fighting efficiency of an army.";
        text += "\n\n";
        text += "Plane: Planes do not have any impact on battles.";
        text += "\n\n";
        text += "Forest: Most divisions in a forest get a decent defense bonus when being attacked.";
        text += "\n\n";
        text += "Mountains: All divisions except Mountaineers get a slight defense malus when being attacked.";
        text += "\n\n";
        text += "Desert: All divisions except desert infantry get a slight defense malus when being attacked.";
        // The tooltip is sized to 66 and 80 percent of the game canvas, giving 1267.2 by 864 on a
        // 1920 by 1080 canvas.
        Can_Tooltips.Instance.CreateTooltip(text, canvas.rect.width * 0.66f, canvas.rect.height * 0.8f, -1, true);
    }
}
