/*
 * Creates a market offer for a nation or edits an existing one. Two toggle groups choose the
 * resource sold and the resource wanted, and they are matched by their label text. Show fills the
 * toggles and amount from an existing offer and reveals the delete button. Create_Click builds or
 * reuses an offer through MarketController, fills in the seller, amount and resources, and merges
 * the result into any similar offer.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PopupOfferCreate : PopupGeneral {
    /// <summary>
    /// Null when creating. Show sets it when editing, and Create_Click may replace it with an
    /// existing similar offer.
    /// </summary>
    Nation nation;
    MarketOffer offer;
    public ToggleGroup TogglesSell, TogglesPrice;
    public List<Toggle> TogglesSellList, TogglesPriceList;
    public InputField InputAmountToSell;
    public Text BtnCreateCaption, WindowCaption;
    public Button ButtonDelete;

    private void Awake() {
        
    }
    public override void Update() {
        if (InputAmountToSell.isFocused) {
            InputAmountToSell.text = InputAmountToSell.text.Replace("-", string.Empty);
        }
    }

    /// <summary>
    /// Captions and the delete button are reset to create mode first, so only the edit branch below
    /// changes them.
    /// </summary>
    public void Show(Nation nation, MarketOffer offer = null) {
        this.nation = nation;
        this.offer = offer;
        WindowCaption.text = "Create offer";
        BtnCreateCaption.text = "Create";
        ButtonDelete.gameObject.SetActive(false);
        //Editing an offer.
        if (offer != null) {
            WindowCaption.text = "Edit offer";
            BtnCreateCaption.text = "Update";
            //Mark the current selected resource.
            foreach (Toggle toggle in TogglesSellList) {
                // Toggles are matched by their Label child's text against the resource name. A
                // Material toggle also matches any resource flagged as material, and the first
                // match ends the search.
                if (toggle.transform.Find("Label").GetComponent<Text>().text == offer.Offering.ResourceName) {
                    toggle.isOn = true;
                    break;
                } else if (toggle.transform.Find("Label").GetComponent<Text>().text == "Material" && offer.Offering.Material) {
                    toggle.isOn = true;
                    break;
                }
            }
            foreach (Toggle toggle in TogglesPriceList) {
                if (toggle.transform.Find("Label").GetComponent<Text>().text == offer.WannaHave.ResourceName) {
                    toggle.isOn = true;
                    break;
                } else if (toggle.transform.Find("Label").GetComponent<Text>().text == "Material" && offer.WannaHave.Material) {
                    toggle.isOn = true;
                    break;
                }
            }
            InputAmountToSell.text = offer.MaxUnits.ToString("0.00");
            ButtonDelete.gameObject.SetActive(true);
        }
    }
    void DebugDropdowns(GameObject start) {
        foreach (Transform child in start.transform) {
            Canvas canvas = child.GetComponent<Canvas>();
            if (canvas != null) {
                if (canvas.overrideSorting) {
                    canvas.overrideSorting = false;
                }
            }
            DebugDropdowns(child.gameObject);
        }
    }
    public void Delete_Click() {
        MarketController.Instance.DeleteOffer(offer);
        PopupMarket.Instance.Show(nation);
        Close();
    }
    public void Cancel_Click() {
        Close();
    }
    public void Create_Click() {
        float amount;
        // An unparsable amount does nothing and leaves the popup open.
        if (!float.TryParse(InputAmountToSell.text, out amount)) {
            return;
        }
        //Editing/Creating an offer?
        if (offer == null) {
            offer = MarketController.Instance.CreateOffer();
        }

        //Check if we already have an offer with the same specifications.
        List<MarketOffer> similar = MarketController.Instance.GetSimilarOffers(offer);
        // If MarketController reports a similar offer, the current one is deleted and the first
        // similar offer is filled in instead.
        if (similar.Count > 0) {
            MarketController.Instance.DeleteOffer(offer);
            offer = similar[0];
        }

        //Fill in the offer.
        offer.Seller = nation;
        offer.MaxUnits = amount;
        // The price is fixed at 1, so in the buy popup the total cost equals the number of units
        // bought.
        offer.CostsPerUnit = 1f;
        //Figure out what is being sold.
        foreach (Toggle toggle in TogglesSell.ActiveToggles()) {
            if (toggle.isOn) {
                if (toggle.transform.Find("Label").GetComponent<Text>().text == "Metal") {
                    offer.Offering = nation.ResourceMetal.GetComponent<Resource>();
                }
                if (toggle.transform.Find("Label").GetComponent<Text>().text == "Oil") {
                    offer.Offering = nation.ResourceOil.GetComponent<Resource>();
                }
                if (toggle.transform.Find("Label").GetComponent<Text>().text == "Material") {
                    offer.Offering = nation.ResourceMaterial.GetComponent<Resource>();
                }
                if (toggle.transform.Find("Label").GetComponent<Text>().text == "Money") {
                    offer.Offering = nation.ResourceMoney.GetComponent<Resource>();
                }
            }
        }
        foreach (Toggle toggle in TogglesPrice.ActiveToggles()) {
            if (toggle.isOn) {
                if (toggle.transform.Find("Label").GetComponent<Text>().text == "Metal") {
                    offer.WannaHave = nation.ResourceMetal.GetComponent<Resource>();
                }
                if (toggle.transform.Find("Label").GetComponent<Text>().text == "Oil") {
                    offer.WannaHave = nation.ResourceOil.GetComponent<Resource>();
                }
                if (toggle.transform.Find("Label").GetComponent<Text>().text == "Material") {
                    offer.WannaHave = nation.ResourceMaterial.GetComponent<Resource>();
                }
                if (toggle.transform.Find("Label").GetComponent<Text>().text == "Money") {
                    offer.WannaHave = nation.ResourceMoney.GetComponent<Resource>();
                }
            }
        }

        //Merge into a similar offer, if one exists.
        similar = MarketController.Instance.GetSimilarOffers(offer);
        if (similar.Count > 0) {
            similar[0].MaxUnits += offer.MaxUnits;
            MarketController.Instance.DeleteOffer(offer);
        }
        PopupMarket.Instance.Show(nation);
        Close();
    }
}
