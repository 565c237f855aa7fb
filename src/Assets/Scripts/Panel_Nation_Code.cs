/*
 * Fills the nation panel with a nation's resource amounts, per-round rates and flag, and keeps the
 * request panel in step with that nation's placeable divisions. It also decides whether the ICBM
 * panel is visible, based on the nation the player controls rather than the nation passed in. Show
 * is the single entry point and can be called repeatedly, because each request it creates is first
 * looked up to avoid duplicates.
 */
using UnityEngine;
using UnityEngine.UI;

public class Panel_Nation_Code : MonoBehaviour
{
    public static Panel_Nation_Code Instance;

    public Button MenuButton;

    public GameObject ResourcesRowList;

    public Image NationImg;
    public Text TextAmountIndustry;
    public Text TextAmountMetal;
    public Text TextAmountOil;
    public Text TextAmountMaterial;
    public Text TextAmountMoney;
    public Text TextAmountManpower;
    public Text TextRateMetal;
    public Text TextRateOil;
    public Text TextRateMaterial;
    public Text TextRateMoney;
    public Text TextRateManpower;

    /// <summary>
    /// Colors for rates above zero and for rates of zero or below.
    /// </summary>
    public Color PositiveText;
    public Color NegativeText;


    void Awake()
    {
        Instance = this;
    }

