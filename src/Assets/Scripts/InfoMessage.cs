/*
 * Data holder for a message: its text, the related nations (list created in Awake) and flags for
 * hiding and news.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InfoMessage : MonoBehaviour {
	public string Content;
	public List<Nation> RelatedNations;

	public bool HideIfPlayerIsRelated;
	public bool IsNewsItem;

	void Awake() {
		RelatedNations = new List<Nation>();
	}
}
