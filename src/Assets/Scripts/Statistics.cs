/*
 * Scores one nation in four categories (military, economy, technology and territory) and sums them
 * into an overall rating. Each update overwrites the current value and raises the matching highest
 * value when it is exceeded, so during play the highest fields only grow until a load replaces
 * them. UpdateRating runs the four category updates before summing, and both sets of values
 * round-trip through XML attributes.
 */
using System.Xml;
using System.Globalization;
using UnityEngine;

public class Statistics : MonoBehaviour, XMLManageable {

    public float CurrentMilitary, CurrentEco, CurrentTech, CurrentTerritory, CurrentRating;
    public float HighestMilitary, HighestEco, HighestTech, HighestTerritory, HighestRating;

    private Nation ParentNation;

    private void Awake() {
        ParentNation = GetComponent<Nation>();
    }

    public void UpdateRatingMilitary() {
        float count = 0;
        // A nation missing from the world's nation list scores 0 here, as it does in the economy
        // and territory ratings.
        if (WorldController.Instance.Nations.Contains(ParentNation)) {
            foreach (Corps corps in WorldController.Instance.CorpsList) {
                if (corps.OwnedBy == ParentNation) {
                    count += corps.GetOrg();
                }
            }
        }
        // Ten percent of the summed GetOrg values of the nation's corps, so three corps at 50 each
        // give 15.
        CurrentMilitary = count * 0.1f;
        if (CurrentMilitary > HighestMilitary) {
            HighestMilitary = CurrentMilitary;
        }
    }

    public void UpdateRatingEco() {
        float metal = 0, oil = 0, material = 0, money = 0, manpower = 0, industry = 0;
        if (WorldController.Instance.Nations.Contains(ParentNation)) {
            // Refreshes the national totals before reading them.
            ParentNation.UpdateNationalResources();
            metal = ParentNation.ResourceMetal.GetComponent<Resource>().Amount;
            oil = ParentNation.ResourceOil.GetComponent<Resource>().Amount;
            material = ParentNation.ResourceMaterial.GetComponent<Resource>().Amount;
            money = ParentNation.ResourceMoney.GetComponent<Resource>().Amount;
            manpower = ParentNation.ResourceManpower.GetComponent<Resource>().Amount;
            industry = ParentNation.ResourceIndustry.GetComponent<Resource>().Amount;
        }
        // Raw resources weigh 0.001 each while industry weighs 2, so 5000 units of resources in
        // total plus 10 industry give 5 + 20 = 25.
        CurrentEco = (metal + oil + material + money + manpower) * 0.001f + (industry * 2);
        if (CurrentEco > HighestEco) {
            HighestEco = CurrentEco;
        }
    }

    /// <summary>
    /// Sums the levels of all technologies; unlike the other ratings it doesn't check whether the
    /// nation is still in the world list.
    /// </summary>
    public void UpdateRatingTech() {
        float sum = 0;
        foreach(GameObject tech in ParentNation.Research.Technologies) {
            sum += tech.GetComponent<Technology>().Level;
        }
        CurrentTech = sum;
        if (CurrentTech > HighestTech) {
            HighestTech = CurrentTech;
        }
    }

    public void UpdateRatingTerritory() {
        int owned = 0, controlled = 0;
        if (WorldController.Instance.Nations.Contains(ParentNation)) {
            owned = WorldController.Instance.GetOwnedProvinces_Internal(ParentNation).Count;
            controlled = WorldController.Instance.GetControlledProvinces_Internal(ParentNation).Count;
        }
        // Takes the larger of the owned and controlled province counts, so owning 12 and
        // controlling 9 gives 12.
        CurrentTerritory = Mathf.Max(owned, controlled);
        if (CurrentTerritory > HighestTerritory) {
            HighestTerritory = CurrentTerritory;
        }
    }

    public void UpdateRating() {
        UpdateRatingMilitary();
        UpdateRatingEco();
        UpdateRatingTech();
        UpdateRatingTerritory();

        // Each category is recomputed just above, so the sum uses this call's values; the highest
        // rating tracks the best sum, not the sum of the category highs.
        CurrentRating = CurrentMilitary + CurrentEco + CurrentTech + CurrentTerritory;
        if (CurrentRating > HighestRating) {
            HighestRating = CurrentRating;
        }
    }

    public XmlElement GetXMLElement(XmlDocument document) {
        XmlElement res = document.CreateElement("statistics");

        // The invariant culture keeps the decimal separator fixed, so a save written under one
        // locale parses under another.
        res.SetAttribute("currentMilitary", CurrentMilitary.ToString(CultureInfo.InvariantCulture));
        res.SetAttribute("currentEco", CurrentEco.ToString(CultureInfo.InvariantCulture));
        res.SetAttribute("currentTech", CurrentTech.ToString(CultureInfo.InvariantCulture));
        res.SetAttribute("currentTerritory", CurrentTerritory.ToString(CultureInfo.InvariantCulture));
        res.SetAttribute("currentRating", CurrentRating.ToString(CultureInfo.InvariantCulture));

        res.SetAttribute("highestMilitary", HighestMilitary.ToString(CultureInfo.InvariantCulture));
        res.SetAttribute("highestEco", HighestEco.ToString(CultureInfo.InvariantCulture));
        res.SetAttribute("highestTech", HighestTech.ToString(CultureInfo.InvariantCulture));
        res.SetAttribute("highestTerritory", HighestTerritory.ToString(CultureInfo.InvariantCulture));
        res.SetAttribute("highestRating", HighestRating.ToString(CultureInfo.InvariantCulture));

        return res;
    }

    public void ParseFromXML(XmlElement element) {
        // Expects all ten attributes written by GetXMLElement; a missing or malformed one makes
        // float.Parse throw.
        CurrentMilitary = float.Parse(element.GetAttribute("currentMilitary"), CultureInfo.InvariantCulture);
        CurrentEco = float.Parse(element.GetAttribute("currentEco"), CultureInfo.InvariantCulture);
        CurrentTech = float.Parse(element.GetAttribute("currentTech"), CultureInfo.InvariantCulture);
        CurrentTerritory = float.Parse(element.GetAttribute("currentTerritory"), CultureInfo.InvariantCulture);
        CurrentRating = float.Parse(element.GetAttribute("currentRating"), CultureInfo.InvariantCulture);

        HighestMilitary = float.Parse(element.GetAttribute("highestMilitary"), CultureInfo.InvariantCulture);
        HighestEco = float.Parse(element.GetAttribute("highestEco"), CultureInfo.InvariantCulture);
        HighestTech = float.Parse(element.GetAttribute("highestTech"), CultureInfo.InvariantCulture);
        HighestTerritory = float.Parse(element.GetAttribute("highestTerritory"), CultureInfo.InvariantCulture);
        HighestRating = float.Parse(element.GetAttribute("highestRating"), CultureInfo.InvariantCulture);
    }
}
