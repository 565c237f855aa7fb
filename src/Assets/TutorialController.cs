/*
 * Loads tips and tutorials from the "tips" and "tutorials" text resources at Awake. While Active,
 * it shows a random visible tip every fifth round and shows each tutorial whose condition on the
 * player's controlled nation holds, such as having no income, no supplies during a war or almost
 * no research. Tutorials are found by their ID. Loading restores tips by position and tutorials by
 * ID onto the lists built in Awake, so Awake must run first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;

public class TutorialController : MonoBehaviour, XMLManageable 
{
	private bool _Active;

	public bool Active 
	{
		get { return _Active; }
		set
		{ 
			_Active = value;
		}
	}

	public List<HelpAdvice> Tips;
	public List<HelpAdvice> Tutorials;

	public void Awake()
	{
        Tips = new List<HelpAdvice>();
        Tutorials = new List<HelpAdvice>();
        XmlDocument doc = new XmlDocument ();

		// Each child of the first "advices" element becomes one HelpAdvice, and the same layout is
		// read from both resources.
		doc.LoadXml ((Resources.Load ("tips") as TextAsset).text);
		foreach (XmlElement e in doc.GetElementsByTagName("advices")[0].ChildNodes) 
		{
            HelpAdvice tip = new HelpAdvice();
			tip.ParseFromXML (e);
			Tips.Add (tip);
		}

		doc = new XmlDocument ();

		doc.LoadXml ((Resources.Load ("tutorials") as TextAsset).text);
		foreach (XmlElement e in doc.GetElementsByTagName("advices")[0].ChildNodes) 
		{
            HelpAdvice tip = new HelpAdvice();
            tip.ParseFromXML (e);
			Tutorials.Add (tip);
		}
	}

	public void ShowTips()
	{
		// Round % 5 == 0 lets rounds 0, 5 and 10 show a tip, but not round 11.
		if (Active && Tips.Count > 0 && WorldController.Instance.Round % 5 == 0) 
		{
			// Hidden tips are excluded; if every tip is hidden, nothing is shown.
			List<HelpAdvice> showableTips = new List<HelpAdvice> ();
			foreach (var tip in Tips) 
			{
				if (!tip.Hide) 
				{
					showableTips.Add (tip);
				}
			}

			if (showableTips.Count > 0) {
				var tip = showableTips [UnityEngine.Random.Range (0, showableTips.Count)];
				tip.ShowIfPossible ();
			}
		}
	}

	public void ShowTutorials()
	{
		if (Active && Tutorials.Count > 0) 
		{
            Nation p = Player.Instance.Controlling;
            var moneyC = p.ResourceMoney.GetComponent<Resource> ();

			// Triggers when the money amount is at most 1 and the production per round is zero or
			// negative.
			if (moneyC.Amount <= 1.0f && moneyC.ProductionPerRound <= 0.0f) {
				GetTutorial ("industry1").ShowIfPossible ();
            }

			// Requires existing corps and an active war contract, so missing supplies only matter
			// while fighting.
			if (p.Industry.GetSuppliesIP () <= 0.0f && WorldController.Instance.HasCorps(p) && p.Diplomacy.HasActive<ContractWar>()) {
				GetTutorial("industry2").ShowIfPossible();
			}
            
			if(p.Industry.GetProductionIP() <= 0.0f && p.Industry.GetNeededProductionIP() > 0.0f){
				GetTutorial ("industry3").ShowIfPossible ();
			}

			if (WorldController.Instance.Round > 15 && !WorldController.Instance.HasCorps (p)) {
				GetTutorial ("production1").ShowIfPossible ();
			}

			if (WorldController.Instance.Round > 15) {
				// Sums the Level of every technology; a total of at most 1 after round 15 counts
				// as almost no research.
				float techs = 0.0f;
				foreach(var tech in p.Research.Technologies)
				{
					techs += tech.GetComponent<Technology> ().Level;
				}
				if(techs <= 1.0f)
				{
					GetTutorial ("research1").ShowIfPossible();
				}
			}

			if (p.Diplomacy.Aggressiveness >= 11.0f) 
			{
				GetTutorial ("diplomacy1").ShowIfPossible ();
			}
		}

	}

	/// <summary>
	/// Linear search by ID that returns null when no tutorial matches.
	/// </summary>
	private HelpAdvice GetTutorial(string id)
	{
		foreach (HelpAdvice tutorial in Tutorials) 
		{
			if (tutorial.ID == id) 
			{
				return tutorial;
			}
		}
		return null;
	}

    #region XMLManageable implementation
    public XmlElement GetXMLElement(XmlDocument document)
    {
        XmlElement thisElement = document.CreateElement ("help");
        thisElement.SetAttribute ("active", Active.ToString ());


        XmlElement tips = document.CreateElement ("tips");
        XmlElement tuts = document.CreateElement ("tuts");
        foreach (HelpAdvice tip in Tips) {
            tips.AppendChild(tip.GetXMLElement(document));
        }
        foreach (HelpAdvice tip in Tutorials) {
            tuts.AppendChild(tip.GetXMLElement(document));
        }

        thisElement.AppendChild (tips);
        thisElement.AppendChild (tuts);
		return thisElement;
    }


    public void ParseFromXML(XmlElement element)
    {
        Active = bool.Parse(element.GetAttribute("active"));

		int index = 0;
        foreach (XmlElement e in element.GetElementsByTagName("tips")[0].ChildNodes)
        {
			// Tips are matched by position; saved entries beyond the loaded list are skipped.
			if (Tips.Count >= index + 1) 
			{
				Tips [index].ParseFromXML (e);
			}
			index++;
        }

        foreach (XmlElement e in element.GetElementsByTagName("tuts")[0].ChildNodes)
        {
            // Tutorials are matched by their id attribute; elements without one, or with an
            // unknown id, are ignored.
            if (e.HasAttribute("id"))
            {
                HelpAdvice tip = GetTutorial(e.GetAttribute("id"));
                if (tip != null)
                {
                    tip.ParseFromXML(e);
                }
            }
        }
    }
    #endregion
}
