/*
 * Holds one division's combat stats, which are mostly written by its DivisionModernizer. It reads
 * its Corps from the parent transform and saves only its name and organisation itself, leaving the
 * level to the modernizer.
 */
using System;
using System.Xml;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class Division : MonoBehaviour, XMLManageable {

	public string DivisionName;

	public float SoftAttack;
	public float HardAttack;

	public float Organisation;
	public float MaxOrganisation;

	public float Defense;
	public float StaticDefense;

	public float SupplyUsage;
	public bool UsesOil;

	public float BonusDefForest;
	public float BonusDefPlane;
	public float BonusDefMountains;
	public float BonusDefDesert;

	public bool HardTarget;
	public Nation OwnedBy;

	public int RequiredInfTechLvl;
	public int RequiredVehTechLvl;

	public bool AI_Standard_Div;
	public bool AI_Never_Build;

	//Calculate value
	public float GetValue() {
		// For example, soft 2, hard 1, defense 4, static 2, max org 40, supply 1 and all bonuses 1
		// give 3 + 5 + 10 - 1 + 2 = 19. Because the bonuses are multiplied, any zero bonus drops
		// that term, and the total is floored at 0.
		float res = 0;
		res += SoftAttack + HardAttack;

		res += Defense + StaticDefense/2;

		res += MaxOrganisation/4;

		res -= SupplyUsage;
		res += 2 * BonusDefDesert * BonusDefForest * BonusDefMountains * BonusDefPlane;

		if (res < 0) res = 0;
		return res;
	}

	public Corps GetCorps() {
		return transform.parent.GetComponent<Corps>();
	}

	public XmlElement GetXMLElement(XmlDocument document) {
		XmlElement infoNode = document.CreateElement("division");
		// Spaces become underscores, and Corps.ParseFromXML reverses this. InvariantCulture keeps
		// '.' as the decimal separator when saving and parsing.
		infoNode.SetAttribute("name", DivisionName.Replace(' ', '_'));
		infoNode.SetAttribute("org", Organisation.ToString(CultureInfo.InvariantCulture));

		infoNode.AppendChild(GetComponent<DivisionModernizer>().GetXMLElement(document));
		return infoNode;
	}

	public void ParseFromXML(XmlElement element) {
		// The modernizer level is parsed here; the stats are recomputed later by
		// CalculateFinalValues.
		GetComponent<DivisionModernizer>().ParseFromXML((XmlElement) element.GetElementsByTagName("divModernizer")[0]);
		Organisation = float.Parse(element.GetAttribute("org"), CultureInfo.InvariantCulture);
	}
}
