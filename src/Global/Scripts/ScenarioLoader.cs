/*
 * Builds a world from a scenario. The nations map image makes one province per non-black pixel on
 * an offset grid and one nation per distinct non-white color. Nation details, neighbours, terrain,
 * resources and a compress map are then applied in a fixed order. Terrain and compress maps are
 * matched to provinces by turning each province's position back into its pixel column and row.
 * Pathfinding is set up last, using the first nation.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class ScenarioLoader : MonoBehaviour {
	
	public static ScenarioLoader Instance;
	
	void Awake() {
		Instance = this;
	}
	
	public void LoadScenario(ScenarioEntry scenario) {
		/* create nations and provinces */
		ReadProvincesAndNations(scenario.NationsMapFile);
		WorldController.Instance.MarkWorldAsDirty();
		ReadNationsDetails(scenario);
		WorldGenerator.Instance.DetectProvinceNeighbours(scenario.WorldEffect);
		WorldController.Instance.WorldEffect = scenario.WorldEffect;
		/* create terrain */
		int amount_of_forests = (int)(WorldGenerator.Instance.Amount_Of_Forests * WorldController.Instance.Provinces.Count);
		WorldGenerator.Instance.CreateTerrain(WorldGenerator.Instance.TerrainForestPrefab, amount_of_forests, (int)WorldGenerator.Instance.Size_Min_Forests, (int)WorldGenerator.Instance.Size_Max_Forests);
		// Runs after the random forests, so terrain from the map is applied on top of them.
		ReadTerrain(scenario.TerrainMapFile);
		WorldGenerator.Instance.CreateAllResources();
		
		// Compress map
		
		HashSet<Province> compressedProvinces = ReadCompressMap(scenario.CompressMapFile);
		
		// When no compress map is found the set is empty and compression is skipped.
		if (compressedProvinces.Count > 0) {
			WorldGenerator.Instance.CompressMap(compressedProvinces, 1);
		}
		
		WorldGenerator.Instance.DetectBeaches();
		WorldGenerator.Instance.SaveWaterProvinces();			
		WorldGenerator.Instance.DetectWholeWaters();
		WorldGenerator.Instance.CreateGlobalAims();
		WorldGenerator.Instance.DistributeStartRessources();
		
		MainCamera.Instance.GetComponent<CamTouchScrolling>().DetectBounds();
		
		// Guards Nations[0], which would throw on a map with no nations.
		if (WorldController.Instance.Nations.Count > 0) {
			Pathfinder.InitializeMap(WorldController.Instance.Nations[0], true);
		}
		
		
	}
	
	// Read out map and create provinces and nations
	private void ReadProvincesAndNations(string nationsMapPath) {
		Texture2D worldmap = Resources.Load(nationsMapPath) as Texture2D;
		WorldController.Instance.Width = worldmap.width;
		WorldController.Instance.Height = worldmap.height;
		
		Dictionary<Color, Nation> createdNations = new Dictionary<Color, Nation>();
		
		for (int y = 0; y < worldmap.height; y++) {
			// Rows are 0.36 apart and odd rows shift 0.25 to the right, e.g. pixel (3,1) lands at
			// (1.75, 0.36).
			float pos_y = y*0.36f;
			float pos_rowOffset = (y % 2)*0.25f;
			for (int x = 0; x < worldmap.width; x++) {
				
				Color pixelColor = worldmap.GetPixel(x, y);
				
				// Black pixels make no province and white ones make unowned water. Any other color
				// gives a province owned and controlled by that color's nation, which is created
				// on first sight and then reused through createdNations.
				if (pixelColor != Color.black) {
			
					Province prov = WorldController.Instance.CreateProvince();
					prov.transform.position = new Vector2((x*0.5f)+pos_rowOffset, pos_y);
					
					if (pixelColor == Color.white) {
						// Water
						WorldGenerator.Instance.CreateTerrainType(WorldGenerator.Instance.TerrainWaterPrefab, prov);
					}
					
					if (pixelColor != Color.white) { // Color.white as nation means unowned by any nation
						// Look if color already has been set to a nation
						Nation nat = null;
						if (createdNations.ContainsKey(pixelColor)) {
							nat = createdNations[pixelColor];
						}
						
						if (nat == null) {
							// If not create nation
							nat = WorldController.Instance.CreateNation();
							nat.SetColor(pixelColor.r, pixelColor.g, pixelColor.b);
							createdNations.Add(pixelColor, nat);
						}
					
						// Apply nation and owner
						WorldController.Instance.SetProvinceController(prov, nat, false);
						WorldController.Instance.SetProvinceOwner(prov, nat, false);
					}
				}
				
			}
		}
		
	}
	
	private void ReadNationsDetails(ScenarioEntry scenario) {
	
		foreach (XmlElement scenarioEle in scenario.GetNationsXMLElements()) {
			if (scenarioEle.HasAttribute("color")) {
				string[] colors = scenarioEle.GetAttribute("color").Split(',');
				// The attribute holds "r,g,b" in 0-255, scaled to 0-1. It is compared by exact
				// equality, so only a nation created from that same map color gets the flag and
				// aims.
				Color nationColor = new Color(float.Parse(colors[0]) / 255.0f, float.Parse(colors[1]) / 255.0f, float.Parse(colors[2]) / 255.0f);
		
				foreach (Nation nation in WorldController.Instance.Nations) {
					if (nation.NationColor == nationColor) {
						nation.ParseFlagFromXML(scenarioEle);
						nation.ParseAimsFromXML(scenarioEle);
						
						// A globalAims element sets WorldGenerator_IgnoreAims on the matched
						// nation.
						if (scenarioEle.GetElementsByTagName("globalAims").Count > 0) {
							nation.WorldGenerator_IgnoreAims = true;
						}
					}
				}
			}
		}
	}
	
	private void ReadTerrain(string terrainMapPath) {
		Texture2D terrainmap = Resources.Load(terrainMapPath) as Texture2D;
		// Without a terrain map, terrain stays as generated.
		if (terrainmap != null && terrainMapPath.Trim()!=string.Empty) {
			
			Color mountainColor = new Color(128f/255f, 128f/255f, 128f/255f);
			Color desertColor = new Color(64f/255f, 64f/255f, 64f/255f);
			
			Province[,] provinceGrid = new Province[terrainmap.width, terrainmap.height];
			
			for (int y = 0; y < terrainmap.height; y++) {
				for (int x = 0; x < terrainmap.width; x++) {
					provinceGrid[x,y] = null;
				}
			}
			
			foreach (Province prov in WorldController.Instance.Provinces) {
				// Inverts the placement formula: position (1.75, 0.36) gives row 1 and col
				// (1.75-0.25)/0.5 = 3. The grid is sized from this map, so the map must be at
				// least as large as the nations map.
				int row = (int)Mathf.Round(prov.transform.position.y / 0.36F);
				int col = (int)Mathf.Round((prov.transform.position.x - (row%2)*0.25F) / 0.5F);
			
				provinceGrid[col,row] = prov;
			}
			
			for (int y = 0; y < terrainmap.height; y++) {
				for (int x = 0; x < terrainmap.width; x++) {
					Province prov = null;
					
					prov = provinceGrid[x, y];
					
					if (prov != null) {
						Color pixelColor = terrainmap.GetPixel(x, y);
						// Only exact gray values turn into mountain or desert. Other colors leave
						// the province as it is.
						if (pixelColor==mountainColor) {
							WorldGenerator.Instance.CreateTerrainType(WorldGenerator.Instance.TerrainMountainsPrefab, prov);
						}
						if (pixelColor==desertColor) {
							WorldGenerator.Instance.CreateTerrainType(WorldGenerator.Instance.TerrainDesertPrefab, prov);
						}
					}
				}
			}
		}
	}
	
	private HashSet<Province> ReadCompressMap(string compressMapPath) {
		HashSet<Province> compressedProvinces = new HashSet<Province>();
		if (compressMapPath.Trim()!=string.Empty) {
			Texture2D compressmap = Resources.Load(compressMapPath) as Texture2D;
			if (compressmap != null) {
				
				Color compressedProvinceColor = new Color(128f/255f, 128f/255f, 128f/255f);
				
				Province[,] provinceGrid = new Province[compressmap.width, compressmap.height];
				
				for (int y = 0; y < compressmap.height; y++) {
					for (int x = 0; x < compressmap.width; x++) {
						provinceGrid[x,y] = null;
					}
				}
				
				// Uses the same position-to-pixel mapping as the terrain reading.
				foreach (Province prov in WorldController.Instance.Provinces) {
					int row = (int)Mathf.Round(prov.transform.position.y / 0.36F);
					int col = (int)Mathf.Round((prov.transform.position.x - (row%2)*0.25F) / 0.5F);
				
					provinceGrid[col,row] = prov;
				}
				
				for (int y = 0; y < compressmap.height; y++) {
					for (int x = 0; x < compressmap.width; x++) {
						Province prov = null;
						
						prov = provinceGrid[x, y];
						
						if (prov != null) {
							Color pixelColor = compressmap.GetPixel(x, y);
							if (pixelColor==compressedProvinceColor) {
								compressedProvinces.Add(prov);
							}
						}
					}
				}
				
				// Once a compress map is loaded, every water province is added whether or not it
				// is gray on that map.
				foreach (Province prov in WorldController.Instance.Provinces) {
					if (prov.Terrain.Water) {
						compressedProvinces.Add(prov);
					}
				}
				
			}
		}
		
		return compressedProvinces;
	}
}
