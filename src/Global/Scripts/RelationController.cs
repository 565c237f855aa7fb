/*
 * Keeps one relation value per pair of nations, clamped to -100..100 and keyed by "uid1_uid2". Get
 * and Set check both key orders, so a pair stored as "A_B" is also found when asked as B,A. Awake
 * sets the shared Instance and an empty table. Other code reaches relations only through Instance
 * after that.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

public class RelationController : MonoBehaviour, XMLManageable {
	
	public static RelationController Instance;
	
	Dictionary<string, float> Relations;
	
	void Awake() {
		Instance = this;
		Relations = new Dictionary<string, float>();
	}
	
	public void ResetAllRelations() {
		foreach (Nation nation1 in WorldController.Instance.Nations) {
			foreach (Nation nation2 in WorldController.Instance.Nations) {
				if (nation1 != nation2) {
					SetRelation(nation1, nation2, 0f);
				}
			}
		}
	}
	
	/// <summary>
	/// Returns 0 when either nation is null or the pair has no entry yet.
	/// </summary>
	public float GetRelation(Nation nation1, Nation nation2) {
		if (nation1 != null && nation2 != null) {
			if (Relations.ContainsKey(nation1.GetComponent<UIDContainer>().UID+"_"+nation2.GetComponent<UIDContainer>().UID)) {
				return Relations[nation1.GetComponent<UIDContainer>().UID+"_"+nation2.GetComponent<UIDContainer>().UID];
			} else if (Relations.ContainsKey(nation2.GetComponent<UIDContainer>().UID+"_"+nation1.GetComponent<UIDContainer>().UID)) {
				return Relations[nation2.GetComponent<UIDContainer>().UID+"_"+nation1.GetComponent<UIDContainer>().UID];
			}
		}
		return 0f;
	}
	
	public void SetRelation(Nation nation1, Nation nation2, float rel) {
		
		// Clamping before storing keeps values in range, e.g. 150 is stored as 100 and -130 as
		// -100.
		rel = Mathf.Clamp(rel, -100f, 100f);
		
		bool foundPair = false;
		
		if (Relations.ContainsKey(nation1.GetComponent<UIDContainer>().UID+"_"+nation2.GetComponent<UIDContainer>().UID)) {
			Relations[nation1.GetComponent<UIDContainer>().UID+"_"+nation2.GetComponent<UIDContainer>().UID] = rel;
			foundPair = true;
		}
		if (Relations.ContainsKey(nation2.GetComponent<UIDContainer>().UID+"_"+nation1.GetComponent<UIDContainer>().UID)) {
			Relations[nation2.GetComponent<UIDContainer>().UID+"_"+nation1.GetComponent<UIDContainer>().UID] = rel;
			foundPair = true;
		}
		
		// A key is added only for a new pair, in nation1_nation2 order, so setting a pair through
		// this method keeps a single entry for it.
		if (!foundPair) {
			Relations.Add(nation1.GetComponent<UIDContainer>().UID+"_"+nation2.GetComponent<UIDContainer>().UID, rel);
		}
	}
	
	/// <summary>
	/// Adds a delta to an existing pair and clamps the sum, e.g. 90 plus 20 gives 100. A pair with
	/// no entry is left unchanged, so it must first be created by SetRelation or ResetAllRelations.
	/// </summary>
	public void AddRelation(Nation nation1, Nation nation2, float rel) {
		
		if (nation1 != null && nation2 != null) {
			string tag1 = nation1.GetComponent<UIDContainer>().UID+"_"+nation2.GetComponent<UIDContainer>().UID;
			string tag2 = nation2.GetComponent<UIDContainer>().UID+"_"+nation1.GetComponent<UIDContainer>().UID;
			
			if (Relations.ContainsKey(tag1)) {
				Relations[tag1] += rel;
				Relations[tag1] = Mathf.Clamp(Relations[tag1], -100f, 100f);
			}
			if (Relations.ContainsKey(tag2)) {
				Relations[tag2] += rel;
				Relations[tag2] = Mathf.Clamp(Relations[tag2], -100f, 100f);
			}
		}

	}
	
	/* XML serialization */
	public XmlElement GetXMLElement(XmlDocument document) {
		
		XmlElement relationsEle = document.CreateElement("relations");
		
		// Records "n1_n2" for each written pair and skips a pair when either order is already
		// recorded, so each pair is written once. Pairs without a stored value are written as 0.
		HashSet<string> usedNations = new HashSet<string>();
        foreach (Nation n1 in WorldController.Instance.Nations) {
			foreach (Nation n2 in WorldController.Instance.Nations) {
				if (n1 != n2 && !usedNations.Contains(n1.GetComponent<UIDContainer>().UID+"_"+n2.GetComponent<UIDContainer>().UID) &&
					!usedNations.Contains(n2.GetComponent<UIDContainer>().UID+"_"+n1.GetComponent<UIDContainer>().UID)) {
					
					// Add tag to used nations so that the reverse combo is not added again
					usedNations.Add(n1.GetComponent<UIDContainer>().UID+"_"+n2.GetComponent<UIDContainer>().UID);
					
					// Create element
					XmlElement relEle = document.CreateElement("relation");
					relationsEle.AppendChild(relEle);
					relEle.SetAttribute("nation1_uid", n1.GetComponent<UIDContainer>().UID);
					relEle.SetAttribute("nation2_uid", n2.GetComponent<UIDContainer>().UID);
					relEle.SetAttribute("value", GetRelation(n1, n2).ToString(CultureInfo.InvariantCulture));
					
				} 
			}	
		}
		
		return relationsEle;
		
	}
	
	public void ParseFromXML(XmlElement element) {
		
		// Replaces the whole table, so relations not listed in the element are dropped.
		this.Relations = new Dictionary<string, float>();
		
		foreach (XmlElement ele in element.ChildNodes) {
			Nation nation1 = WorldController.Instance.GetNationByUID(ele.GetAttribute("nation1_uid"));
			Nation nation2 = WorldController.Instance.GetNationByUID(ele.GetAttribute("nation2_uid"));
			SetRelation(nation1, nation2, float.Parse(ele.GetAttribute("value"), CultureInfo.InvariantCulture));
		}
	}
}
