/*
 * Lets the player split a nation's available industry points among civil economy, supplies and
 * production through three sliders whose normalized values are kept summing to 1. Show loads the
 * nation's stored shares and needs, and it must run before any slider event, because the handlers
 * read the nation field. Sliders_ValueChanged rebalances the other two sliders whenever one moves,
 * respecting an optional lock on one slider and a cap on supplies, then writes the shares back to
 * the nation's Industry and refreshes the texts. Update greys out the locked slider and pulses the
 * warning icons that UpdateTextValues shows when supplies or production fall short.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PopupIndustry : PopupGeneral
{

    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened popup of this type.
    /// </summary>
    public static PopupIndustry Instance;

    /// <summary>
    /// Re-entry guard: while true, Sliders_ValueChanged skips rebalancing, because assigning
    /// normalizedValue inside that method or in Show can raise the sliders' value-changed events
    /// again.
    /// </summary>
    bool slidersLocked = false;
    /// <summary>
    /// Highest share the supplies slider may hold, set in Show as needed supplies IP divided by
    /// available IP; for example, 30 needed of 120 available gives 0.25.
    /// </summary>
    float MaxSupplySliderValue = 0f;
    /// <summary>
    /// Needed IP values cached by Show; UpdateTextValues compares the current IP against them for
    /// the efficiency texts and the warnings.
    /// </summary>
    float NeededProductionIP = 0f;
    float NeededSuppliesIP = 0f;
    /// <summary>
    /// Pulse phase between 0 and 1, used to fade the warning icons in and out.
    /// </summary>
    float ColorT;
    /// <summary>
    /// Direction of the pulse, +1 or -1, flipped each time ColorT reaches an end.
    /// </summary>
    float ColorF;

    Nation nation;
    Slider SliderCivilEco;
    Slider SliderSupplies;
    Slider SliderProduction;
    /// <summary>
    /// Slider whose value stays fixed during rebalancing; null means no lock. BtnLock_Click sets it
    /// and Show clears it.
    /// </summary>
    Slider LockedSlider;

    /// <summary>
    /// Expected in the order civil economy, supplies, production; Awake reads indices 0 to 2 by
    /// that order.
    /// </summary>
    public List<GameObject> IndustrySliders;
    List<Slider> Sliders;

    public Color LockBtnNormal;
    public Color LockBtnPressed;
    public Color WarnColor;

    //Buttons
    public Button BtnNeededCivilEco, BtnNeededSupplies, BtnNeededProduction;
    public Button BtnLockCivEco, BtnLockSupplies, BtnLockProduction;

    public Text AvailableIPText;

    public Text CivilEcoMetalCosts;
    public Text CivilEcoMaterialCosts;
    public Text SuppliesMetalCosts;
    public Text SuppliesMaterialCosts;
    public Text SuppliesOilCosts;
    public Text CivilEcoMoneyGain;
    public Text CivilEcoResearchCosts;
    public Text CivilEcoValue;
    public Text SuppliesValue;
    public Text ProductionValue;

    public Text SuppliesInformation;
    public Text ProductionInformation;

    public Image WarnIconSupplies;
    public Image WarnIconProduction;

    void Awake()
    {
        PopupIndustry.Instance = this;

        SliderCivilEco = IndustrySliders[0].GetComponent<Slider>();
        SliderSupplies = IndustrySliders[1].GetComponent<Slider>();
        SliderProduction = IndustrySliders[2].GetComponent<Slider>();

        Sliders = new List<Slider>();
        Sliders.Add(SliderCivilEco);
        Sliders.Add(SliderSupplies);
        Sliders.Add(SliderProduction);

        // Starts the pulse fully visible; the first Update pushes ColorT past 1, so it clamps and
        // begins fading.
        ColorT = 1f;
        ColorF = 1f;
    }

    public override void Update()
    {
        base.Update();

        // Only the locked slider is made non-interactable, and all others are re-enabled every
        // frame, so a lock change takes effect on the next frame.
        if (LockedSlider != null)
        {
            LockedSlider.interactable = false;

            foreach (Slider s in Sliders)
            {
                if (s != LockedSlider)
                    s.interactable = true;
            }

            
        }
        else
        {
            foreach (Slider s in Sliders)
            {
                s.interactable = true;
            }
        }

        UpdateWarnIcons();
        // Moves ColorT by one unit per second in the direction of ColorF, so a full fade out and
        // back in takes two seconds.
        ColorT += 1f*Time.deltaTime*ColorF;
        if(ColorT >= 1f)
        {
            ColorT = 1f;
            ColorF *= -1f;
        }
        if(ColorT <= 0f)
        {
            ColorT = 0f;
            ColorF *= -1f;
        }
    }

    void UpdateWarnIcons()
    {
        // Interpolates from fully transparent to WarnColor by the pulse phase; both icons share
        // the same colour.
        Color c = Color.Lerp(Color.clear, WarnColor, ColorT);
        WarnIconSupplies.color = c;
        WarnIconProduction.color = c;
    }

    /// <summary>
    /// Called with the slider that moved. The supplies cap is applied first, even while the guard
    /// is set, and the text and nation panel refresh at the end run on every call.
    /// </summary>
    public void Sliders_ValueChanged(Slider changedSlider)
    {
        if(SliderSupplies.normalizedValue >= MaxSupplySliderValue)
        {
            SuppliesValue.text = MaxSupplySliderValue.ToString("0.00") + " (max.)";
        }
        // Pulls the supplies slider back to the cap, for example to 0.25 when the player drags it
        // to 0.4.
        if(SliderSupplies.normalizedValue > MaxSupplySliderValue)
        {
            SliderSupplies.normalizedValue = MaxSupplySliderValue;
        }

        if (slidersLocked == false)
        {
            Slider sA = null;
            Slider sB = null;

            // sA and sB are the two sliders that did not move.
            if (changedSlider == SliderCivilEco)
            {
                sA = SliderSupplies;
                sB = SliderProduction;
            }
            if (changedSlider == SliderSupplies)
            {
                sA = SliderCivilEco;
                sB = SliderProduction;
            }
            if (changedSlider == SliderProduction)
            {
                sA = SliderCivilEco;
                sB = SliderSupplies;
            }

            slidersLocked = true;

            //No lock
            if (LockedSlider == null)
            {
                // Without a lock, each of the other two sliders absorbs half of the change;
                // oldValueA is kept because sA is overwritten before sB is computed. Example:
                // changed goes from 0.3 to 0.5 with A at 0.3 and B at 0.4, so A becomes
                // 1-0.5-0.4=0.1 and B becomes 1-0.5-0.3=0.2. The total of 0.8 gives ueberschuss
                // -0.2, so each gains 0.1, ending at A 0.2 and B 0.3. The Slider itself clamps
                // every assignment to its range.
                float oldValueA = sA.normalizedValue;
                sA.normalizedValue = 1f - changedSlider.normalizedValue - sB.normalizedValue;
                sB.normalizedValue = 1f - changedSlider.normalizedValue - oldValueA;

                if (sA.normalizedValue + sB.normalizedValue + changedSlider.normalizedValue != 1f)
                {
                    float ueberschuss = (sA.normalizedValue + sB.normalizedValue + changedSlider.normalizedValue) - 1f;
                    sA.normalizedValue -= ueberschuss / 2f;
                    sB.normalizedValue -= ueberschuss / 2f;

                }
            }
            else
            {
                // With a lock, the unlocked other slider takes whatever is left; if the changed
                // slider is itself the locked one, neither branch runs.
                if (LockedSlider == sA)
                {
                    sB.normalizedValue = 1f - changedSlider.normalizedValue - sA.normalizedValue;
                }
                if (LockedSlider == sB)
                {
                    sA.normalizedValue = 1f - changedSlider.normalizedValue - sB.normalizedValue;
                }

                // The changed slider is then pinned to the remainder. Example: A is locked at 0.4
                // and changed is dragged to 0.8, so B = 1-0.8-0.4 clamps to 0, mehrSliderValue is
                // 0.6, and the changed slider is pulled back to 0.6.
                float mehrSliderValue = 1f - (sA.normalizedValue + sB.normalizedValue);
                //Schluss
                if(changedSlider.normalizedValue > mehrSliderValue)
                {
                    changedSlider.normalizedValue = mehrSliderValue;
                }

                //Anfang
                if ((changedSlider.normalizedValue + sA.normalizedValue + sB.normalizedValue) < 1f)
                {
                    float weniger = 1f - (sA.normalizedValue + sB.normalizedValue);
                    changedSlider.normalizedValue = Mathf.Clamp(changedSlider.normalizedValue, weniger, 1f);
                }
            }

            // The shares are stored on the nation only after rebalancing finishes, and only
            // outside the guard.
            nation.Industry.SliderCivilEco = SliderCivilEco.normalizedValue;
            nation.Industry.SliderSupplies = SliderSupplies.normalizedValue;
            nation.Industry.SliderProduction = SliderProduction.normalizedValue;

            slidersLocked = false;

        }

        UpdateTextValues();
        Player.Instance.Controlling.UpdateNationalResources();
        Panel_Nation_Code.Instance.Show(Player.Instance.Controlling);
    }

    /// <summary>
    /// Binds the popup to a nation and reloads its state; the needed buttons also call it to
    /// refresh after they change a share.
    /// </summary>
    public void Show(Nation nation)
    {
        Can_Game_UI_Code.OnlyShowNationPanel();

        this.nation = nation;
        // A need larger than the available amount gives a cap above 1, which never limits the
        // slider.
        MaxSupplySliderValue = nation.Industry.GetNeededSuppliesIP() / nation.ResourceIndustry.GetComponent<Resource>().Amount;
        NeededProductionIP = nation.Industry.GetNeededProductionIP();
        NeededSuppliesIP = nation.Industry.GetNeededSuppliesIP();



        // Resets all three lock buttons to unlocked colours, matching LockedSlider being cleared
        // below, so reopening always starts without a lock.
        Button[] buttons = new Button[] { this.BtnLockCivEco, this.BtnLockSupplies, this.BtnLockProduction };
        foreach (Button B in buttons)
        {
            ColorBlock CBlock = B.colors;
            CBlock.normalColor = this.LockBtnNormal;
            CBlock.highlightedColor = this.LockBtnNormal;
            CBlock.disabledColor = this.LockBtnNormal;
            CBlock.pressedColor = this.LockBtnPressed;
            B.colors = CBlock;
        }

        this.LockedSlider = null;

        this.AvailableIPText.text = nation.ResourceIndustry.GetComponent<Resource>().Amount.ToString("0.00");

        // The guard is on while the stored shares load, so any value-changed handling these
        // assignments trigger does not rebalance and overwrite the later sliders' stored shares
        // with derived ones.
        this.slidersLocked = true;
            this.SliderCivilEco.normalizedValue = nation.Industry.SliderCivilEco;
            this.SliderSupplies.normalizedValue = nation.Industry.SliderSupplies;
            this.SliderProduction.normalizedValue = nation.Industry.SliderProduction;
        this.slidersLocked = false;

        this.UpdateTextValues();
    }

    /// <summary>
    /// Fills all labels from the nation's current IP split. Each cost or gain is a WorldSettings
    /// per-IP rate times the matching IP; for example, a rate of 0.5 with 40 civil IP shows 20.00.
    /// </summary>
    public void UpdateTextValues()
    {
        this.CivilEcoValue.text = this.nation.Industry.GetCivilEcoIP().ToString("0.00");
        this.SuppliesValue.text = this.nation.Industry.GetSuppliesIP().ToString("0.00");
        this.ProductionValue.text = this.nation.Industry.GetProductionIP().ToString("0.00");

        WorldSettings ws = WorldSettings.Instance;
        this.CivilEcoMetalCosts.text = (ws.CostsCivilEcoMetalPerIP * this.nation.Industry.GetCivilEcoIP()).ToString("0.00");
        this.CivilEcoMaterialCosts.text = (ws.CostsCivilEcoMatPerIP * this.nation.Industry.GetCivilEcoIP()).ToString("0.00");
        this.SuppliesMetalCosts.text = (ws.CostsSuppliesMetalPerIP * this.nation.Industry.GetSuppliesIP()).ToString("0.00");
        this.SuppliesMaterialCosts.text = (ws.CostsSuppliesMatPerIP * this.nation.Industry.GetSuppliesIP()).ToString("0.00");
        this.SuppliesOilCosts.text = (ws.CostsSuppliesOilPerIP * this.nation.Industry.GetOilSuppliesIP()).ToString("0.00");
        this.CivilEcoMoneyGain.text = (ws.MoneyPerCivilEcoIP * this.nation.Industry.GetCivilEcoIP()).ToString("0.00");
        this.CivilEcoResearchCosts.text = this.nation.Research.GetFinalCosts().ToString("0.00");

        // The needed buttons show the values cached in Show, not freshly computed ones.
        this.BtnNeededSupplies.transform.Find("Text").GetComponent<Text>().text = this.NeededSuppliesIP.ToString("0.00");
        this.BtnNeededProduction.transform.Find("Text").GetComponent<Text>().text = this.NeededProductionIP.ToString("0.00");

        // Re-adds the max marker after the plain value was written above.
        if (SliderSupplies.normalizedValue >= MaxSupplySliderValue)
        {
            SuppliesValue.text = SuppliesValue.text + " (max.)";
        }

        //Supplies
        float efficiency = 1f;
        // Efficiency is supplied IP divided by needed IP, and 1 when nothing is needed. For
        // example, 15 of 20 shows 75% in yellow, 0 shows red, and full cover or more shows white.
        if (this.NeededSuppliesIP > 0f)
        {
            efficiency = this.nation.Industry.GetSuppliesIP() / this.NeededSuppliesIP;
        }
        this.SuppliesInformation.text = "Army efficiency: " + (efficiency * 100f).ToString("0") + "%.";

        bool warnSupplies= this.nation.Industry.GetSuppliesIP() < this.NeededSuppliesIP;
        // The warning icon's parent is shown only while supplies fall short, and SetActive is
        // called only when the state differs.
        if(WarnIconSupplies.transform.parent.gameObject.activeSelf != warnSupplies)
        {
            WarnIconSupplies.transform.parent.gameObject.SetActive(warnSupplies);
        }

        if (efficiency > 0f && efficiency < 1f)
            SuppliesInformation.color = Color.yellow;
        if (efficiency == 0f)
            SuppliesInformation.color = Color.red;
        if (efficiency >= 1f)
            SuppliesInformation.color = Color.white;

        //Production
        float pEfficiency = 1f;
        // Production follows the same rule: 1 when nothing is needed, otherwise produced IP
        // divided by the need cached in Show.
        if (this.nation.Industry.GetNeededProductionIP() > 0f)
        {
            pEfficiency = this.nation.Industry.GetProductionIP() / this.NeededProductionIP;
        }

        this.ProductionInformation.text = "Our production efficiency is at " + (pEfficiency * 100f).ToString("0") + "%.";

        bool warnProduction = this.nation.Industry.GetProductionIP() < this.NeededProductionIP;
        if (WarnIconProduction.transform.parent.gameObject.activeSelf != warnProduction)
        {
            WarnIconProduction.transform.parent.gameObject.SetActive(warnProduction);
        }

        if (pEfficiency > 0f && pEfficiency < 1f)
            ProductionInformation.color = Color.yellow;
        if (pEfficiency == 0f)
            ProductionInformation.color = Color.red;
        if (pEfficiency >= 1f)
            ProductionInformation.color = Color.white;
    }

    /// <summary>
    /// Sets the supplies share to exactly cover the need, clamped to what is available: 50 needed
    /// of 200 gives 0.25, and 300 needed of 200 gives 1. It then rebalances as if the player had
    /// moved the supplies slider, and Show reloads everything, which also clears any lock.
    /// </summary>
    public void Btn_Supplies_Needed(Button button)
    {
        float supplyIP = this.nation.Industry.GetNeededSuppliesIP();
        supplyIP = Mathf.Clamp(supplyIP, 0f, nation.ResourceIndustry.GetComponent<Resource>().Amount);
        this.nation.Industry.SliderSupplies = supplyIP / nation.ResourceIndustry.GetComponent<Resource>().Amount;
        SliderSupplies.normalizedValue = this.nation.Industry.SliderSupplies;

        Sliders_ValueChanged(SliderSupplies);
        Show(nation);
    }

    /// <summary>
    /// Production counterpart of Btn_Supplies_Needed with the same clamp, rebalancing and reload;
    /// production has no cap other than the available IP.
    /// </summary>
    public void Btn_Production_Needed(Button button)
    {
        float productionIP = this.nation.Industry.GetNeededProductionIP();
        productionIP = Mathf.Clamp(productionIP, 0f, nation.ResourceIndustry.GetComponent<Resource>().Amount);
        this.nation.Industry.SliderProduction = productionIP / nation.ResourceIndustry.GetComponent<Resource>().Amount;
        this.SliderProduction.normalizedValue = this.nation.Industry.SliderProduction;

        Sliders_ValueChanged(SliderProduction);
        Show(nation);
    }

    /// <summary>
    /// Recalculates the player's resources after the new split before closing, so the nation panel
    /// shows the updated figures.
    /// </summary>
    public void Close_Click()
    {
        WorldController.Instance.UpdateCurrentMapmode(Player.Instance.Controlling);
        Can_Game_UI_Code.Instance.gameObject.SetActive(true);
        Panel_Controlmenu.Instance.gameObject.SetActive(false);
        Player.Instance.Controlling.UpdateNationalResources();
        Panel_Nation_Code.Instance.Show(Player.Instance.Controlling);

        Close();
    }

    /// <summary>
    /// Toggles a lock, using the button's normal colour as its state. A button showing
    /// LockBtnNormal becomes locked and resets the other two to normal, so at most one slider is
    /// locked; clicking the locked button again clears the lock.
    /// </summary>
    public void BtnLock_Click(Button clickedBtn)
    {
        ColorBlock CBlock = clickedBtn.colors;
        if (CBlock.normalColor == this.LockBtnNormal)
        {
            CBlock.normalColor = this.LockBtnPressed;
            CBlock.highlightedColor = this.LockBtnPressed;
            CBlock.disabledColor = this.LockBtnPressed;
            CBlock.pressedColor = this.LockBtnPressed * 0.5f;
            clickedBtn.colors = CBlock;

            Button[] buttons = new Button[] { this.BtnLockCivEco, this.BtnLockSupplies, this.BtnLockProduction };
            foreach (Button B in buttons)
            {
                if (B != clickedBtn)
                {
                    ColorBlock CB = B.colors;
                    CB.normalColor = this.LockBtnNormal;
                    CB.highlightedColor = this.LockBtnNormal;
                    CB.disabledColor = this.LockBtnNormal;
                    CB.pressedColor = this.LockBtnPressed * 0.5f;
                    B.colors = CB;
                }
            }

            // A button that is none of the three leaves LockedSlider unchanged.
            if(clickedBtn == BtnLockCivEco)
            {
                LockedSlider = SliderCivilEco;
            }
            if (clickedBtn == BtnLockSupplies)
            {
                LockedSlider = SliderSupplies;
            }
            if (clickedBtn == BtnLockProduction)
            {
                LockedSlider = SliderProduction;
            }
        }
        else
        {
            CBlock.normalColor = this.LockBtnNormal;
            CBlock.highlightedColor = this.LockBtnNormal;
            CBlock.disabledColor = this.LockBtnNormal;
            CBlock.pressedColor = this.LockBtnPressed * 0.5f;
            clickedBtn.colors = CBlock;
            LockedSlider = null;
        }
    }

    /// <summary>
    /// Shows the help text in a tooltip sized to 70% of the popup canvas's width and 90% of its
    /// height.
    /// </summary>
    public void Help_Click()
    {
        RectTransform prt = Can_Popups_Code.Instance.GetComponent<RectTransform>();
        string text = "Industry menu\n";
        text += "\n";
        text += "Here you can distribute your industrial points into 3 areas: Civil economy, supplies and production.\n";
        text += "\n\n";
        text += "Civil economy: This is responsible for generating money. The more industry points you invest here, the more money you will get per round. Investing in this area will cost you small amounts of metal and industrial material.";
        text += "\n\n";
        text += "Supplies: Invest in this area, when you have a standing army that shall be able to fight and operate.";
        text += "\n\n";
        text += "Production: Every division or structure that you are building needs a certain amount of industry points per round. In this area you can cover the amount of needed industry points to guarantee that your objects in production will progress.";

        Can_Tooltips.Instance.CreateTooltip(text, prt.rect.width * 0.7f, prt.rect.height * 0.9f);
    }
}
