/*
 * Sets each division stat by interpolating linearly between its Start and End values according to
 * CurrentLevel, over the level count of the nation's infantry tech, then adds research terrain
 * bonuses. Only CurrentLevel is saved, and the stats are rebuilt through CalculateFinalValues.
 */
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

public class DivisionModernizer : MonoBehaviour, XMLManageable {

	public Nation LinkedNation;

	public int CurrentLevel;


	public float StartSoftAttack;
	public float StartHardAttack;

	public float StartOrganisation;
	public float StartMaxOrganisation;

	public float StartDefense;
	public float StartStaticDefense;

	public float StartSupplyUsage;

	public float StartBonusDefForest;
	public float StartBonusDefPlane;
	public float StartBonusDefMountains;
	public float StartBonusDefDesert;

	public float EndSoftAttack;
	public float EndHardAttack;

	public float EndOrganisation;
	public float EndMaxOrganisation;

	public float EndDefense;
	public float EndStaticDefense;

	public float EndSupplyUsage;

	public float EndBonusDefForest;
	public float EndBonusDefPlane;
	public float EndBonusDefMountains;
	public float EndBonusDefDesert;

	// Value between start and end for the current level.
	private float ValueAtLevel(float start, float end, float levelSteps) {
		// Level 1 gives start and level MaxLevel gives end. For example, start 10, end 20,
		// MaxLevel 5 gives 4 steps, so level 3 gives 10 + 2.5 × 2 = 15.
		return start + (end - start) / levelSteps * (CurrentLevel - 1);
	}

	/// <summary>
	/// Passing true keeps the current Organisation, as on load. Attack, organisation and defense
	/// are truncated to whole numbers, while supply and bonuses stay fractional.
	/// </summary>
	public void CalculateFinalValues(bool dontChangeOrg = false) {
		Division divSelf = GetComponent<Division>();
		TechInfantry techInf = LinkedNation.Research.GetTech<TechInfantry>();
		float steps = techInf.MaxLevel - 1;

		divSelf.SoftAttack = (int) ValueAtLevel(StartSoftAttack, EndSoftAttack, steps);
		divSelf.HardAttack = (int) ValueAtLevel(StartHardAttack, EndHardAttack, steps);

		if (!dontChangeOrg) {
			divSelf.Organisation = (int) ValueAtLevel(StartOrganisation, EndOrganisation, steps);
		}
		divSelf.MaxOrganisation = GetPossibleMaxOrg();

		divSelf.Defense = (int) ValueAtLevel(StartDefense, EndDefense, steps);
		divSelf.StaticDefense = (int) ValueAtLevel(StartStaticDefense, EndStaticDefense, steps);

		divSelf.SupplyUsage = ValueAtLevel(StartSupplyUsage, EndSupplyUsage, steps);

		divSelf.BonusDefForest = ValueAtLevel(StartBonusDefForest, EndBonusDefForest, steps);
		divSelf.BonusDefPlane = ValueAtLevel(StartBonusDefPlane, EndBonusDefPlane, steps);
		divSelf.BonusDefMountains = ValueAtLevel(StartBonusDefMountains, EndBonusDefMountains, steps);
		divSelf.BonusDefDesert = ValueAtLevel(StartBonusDefDesert, EndBonusDefDesert, steps);

		// Research bonuses.
		divSelf.BonusDefForest += LinkedNation.Research.BonusDefForest;
		divSelf.BonusDefPlane += LinkedNation.Research.BonusDefPlane;
		divSelf.BonusDefMountains += LinkedNation.Research.BonusDefMountains;
		divSelf.BonusDefDesert += LinkedNation.Research.BonusDefDesert;
	}

	public float GetPossibleMaxOrg() {
		TechInfantry techInf = LinkedNation.Research.GetTech<TechInfantry>();

		// Truncated before the factor is applied: 47.5 becomes 47, and × 1.2 gives 56.4, which is
		// not truncated again.
		float res = (int) ValueAtLevel(StartMaxOrganisation, EndMaxOrganisation, techInf.MaxLevel - 1);
		res *= LinkedNation.Research.InfOrgFactor;

		return res;
	}

	public XmlElement GetXMLElement(XmlDocument document) {
		XmlElement infoNode = document.CreateElement("divModernizer");

		infoNode.SetAttribute("level", CurrentLevel.ToString());

		return infoNode;
	}

	public void ParseFromXML(XmlElement element) {
		CurrentLevel = int.Parse(element.GetAttribute("level"));
	}
}
