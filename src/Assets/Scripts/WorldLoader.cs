/*
 * Rebuilds the game world from a savegame XmlDocument, with LoadWorld driving a fixed sequence of
 * passes that share the document through the xmlDoc field. Nations and provinces are created
 * first. Later passes over the same nation and province elements look objects up by uid to read
 * neighbours, productions and aims, so the creation pass must come before them. After water
 * detection, corps, battles, market offers, contracts and relations are loaded, every province and
 * nation is refreshed and the map and political mapmode are set up. The player is parsed last.
 */
using UnityEngine;
using System.Xml;

public class WorldLoader : MonoBehaviour {
	private XmlDocument xmlDoc;
	
	public void LoadWorld(XmlDocument xmlDoc){
		// Must be set before any private Load method runs, since they all read this field.
		this.xmlDoc = xmlDoc;
		WorldController.Instance.ParseFromXML((XmlElement)xmlDoc.GetElementsByTagName("world")[0]);
		LoadNations();
		LoadProvinces();
		// Runs only after LoadProvinces has created every province, because neighbour lookups by
		// uid need their targets to exist.
		LoadProvinceNBs();
		LoadNationsProductions();
		LoadNationsAims();

		// calc beaches
		WorldGenerator.Instance.DetectBeaches();

		// save water provinces
		WorldGenerator.Instance.SaveWaterProvinces();

		// determine the waters for all nations
		WorldGenerator.Instance.DetectWholeWaters();

		LoadCorps();
		LoadBattles();
		LoadMarket();
		LoadContracts();
		LoadRelations();

		// These refreshes run after corps, battles and contracts are loaded, so they see every
		// restored object rather than a partial world.
		foreach (Province p in WorldController.Instance.Provinces) {
			p.UpdateColor();
			p.UpdateControllingNation();
			p.UpdateArmySymbol();
		}

		foreach(Nation n in WorldController.Instance.Nations){
			n.UpdateNationalResources();
		}

		// init map
		Pathfinder.InitializeMap(WorldController.Instance.Nations[0], true, false, false, false);

		WorldController.Instance.SwitchMapmode(WorldController.Instance.MapmodePolitical,null, false);

		Player.Instance.Awake(); // force player init to set up player societies
		Player.Instance.ParseFromXML((XmlElement)xmlDoc.GetElementsByTagName("player")[0]);

		MainCamera.Instance.gameObject.GetComponent<CamTouchScrolling>().DetectBounds(); // force detection

	}
	
	private void LoadNations(){
		foreach (XmlElement el in xmlDoc.GetElementsByTagName("nations")[0].ChildNodes){
			Nation newNation = WorldController.Instance.CreateNation();
			newNation.ParseFromXML(el);
		}
		// Deleted nations go through the same creation and parsing, then are moved under the
		// deleted-nations container and dropped from the active Nations list; WorldSaver reads
		// them back from that container's children.
		foreach (XmlElement el in xmlDoc.GetElementsByTagName("deletedNations")[0].ChildNodes){
			Nation newNation = WorldController.Instance.CreateNation();
			newNation.ParseFromXML(el);
			newNation.transform.SetParent(WorldController.Instance.ContainerDeletedNations.transform);
			WorldController.Instance.Nations.Remove(newNation);
		}
	}
	
	private void LoadNationsProductions(){
		foreach (XmlElement el in xmlDoc.GetElementsByTagName("nations")[0].ChildNodes){
			Nation n = WorldController.Instance.GetNationByUID(el.GetAttribute("uid"));
			n.ParseProductionFromXML(el);
		}
	}
	
	private void LoadNationsAims(){
		foreach (XmlElement el in xmlDoc.GetElementsByTagName("nations")[0].ChildNodes){
			Nation n = WorldController.Instance.GetNationByUID(el.GetAttribute("uid"));
			n.ParseAimsFromXML(el);
		}
	}
	
	private void LoadProvinces(){
		foreach (XmlElement el in xmlDoc.GetElementsByTagName("provinces")[0].ChildNodes){
			Province newProvince = WorldController.Instance.CreateProvince();
			newProvince.ParseFromXML(el);
			newProvince.UpdateIcons();
		}
	}
	
	private void LoadProvinceNBs(){
		foreach (XmlElement el in xmlDoc.GetElementsByTagName("provinces")[0].ChildNodes){
			Province p = WorldController.Instance.GetProvinceByUID(el.GetAttribute("uid"));
			p.ParseNeighbours(el);	
		}
	}
	
	private void LoadCorps(){
		foreach (XmlElement el in xmlDoc.GetElementsByTagName("allCorps")[0].ChildNodes){
			GameObject newCorps = Instantiate(MilitaryController.Instance.PrefabCorps);
			newCorps.GetComponent<Corps>().ParseFromXML(el);
			WorldController.Instance.CorpsList.Add(newCorps.GetComponent<Corps>());
		}
	}
	
	private void LoadBattles(){
		foreach (XmlElement el in xmlDoc.GetElementsByTagName("battles")[0].ChildNodes){
			Battle battle = MilitaryController.Instance.CreateBattle();
			battle.ParseFromXML(el);
			battle.CreateParticleEmitters();
		}
	}
	
	private void LoadMarket(){
		foreach(XmlElement el in xmlDoc.GetElementsByTagName("marketOffers")[0].ChildNodes){
			MarketOffer newOffer = MarketController.Instance.CreateOffer();
			newOffer.ParseFromXML(el);
		}
	}
	
	private void LoadContracts(){
		foreach(XmlElement el in xmlDoc.GetElementsByTagName("contracts")[0].ChildNodes){
			// The stored name has its underscores turned back into spaces before the prefab
			// lookup, so A_B becomes A B.
			GameObject prefab = WorldController.Instance.GetContractPrefab(el.GetAttribute("name").Replace('_',' '));
			GameObject newCont = Object.Instantiate(prefab);
			newCont.transform.SetParent(WorldController.Instance.ContainerContracts.transform);
			newCont.GetComponent<ContractGeneral>().ParseFromXML(el);

			// Each member nation also records the contract in its own diplomacy list.
			foreach (Nation n in newCont.GetComponent<ContractGeneral>().Members){
				n.Diplomacy.GetCurrentContracts_Internal().Add(newCont.GetComponent<ContractGeneral>());
			}
		}
	}
	
	private void LoadRelations(){
		RelationController.Instance.ParseFromXML((XmlElement)xmlDoc.GetElementsByTagName("relations")[0]);
	}
}
