// The scene and prefabs that Unity would load from the game's scene files, built in code in their
// plainest working form: blank placeholder art, short texts, few entries.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
	// Prefabs are assets: they live under this holder, which is never active, so they run nothing.
	static GameObject prefabs;
	// Scene objects are built inactive, wired, then woken together (Awake in this order).
	static List<GameObject> live;

	/// <summary>Builds the whole scene and wakes it; the next PlayerLoop.Frame() runs Start (Loader.Start opens the main menu).</summary>
	public static void Build(string dataPath = null)
	{
		PlayerLoop.Reset();
		if (dataPath != null)
		{
			// When a path is given, data and saves both use it.
			Application.dataPath = dataPath;
			Application.persistentDataPath = dataPath;
		}
		prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		live = new List<GameObject>();

		BuildWorld();
		BuildUI();

		// Objects wake in the order they were created, so world objects run Awake before the UI.
		foreach (GameObject go in live)
			go.SetActive(true);
	}

	/// <summary>A scene object, asleep until Build wakes the scene.</summary>
	static GameObject Live(string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		// The object is deactivated before components are added, so no Awake runs until Build
		// wakes the scene.
		go.SetActive(false);
		foreach (Type t in components)
			go.AddComponent(t);
		live.Add(go);
		return go;
	}

	/// <summary>A prefab (asset): instantiated copies are live, the prefab itself never runs.</summary>
	static GameObject Prefab(string name, params Type[] components)
	{
		return Child(prefabs, name, components);
	}

	static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		// Children of the inactive Prefabs holder are never active in the hierarchy.
		go.transform.SetParent(parent.transform, false);
		foreach (Type t in components)
			go.AddComponent(t);
		return go;
	}
}
