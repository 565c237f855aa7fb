/*
 * Lets a nation buy units from a market offer. Show stores the buyer and the offer and fills in
 * the icons and prices. Update reads that offer each frame to cap the typed amount and show the
 * total cost. Buy_Click asks MarketController whether the trade is possible and, if it is, carries
 * it out, refreshes both nations' resources and the market and nation panels, and closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupOfferBuy : PopupGeneral {
    Nation nation;
    MarketOffer offer;
    public Image ImgSelling, ImgPrice;
    public InputField InputBuy;
    public Text TxtAvailable, TxtPrice, TxtPriceTotal;

    private void Awake() {
        InputBuy.text = "0.00";
    }
    public override void Update() {
        if (InputBuy.isFocused) {
            // Removing '-' while the field is being edited keeps the amount non-negative.
            InputBuy.text = InputBuy.text.Replace("-", string.Empty);
        }
        float units;
        // Unparsable text leaves units at 0, so the total shows 0.
        float.TryParse(InputBuy.text, out units);
        // E.g. typing 50 when 12.5 are available resets the field to 12.50.
        if (units > offer.MaxUnits) {
            units = offer.MaxUnits;
            InputBuy.text = units.ToString("0.00");
        }
        TxtPriceTotal.text = "(Total costs: " + (offer.CostsPerUnit * units) + ")";
    }

    public void Show(Nation nation, MarketOffer offer) {
        this.nation = nation;
        this.offer = offer;
        ImgSelling.sprite = offer.Offering.Icon;
        ImgPrice.sprite = offer.WannaHave.Icon;
        TxtAvailable.text = offer.MaxUnits.ToString("0.00");
        TxtPrice.text = offer.CostsPerUnit.ToString("0.00");
    }
    public void Buy_Click() {
        InputBuy.DeactivateInputField();
        Nation otherNation = null;
        float units;
        float.TryParse(InputBuy.text, out units);
        if (MarketController.Instance.CanBuy(offer, units, nation, true, true)) {
            otherNation = offer.Seller;
            MarketController.Instance.LetBuy(offer, units, nation);
        } else {
            // On failure nothing is bought and the popup stays open.
            Can_Popups_Code.CreatePopupInfo("Information", "Your nation does not have enough ressources for this trade.", false, Player.Instance.Controlling);
            return;
        }
        nation.UpdateNationalResources();
        if (otherNation != null) {
            otherNation.UpdateNationalResources();
        }
        Panel_Nation_Code.Instance.Show(Player.Instance.Controlling);
        PopupMarket.Instance.Show(Player.Instance.Controlling);
        Close();
    }
    /// <summary>
    /// Fills in the full available amount and goes through the same check as a typed amount.
    /// </summary>
    public void BuyAll_Click() {
        InputBuy.text = offer.MaxUnits.ToString("0.00");
        Buy_Click();
    }
    public void Cancel_Click() {
        Close();
    }
}
