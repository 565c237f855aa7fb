using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

/// <summary>
/// Provides information about a diplomatic contract, e.g. an offered peace-treaty or an alliance with several members.
/// </summary>
public class Panel_Contract_Details : MonoBehaviour
{
    private ContractGeneral lastShown;

    public static Panel_Contract_Details Instance;

    public Text Description;
    public GameObject Panel_Gen;
    public UnityEngine.UI.GridLayoutGroup NationsGrid;
    public GameObject FlagPrefab;

    // Used by contracts that require offers on both sides. This includes trade and peace.
    public List<Image> FlagsLeft;
    public List<Image> FlagsRight;

    public Button ButtonCancel;

    // Used by peace.
    public Text MetalText;
    public Image MetalArrowLeft;
    public Image MetalArrowRight;

    public Text OilText;
    public Image OilArrowLeft;
    public Image OilArrowRight;

    public Text MaterialText;
    public Image MaterialArrowLeft;
    public Image MaterialArrowRight;

    public Text MoneyText;
    public Image MoneyArrowLeft;
    public Image MoneyArrowRight;

    public Color ArrowGreen;
    public Color ArrowStandard;

    void Awake()
    {
        Instance = this;
        Panel_Gen.SetActive(false);
        FlagPrefab.SetActive(false);

        // The cancel row starts hidden. Show turns it on only when the contract allows the player
        // to cancel.
        this.ButtonCancel.transform.parent.gameObject.SetActive(false);
    }

    public void Btn_Cancel_Click()
    {
        // Cancel before refreshing the diplomacy popup so the rebuilt contract list no longer
        // includes this contract.
        Player.Instance.Controlling.Diplomacy.Cancel(lastShown);
        Hide();
        PopupDiplomacy.Instance.UpdateContracts(PopupDiplomacy.Instance.GetSelectedNation());
        PopupDiplomacy.Instance.UpdateActionButtons();
    }

    public void Hide()
    {
        ButtonCancel.transform.parent.gameObject.SetActive(false);
    }

    public void Show(ContractGeneral contract)
    {
        // Hide the row first so a cancel option from the previously shown contract cannot carry
        // over.
        ButtonCancel.transform.parent.gameObject.SetActive(false);

        if (contract.Members.Contains(Player.Instance.Controlling))
        {
            if (contract.CanBeCancelled && !contract.CanBeCancelledBySenderOnly)
            {
                ButtonCancel.transform.parent.gameObject.SetActive(true);
            }
            // For sender-only cancellation, the button appears only for the nation stored in
            // CanBeCancelledBy.
            if (contract.CanBeCancelled && contract.CanBeCancelledBySenderOnly && contract.CanBeCancelledBy == Player.Instance.Controlling)
            {
                ButtonCancel.transform.parent.gameObject.SetActive(true);
            }
        }

        // Btn_Cancel_Click cancels this contract, so it must be set on every Show.
        lastShown = contract;

        Panel_Gen.SetActive(true);
        ShowGeneral(contract);
    }

    private void ShowGeneral(ContractGeneral contract)
    {
        Description.text = contract.Description;

        // The template is active while it is cloned so the copies start active. It is turned off
        // again afterwards so it never shows as a flag itself.
        FlagPrefab.SetActive(true);

        // Delete all previous flags
        for (int i = 1; i < NationsGrid.transform.childCount; i++)
            // The first child is the prefab itself.
            if (NationsGrid.transform.GetChild(i) != null)
                Destroy(NationsGrid.transform.GetChild(i).gameObject);

        // Create one flag for each nation
        foreach (Nation nation in contract.Members)
        {
            GameObject objFlag = Instantiate(FlagPrefab);
            // SetParent keeps the world transform by default, so scale and local position are
            // reset to fit the grid.
            objFlag.transform.SetParent(NationsGrid.transform);
            objFlag.transform.localScale = Vector3.one;
            objFlag.transform.localPosition = Vector3.zero;

            // Set flag sprite to corresponding nation flag..
            objFlag.GetComponent<Image>().sprite = nation.Flag;

            // Use nation color if no real flag is present..
            if (!nation.HasRealFlag)
                objFlag.GetComponent<Image>().color = nation.NationColor;
            else
                objFlag.GetComponent<Image>().color = Color.white;
        }
        FlagPrefab.SetActive(false);
    }
}
