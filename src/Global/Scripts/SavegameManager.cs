/*
 * Chooses where the savegame file lives at startup. Saving goes through WorldSaver, and loading
 * rebuilds the world through WorldController.
 */
using UnityEngine;
using System.IO;

public class SavegameManager : MonoBehaviour {
	
	public static SavegameManager Instance;
	
	public static string SavegamePath;
	
	void Awake() {
		
		Instance = this;
		
		if (!Application.isMobilePlatform) {
			// Savegame is in data folder of game which is at mac in App.app/Contents
			SavegamePath = Application.dataPath + Path.DirectorySeparatorChar + "savegame.xml";
		} else {
			SavegamePath = Application.persistentDataPath + Path.DirectorySeparatorChar + "savegame.xml";
		}

	}
	
	public void CreateSavegame(string path) {
		
		WorldSaver.Instance.SaveToXML(path);
		
	}
	
	public void LoadSavegame(string path) {
		
		if (WorldController.Instance != null) {
			// The old world is destroyed at once, so it is gone before the world prefab is
			// instantiated and SetupWorld runs.
			DestroyImmediate(WorldController.Instance.gameObject);
		}
		Instantiate(Loader.Instance.GameWorldPrefab);
		WorldController.Instance.SetupWorld(path);
	}
	
}
