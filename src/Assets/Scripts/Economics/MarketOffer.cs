/*
 * Describes one trade offer: a Seller nation gives units of Offering in exchange for WannaHave at
 * CostsPerUnit per unit, for at most MaxUnits units, and the offer counts the rounds it has
 * existed. The offer is written to and read from an "offer" XML element. The seller is stored by
 * UID, and resource names are stored with spaces turned into underscores and turned back when
 * read.
 */
using UnityEngine;
using System.Xml;
using System.Globalization;

public class MarketOffer : MonoBehaviour, XMLManageable
{
    public Nation Seller;
    public Resource Offering;

    public Resource WannaHave;
    /// <summary>
    /// MaxUnits is the number of units still for sale, and CostsPerUnit is the amount of WannaHave
    /// charged for each unit.
    /// </summary>
    public float MaxUnits, CostsPerUnit;

    int AgeInRounds;
    public int GetAgeInRounds() { return AgeInRounds; }

    public void IncreaseAge() { AgeInRounds++; }

    public XmlElement GetXMLElement(XmlDocument document)
    {
        XmlElement offer = document.CreateElement("offer");
        {
            offer.SetAttribute("seller", Seller.GetComponent<UIDContainer>().UID);
            // Numbers are written with the invariant culture, so a decimal separator saved under
            // one locale parses the same under another.
            offer.SetAttribute("maxUnits", MaxUnits.ToString(CultureInfo.InvariantCulture));
            offer.SetAttribute("costsPerUnit", CostsPerUnit.ToString(CultureInfo.InvariantCulture));
            offer.SetAttribute("ageInRounds", AgeInRounds.ToString());
            offer.SetAttribute("offering", Offering.ResourceName.Replace(' ', '_'));
            offer.SetAttribute("wannaHave", WannaHave.ResourceName.Replace(' ', '_'));
        }
        return offer;
    }

    public void ParseFromXML(XmlElement element)
    {
        // The seller is resolved first because both resources are looked up among that seller's
        // own resources, so the nation must already be loaded.
        Seller = WorldController.Instance.GetNationByUID(element.GetAttribute("seller"));
        MaxUnits = float.Parse(element.GetAttribute("maxUnits"), CultureInfo.InvariantCulture);
        CostsPerUnit = float.Parse(element.GetAttribute("costsPerUnit"), CultureInfo.InvariantCulture);
        AgeInRounds = int.Parse(element.GetAttribute("ageInRounds"));
        Offering = Seller.GetResourceByName(element.GetAttribute("offering").Replace('_', ' '));
        WannaHave = Seller.GetResourceByName(element.GetAttribute("wannaHave").Replace('_', ' '));
    }
}
