/*
 * Shows an incoming diplomatic contract offer together with the flags of the nations involved, and
 * lets the player accept or decline it. When the message is marked processed elsewhere, the popup
 * closes itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupContractRequest : PopupGeneral {

    public Text Title;
    public Text Content;
    public Button BtnAccept;
    public Button BtnDecline;
    public Toggle ToggleAutoAccept;
    public Image Icon;
    public GameObject IconList;
    public GameObject PanelAutoAccept;

    protected DiplomaticMessage request;

    /// <summary>
    /// Checked every frame, so a request processed by any other path closes this popup.
    /// </summary>
    public override void Update() {
        if (request.AlreadyProcessed) {
            Close();
        }
    }

    public virtual void Show(DiplomaticMessage request, params Nation[] nations) {
        this.request = request;
        Title.text = request.RelatedContract.ContractName;
        Content.text = "They are offering us a diplomatic contract: " + request.RelatedContract.ContractName;
        // The auto-accept option is shown only for contracts that allow it, and Accept_Click reads
        // its visibility.
        PanelAutoAccept.SetActive(request.RelatedContract.PlayerAutoAcceptable);
        if (request.RelatedContract is ContractPeace) {
            var pc = (ContractPeace)request.RelatedContract;
            Content.text += " with the following conditions:\n" + pc.GetConditions();
            Content.text += ".";

            // For peace contracts, decline is disabled when the player's warpoints against the
            // sender equal -100 or the player controls no provinces.
            if (Player.Instance.Controlling.GetComponent<AIMain>().GetWarpoints(request.Sender) == -100 || WorldController.Instance.GetControlledProvinces_Internal(Player.Instance.Controlling).Count == 0) {
                BtnDecline.interactable = false;
            }
        }
        IconList = Icon.transform.parent.gameObject;

        CreateIcons(nations);
    }

    /// <summary>
    /// Clones the hidden Icon template into its parent, one per nation. If nations is null, no
    /// icons are made. Nations without a real flag tint the sprite in their colour; white leaves a
    /// real flag unchanged.
    /// </summary>
    private void CreateIcons(Nation[] nations) {
        Icon.gameObject.SetActive(false);
        if (nations != null) {
            foreach (var nation in nations) {
                var go = GameObject.Instantiate(Icon.gameObject);
                go.SetActive(true);
                go.transform.SetParent(IconList.transform);

                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;

                go.GetComponent<Image>().sprite = nation.Flag;
                if (!nation.HasRealFlag) go.GetComponent<Image>().color = nation.NationColor;
                else go.GetComponent<Image>().color = Color.white;
            }
        }
    }

    public void Accept_Click() {
        Player.Instance.Controlling.Diplomacy.Accept(request);
        WorldController.Instance.UpdateCurrentMapmode(Player.Instance.Controlling);
        // Auto-accept is recorded for this sender and contract name only when the option was
        // visible and ticked.
        if (PanelAutoAccept.activeSelf && ToggleAutoAccept.isOn) {
            Player.Instance.AddContractToAutoAccept(request.Sender, request.RelatedContract.ContractName);
        }
        Panel_Requests.Instance.ClearObsolete();
        Close();      
    }

    public void Decline_Click() {
        Player.Instance.Controlling.Diplomacy.Refuse(request);
        Close();
    }

}
