/*
 * Holds the name, costs and build progress of a buildable item. Only the name, rounds left and the
 * linked province's UID are saved. Loading relinks the enhancement by matching BuildName among
 * that province's enhancements.
 */
using System.Xml;
using UnityEngine;

public class Buildable : MonoBehaviour, XMLManageable
{
	public string BuildName;

	public string Information;

	public Sprite Sprite;

	public bool Locked;

	public float CostsMetal;

	public float CostsMaterial;

	public float CostsOil;

	public float CostsMoney;

	public float CostsManpower;

	public float CostsIndustryPerRound;

	public int RoundsLeft;

	public int RoundsToBuild;

	public ProvinceEnhancement LinkedEnhancement;

	public XmlElement GetXMLElement(XmlDocument document)
	{
		XmlElement xmlElement = document.CreateElement("buildable");
		// Spaces are saved as underscores and restored on load, so a name that already contains
		// underscores comes back with spaces.
		xmlElement.SetAttribute("name", BuildName.Replace(' ', '_'));
		xmlElement.SetAttribute("roundsLeft", RoundsLeft.ToString());
		if (GetComponent<ProvinceEnhancement>() != null)
		{
			xmlElement.SetAttribute("linkedProvince", LinkedEnhancement.GetProvince().GetComponent<UIDContainer>().UID);
		}
		return xmlElement;
	}

	public void ParseFromXML(XmlElement element)
	{
		BuildName = element.GetAttribute("name").Replace('_', ' ');
		RoundsLeft = int.Parse(element.GetAttribute("roundsLeft"));
		if (!element.HasAttribute("linkedProvince"))
		{
			return;
		}
		Province linkedProvince = WorldController.Instance.GetProvinceByUID(element.GetAttribute("linkedProvince"));
		// The first enhancement with the same BuildName is linked. With no match,
		// LinkedEnhancement is left unchanged.
		foreach (ProvinceEnhancement enhancement in linkedProvince.GetEnhancements())
		{
			if (enhancement.GetComponent<Buildable>().BuildName == BuildName)
			{
				LinkedEnhancement = enhancement;
				break;
			}
		}
	}
}
