using UnityEngine;
using System.Xml;

public class MarketOffer : MonoBehaviour, XMLManageable
{
    public Nation Seller;
    public Resource Offering;

    public Resource WannaHave;
    public float MaxUnits, CostsPerUnit;

    int AgeInRounds;
    public int GetAgeInRounds() { return AgeInRounds; }

    public void IncreaseAge() { AgeInRounds++; }

    public XmlElement GetXMLElement(XmlDocument document)
    {
        XmlElement offer = document.CreateElement("offer");
        {
            offer.SetAttribute("seller", Seller.GetComponent<UIDContainer>().UID);
            offer.SetAttribute("maxUnits", MaxUnits.ToString());
            offer.SetAttribute("costsPerUnit", CostsPerUnit.ToString());
            offer.SetAttribute("ageInRounds", AgeInRounds.ToString());
            offer.SetAttribute("offering", Offering.ResourceName.Replace(' ', '_'));
            offer.SetAttribute("wannaHave", WannaHave.ResourceName.Replace(' ', '_'));
        }
        return offer;
    }

    public void ParseFromXML(XmlElement element)
    {
        Seller = WorldController.Instance.GetNationByUID(element.GetAttribute("seller"));
        MaxUnits = float.Parse(element.GetAttribute("maxUnits"));
        CostsPerUnit = float.Parse(element.GetAttribute("costsPerUnit"));
        AgeInRounds = int.Parse(element.GetAttribute("ageInRounds"));
        Offering = Seller.GetResourceByName(element.GetAttribute("offering").Replace('_', ' '));
        WannaHave = Seller.GetResourceByName(element.GetAttribute("wannaHave").Replace('_', ' '));
    }
}
