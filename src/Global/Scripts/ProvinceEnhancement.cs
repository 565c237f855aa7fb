/*
 * Models an upgradable enhancement that sits under a province and whose level drives a Resource
 * component on the same object. LevelUp raises the level and then calls Calculate, which writes
 * that level into the resource. For CS or Industry the level becomes the stored amount, and for
 * Material it becomes the per-round output. CS also resets the parent province's manpower
 * production from that amount.
 */
using UnityEngine;
using System.Xml;

public class ProvinceEnhancement : MonoBehaviour, XMLManageable {
	public string Title;
	public byte Level;
	public byte MaxLevel;
	
	public Sprite Icon;
	
	public void LevelUp() {
		Level++;
		Calculate();
	}
	
	public void Calculate() {
		if (this.GetComponent<Resource>() != null) {
			Resource res = this.GetComponent<Resource>();
			if (res.CS || res.Industry) {
				res.Amount = Level;
				if (res.CS) {
					this.transform.parent.GetComponent<Province>().ResourceManpower.ProductionPerRound = WorldSettings.Instance.ManpowerRatePerCS * res.Amount + WorldSettings.Instance.ManpowerRatePerProvince;
				}
			}
			if (res.Material) {
				res.ProductionPerRound = Level;
			}
		}
		
	}
	
	public Province GetProvince() {
		return this.transform.parent.GetComponent<Province>();	
	}
	
	/* XML serialization */
	public XmlElement GetXMLElement(XmlDocument document) {
		// XML element names cannot contain spaces, so the title with underscores becomes the tag,
		// and only the level is stored.
		XmlElement ele = document.CreateElement(this.Title.Replace(' ', '_'));
		
		ele.SetAttribute("level", this.Level.ToString());
		
		return ele;
	}
	
	public void ParseFromXML(XmlElement element) {
		this.Level = byte.Parse(element.GetAttribute("level"));
	}
}
