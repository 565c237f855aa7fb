/*
 * Holds one resource's stock and per-round production, with flags marking its kind. Both numbers
 * are saved as invariant-culture XML attributes.
 */
using UnityEngine;
using System.Xml;
using System.Globalization;

public class Resource : MonoBehaviour, XMLManageable {
	
	public float Amount;
	public float ProductionPerRound;
	
	public Sprite Icon;
	
	public string ResourceName = "Resource";
	
	public bool Metal;
	public bool Oil;
	public bool Material;
	public bool CS;
	public bool Industry;
	public bool Manpower;
	public bool Money;
	
	void Awake() {
		Amount = 0;
		ProductionPerRound = 0;
	}
	
	/// <summary>
	/// Adds one round of production scaled by factor, e.g. production 3 with factor 0.5 adds 1.5.
	/// </summary>
	public void IncreaseAmount(float factor = 1f) {
		Amount += ProductionPerRound * factor;
	}
	
	/* XML serialization */
	public XmlElement GetXMLElement(XmlDocument document) {
		XmlElement ele = document.CreateElement(ResourceName.Replace(' ', '_'));
		
		// Invariant culture keeps the decimal point the same on every locale, so the matching
		// float.Parse reads the save back correctly.
		ele.SetAttribute("amount", Amount.ToString(CultureInfo.InvariantCulture));
		ele.SetAttribute("productionPerRound", ProductionPerRound.ToString(CultureInfo.InvariantCulture));
		
		return ele;
	}
	
	public void ParseFromXML(XmlElement element) {
		Amount = float.Parse(element.GetAttribute("amount"), CultureInfo.InvariantCulture);
		ProductionPerRound = float.Parse(element.GetAttribute("productionPerRound"), CultureInfo.InvariantCulture);
	}
}
