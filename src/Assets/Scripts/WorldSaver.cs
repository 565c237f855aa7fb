/*
 * Writes the current world to an XML file at the given path under one savegame root. The root
 * holds the world and player elements, then one container element per collection, with each child
 * built by that object's GetXMLElement. The tag names must match the ones WorldLoader looks up.
 * Instance is assigned in Awake for global access.
 */
using UnityEngine;
using System.Xml;

public class WorldSaver : MonoBehaviour {
	public static WorldSaver Instance;
	
	// Use this for initialization
	void Awake () {
		Instance = this;
	}
	
	public void SaveToXML (string path) {
		XmlDocument xmlDoc = new XmlDocument();
		
		XmlElement main = xmlDoc.CreateElement("savegame");
		xmlDoc.AppendChild(main);
		
		// world
		main.AppendChild(WorldController.Instance.GetXMLElement(xmlDoc));
		
		// player
		main.AppendChild(Player.Instance.GetXMLElement(xmlDoc));
		
		// provinces
		XmlElement provinces = xmlDoc.CreateElement("provinces");
		main.AppendChild(provinces);
		foreach (Province p in WorldController.Instance.Provinces){
			provinces.AppendChild(p.GetXMLElement(xmlDoc));
		}
		
		// nations
		XmlElement nations = xmlDoc.CreateElement("nations");
		main.AppendChild(nations);
		// Only active nations are written here, and their order becomes the creation order on
		// load.
		foreach (Nation n in WorldController.Instance.Nations){
			nations.AppendChild(n.GetXMLElement(xmlDoc));
		}
		
		// deleted nations
		XmlElement deletedNations = xmlDoc.CreateElement("deletedNations");
		main.AppendChild(deletedNations);
		// Deleted nations are gathered from the container's children rather than from a list,
		// mirroring how WorldLoader parks them there.
		foreach (Nation n in WorldController.Instance.ContainerDeletedNations.GetComponentsInChildren<Nation>()){
			deletedNations.AppendChild(n.GetXMLElement(xmlDoc));
		}
		
		#region Military
		// all corps
		XmlElement allCorps = xmlDoc.CreateElement("allCorps");
		main.AppendChild(allCorps);
		// Corps are written from CorpsList, the list WorldLoader fills after instantiating each
		// corps prefab.
		foreach (Corps c in WorldController.Instance.CorpsList){
			allCorps.AppendChild(c.GetXMLElement(xmlDoc));
		}
		
		// battles
		XmlElement battles = xmlDoc.CreateElement("battles");
		main.AppendChild(battles);
		foreach (Battle b in MilitaryController.Instance.Battles){
			battles.AppendChild(b.GetXMLElement(xmlDoc));
		}
		#endregion
		
		#region Diplomacy
		// market offers
		XmlElement marketOffers = xmlDoc.CreateElement("marketOffers");
		main.AppendChild(marketOffers);
		foreach(MarketOffer mo in MarketController.Instance.Offers){
			marketOffers.AppendChild(mo.GetXMLElement(xmlDoc));
		}
			
		// contracts
		XmlElement contracts = xmlDoc.CreateElement("contracts");
		main.AppendChild(contracts);
		foreach(ContractGeneral cont in WorldController.Instance.GetAllContracts()){
			// Contracts with one member or none are skipped, so they do not survive a save and
			// reload.
			if (cont.Members.Count > 1)
				contracts.AppendChild(cont.GetXMLElement(xmlDoc));
		}
		
		// relations
		main.AppendChild(RelationController.Instance.GetXMLElement(xmlDoc));
		#endregion
		
		// Save the XML Document
		xmlDoc.Save(path);
	}	
}