    public void Show(Nation nation)
    {
        Color pos = PositiveText;
        Color neg = NegativeText;

        TextAmountIndustry.text = nation.ResourceIndustry.GetComponent<Resource>().Amount.ToString("0.00");
        // Industry has no rate text and always uses the positive color.
        TextAmountIndustry.color = pos;

        TextAmountMetal.text = nation.ResourceMetal.GetComponent<Resource>().Amount.ToString("0.00");
        TextRateMetal.text = nation.ResourceMetal.GetComponent<Resource>().ProductionPerRound.ToString("0.00");
        // Both the amount and the rate take the negative color when the rate is zero or below; a
        // rate of 0.00 with 50.00 stored still shows both in the negative color.
        TextAmountMetal.color = nation.ResourceMetal.GetComponent<Resource>().ProductionPerRound <= 0 ? neg : pos;
        TextRateMetal.color = nation.ResourceMetal.GetComponent<Resource>().ProductionPerRound <= 0 ? neg : pos;

        TextAmountOil.text = nation.ResourceOil.GetComponent<Resource>().Amount.ToString("0.00");
        TextRateOil.text = nation.ResourceOil.GetComponent<Resource>().ProductionPerRound.ToString("0.00");
        TextAmountOil.color = nation.ResourceOil.GetComponent<Resource>().ProductionPerRound <= 0 ? neg : pos;
        TextRateOil.color = nation.ResourceOil.GetComponent<Resource>().ProductionPerRound <= 0 ? neg : pos;

        TextAmountMaterial.text = nation.ResourceMaterial.GetComponent<Resource>().Amount.ToString("0.00");
        TextRateMaterial.text = nation.ResourceMaterial.GetComponent<Resource>().ProductionPerRound.ToString("0.00");
        TextAmountMaterial.color = nation.ResourceMaterial.GetComponent<Resource>().ProductionPerRound <= 0 ? neg : pos;
        TextRateMaterial.color = nation.ResourceMaterial.GetComponent<Resource>().ProductionPerRound <= 0 ? neg : pos;

        TextAmountMoney.text = nation.ResourceMoney.GetComponent<Resource>().Amount.ToString("0.00");
        TextRateMoney.text = nation.ResourceMoney.GetComponent<Resource>().ProductionPerRound.ToString("0.00");
        TextAmountMoney.color = nation.ResourceMoney.GetComponent<Resource>().ProductionPerRound <= 0 ? neg : pos;
        TextRateMoney.color = nation.ResourceMoney.GetComponent<Resource>().ProductionPerRound <= 0 ? neg : pos;

        TextAmountManpower.text = nation.ResourceManpower.GetComponent<Resource>().Amount.ToString("0.00");
        TextRateManpower.text = nation.ResourceManpower.GetComponent<Resource>().ProductionPerRound.ToString("0.00");
        TextAmountManpower.color = nation.ResourceManpower.GetComponent<Resource>().ProductionPerRound <= 0 ? neg : pos;
        TextRateManpower.color = nation.ResourceManpower.GetComponent<Resource>().ProductionPerRound <= 0 ? neg : pos;

        NationImg.sprite = nation.Flag;
        // A nation without its own flag gets the sprite tinted with its nation color; a real flag
        // is drawn untinted with white.
        if (!nation.HasRealFlag)
        {
            NationImg.color = nation.NationColor;
        }
        else
        {
            NationImg.color = Color.white;
        }

        //Create placement divisions request if multiple elements
        if (nation.Production.PlacableDivisions.Count > 1)
        {
            // The request is found by its text, so repeated Show calls create only one.
            if (Panel_Requests.Instance.GetRequestByText("Place all divisions") == null)
            {
                RequestEntry entry = Panel_Requests.Instance.CreateEntry();
                entry.SetText("Place all divisions");
                entry.SetIcon(null);
                // Clicking it enters the placing mapmode with PlaceAllMode set and clears the
                // division requests through Panel_Requests.
                entry.LinkedClick = delegate
                {
                    WorldController.Instance.SwitchMapmode(WorldController.Instance.MapmodePlacing, Player.Instance.Controlling);
                    MapmodePlacing.Instance.PlaceAllMode = true;
                    Panel_Requests.Instance.ClearDivisionEntries();
                };
            }
        }
        //If there is just one placable division, we can delete the place all division request.
        else if (nation.Production.PlacableDivisions.Count == 1)
        {
            //At an initial game setup, request are not setup, so we need to check that
            RequestEntry entry = Panel_Requests.Instance.GetRequestByText("Place all divisions");
            if (entry != null)
            {
                Panel_Requests.Instance.DeleteEntry(entry);

                //Toggling this panel is a very dirty fix for a hardly replicatable bug, where the request panel is overlapping the other players controls
                Panel_Requests.Instance.gameObject.SetActive(false);
                Panel_Requests.Instance.gameObject.SetActive(true);
            }
        }

        //Create for each production element a request
        if (nation.Production.PlacableDivisions.Count > 0)
        {
            // Each placeable division gets its own request once. With zero divisions neither this
            // loop nor the place-all branches above run, so existing requests are kept.
            foreach (GameObject GOdiv in nation.Production.PlacableDivisions)
            {
                if (!Panel_Requests.Instance.EntryExists(GOdiv.GetComponent<Division>()))
                {
                    Panel_Requests.Instance.CreateEntry(GOdiv.GetComponent<Division>());
                }
            }
        }

        if (Player.Instance.Controlling != null)
        {
            // The ICBM panel shows only when the controlled nation has missiles left without a
            // target and CountOwnedAndControlledProvinces returns more than zero; 2 ICBMs with 2
            // targets hides it.
            bool hasProvinces = WorldController.Instance.CountOwnedAndControlledProvinces(Player.Instance.Controlling) > 0;
            if (Player.Instance.Controlling.ICBMs - Player.Instance.Controlling.ICBMTargets.Count > 0 && hasProvinces)
            {
                Panel_ICBMs.Instance.gameObject.SetActive(true);
                // The title is refreshed every time the panel is made visible here.
                Panel_ICBMs.Instance.Show();
            }
            else
            {
                Panel_ICBMs.Instance.gameObject.SetActive(false);
            }
        }
        else
        {
            Panel_ICBMs.Instance.gameObject.SetActive(false);
        }
    }

    public void Flag_Click()
    {
        if (Player.Instance.Controlling != null)
        {
            // Centers the main camera on the controlled nation, which need not be the nation last
            // shown.
            WorldController.Instance.CenterCameraOn(MainCamera.CameraInstance, Player.Instance.Controlling);
        }
    }
}
