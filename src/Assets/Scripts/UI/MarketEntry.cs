/*
 * Shows one market offer as a UI row: once an offer is linked, Update copies its icons, seller
 * flag and amounts into the row a single time. Clicking opens the create-offer popup for the
 * player's own offer, or the buy popup otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class MarketEntry : MonoBehaviour
{
	public MarketOffer LinkedOffer;
	public Image IconSelling;
	public Image IconPrice;
	public Image IconSeller;
	public Text TxtSelling;
	public Text TxtPricePerUnit;
	/// <summary>
	/// Only Awake sets this, so relinking a different offer later won't redraw the row.
	/// </summary>
	bool dirty;

	void Awake()
	{
		dirty = true;
	}

	void Update()
	{
		if (LinkedOffer != null && dirty)
		{

			IconSelling.sprite = LinkedOffer.Offering.Icon;
			IconPrice.sprite = LinkedOffer.WannaHave.Icon;
			IconSeller.sprite = LinkedOffer.Seller.Flag;
			// A seller without a real flag gets a tint in its nation colour, while white leaves a
			// real flag untinted.
			if (!LinkedOffer.Seller.HasRealFlag)
				IconSeller.color = LinkedOffer.Seller.NationColor;
			else
				IconSeller.color = Color.white;

			// Two decimals, so 3 shows as "3.00".
			TxtSelling.text = LinkedOffer.MaxUnits.ToString("0.00");
			TxtPricePerUnit.text = LinkedOffer.CostsPerUnit.ToString("0.00");	

			dirty = false;
		}
	}

	public void Click()
	{
		if (LinkedOffer.Seller == Player.Instance.Controlling)
		{
			Can_Popups_Code.CreatePopupCreateOffer(Player.Instance.Controlling, LinkedOffer);
		}
		else
		{
			Can_Popups_Code.CreatePopupBuyOffer(Player.Instance.Controlling, LinkedOffer);
		}
	}
}
