/*
 * Lets the player propose peace to a target nation as a white peace, an annexation, or conditions
 * that claim provinces and take a share of resources. Show counts the target's provinces that the
 * player controls, which caps the claim input. Update clamps both inputs and shows the war score
 * the chosen conditions need. Each accepted action instantiates a peace contract, fills it in,
 * sends it through the player's diplomacy to the target, destroys the local contract object and
 * closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupPeace : PopupGeneral {
    Nation Target;
    public InputField TakeResources;
    public InputField ClaimProvinces;
    public Text ClaimProvincesTxt, WarscoreTxt;
    public Button BtnWhitePeace, BtnAnnex, BtnSendConditions;
    Text BtnSendConditionsTxt;
    /// <summary>
    /// Counts provinces owned by the target but controlled by the player; this is the upper bound
    /// for the claim input.
    /// </summary>
    int MaxClaimableProvinces;

    private void Awake() {
        BtnSendConditionsTxt = BtnSendConditions.transform.Find("Text").GetComponent<Text>();
    }

    public override void Update() {
        int value;
        if (!string.IsNullOrEmpty(TakeResources.text)) {
            int.TryParse(TakeResources.text, out value);
            // The resource share is a percentage clamped to 0 to 100; e.g. 150 becomes 100, and
            // unparsable text becomes 0.
            TakeResources.text = Mathf.Clamp(value, 0, 100).ToString("0"); 
        }
        if (!string.IsNullOrEmpty(ClaimProvinces.text)) {
            int.TryParse(ClaimProvinces.text, out value);
            ClaimProvinces.text = Mathf.Clamp(value, 0, MaxClaimableProvinces).ToString("0"); 
        }
        BtnSendConditionsTxt.text = "Peace with conditions (requires " + GetRequiredScore().ToString("0") + "%)";
    }
    public void Show(Nation target) {
        Target = target;
        MaxClaimableProvinces = 0;
        //Check maximum ClaimProvinces.
        foreach(var province in WorldController.Instance.GetOwnedProvinces_Internal(Target)) {
            if(province.ControlledBy == Player.Instance.Controlling) {
                MaxClaimableProvinces++;
            }
        }
        ClaimProvincesTxt.text = "Claim their provinces (" + MaxClaimableProvinces + " max.):";
        //Warscore
        WarscoreTxt.text = "Our war score: " + Player.Instance.Controlling.GetComponent<AIMain>().GetWarpoints(Target) + "%";
    }
    public void WhitePeace_Click() {
        var contract = CreatePeace();
        contract.WhitePeace = true;
        Player.Instance.Controlling.Diplomacy.Send(contract.gameObject, Target);
        Destroy(contract.gameObject);
        Close();
    }
    public void Annex_Click() {
        // Annexation needs a war score of at least 100.
        if (Player.Instance.Controlling.GetComponent<AIMain>().GetWarpoints(Target) >= 100) {
            var contract = CreatePeace();
            contract.Annexation = true;
            Player.Instance.Controlling.Diplomacy.Send(contract.gameObject, Target);
            Destroy(contract.gameObject);
            Close();
        }else {
            Can_Popups_Code.CreatePopupInfo("Annexation", "You need to control all their provinces to claim an annexation.", false, Target);
        }
    }
    public void Send_Click() {
        if (Player.Instance.Controlling.GetComponent<AIMain>().GetWarpoints(Target) >= GetRequiredScore()) {
            var contract = CreatePeace();
            // Update has already clamped the inputs, so the parsed values are capped. The resource
            // percentage becomes a fraction, e.g. 40 becomes 0.4.
            if (!string.IsNullOrEmpty(ClaimProvinces.text)) { contract.ClaimedProvinces = int.Parse(ClaimProvinces.text); } else { contract.ClaimedProvinces = 0; }
            if (!string.IsNullOrEmpty(TakeResources.text)) { contract.TakeResourcesPercent = float.Parse(TakeResources.text)/100; } else { contract.TakeResourcesPercent = 0; }
            Player.Instance.Controlling.Diplomacy.Send(contract.gameObject, Target);
            Destroy(contract.gameObject);
            Close();
        }else {
            Can_Popups_Code.CreatePopupInfo("Peace with conditions", "Your war score must be atleast " + GetRequiredScore() + "% or higher.", false, Target);
        }
    }
    public void BtnCancel_Click() {
        Close();
    }

    ContractPeace CreatePeace() {
        return Instantiate(WorldController.Instance.PrefabContractPeace).GetComponent<ContractPeace>();
    }

    /// <summary>
    /// Adds the claimed share of the target's owned provinces to the resource fraction, caps the
    /// sum at 1 and returns it as a percentage. E.g. claiming 2 of 8 provinces (0.25) plus 30%
    /// gives 55, while 5 of 8 plus 60% goes past 1 and gives 100.
    /// </summary>
    int GetRequiredScore() {
        float score = 0;
        if (!string.IsNullOrEmpty(ClaimProvinces.text)) {
            score += (float.Parse(ClaimProvinces.text) / WorldController.Instance.CountOwnedProvinces(Target));
        }
        if (!string.IsNullOrEmpty(TakeResources.text)) {
            score += (float.Parse(TakeResources.text) / 100);
        }
        score = Mathf.Clamp01(score);
        return (int)(score * 100);
    }
}
