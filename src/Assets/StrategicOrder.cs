/*
 * Abstract base component for a nation's strategic orders. It stores the target nation, the set of
 * corps assigned to the order and three army-type selector flags, while subclasses supply the
 * name, whether a target is needed and the target provinces. Orders sit on the same GameObject as
 * the StrategicManager, which Awake looks up so that GetNation can report the owning nation.
 * Orders are saved to and restored from XML, with the target and the corps referenced by UID.
 */
using System.Collections.Generic;
using System;
using System.Xml;
using UnityEngine;

public abstract class StrategicOrder : MonoBehaviour, XMLManageable
{
    // These informations are set before the first turn
    // (with the exception of deserialized orders)
    public Nation Target;
    // CorpsSet: informations on what specific corps are affected by the order
    public HashSet<Corps> CorpsSet;
    // corps type selectors
    public bool Armytype_UseAll;
    public bool Armytype_GuardsOnly;
    public bool Armytype_NoGuards;

    private bool Active_;
    /// <summary>
    /// Setting Active to false also empties CorpsSet, so a deactivated order releases its corps;
    /// setting it to true leaves the set untouched.
    /// </summary>
    public bool Active
    {
        get
        {
            return Active_;
        }
        set
        {
            Active_ = value;
            if (!value)
            {
                CorpsSet.Clear();
            }
        }
    }

    private StrategicManager Manager;

    public abstract string GetName();

    public abstract bool NeedsTarget();

    public abstract List<Province> GetTargetProvinces();

    /// <summary>
    /// CorpsSet is only created here, so adding corps or calling GetMaxOrg depends on Awake having
    /// run first.
    /// </summary>
    void Awake() {
        CorpsSet = new HashSet<Corps>();
        Manager = GetComponent<StrategicManager>();
	}

    // This method is NOT guaranteed to be up-to-date!!!!! 
    public float GetMaxOrg()
    {
        float n = 0;
        foreach (Corps c in CorpsSet)
        {
            n += c.GetMaxOrgLand();
        }
        return n;
    }

    /// <summary>
    /// Refuses an order if one of the same concrete type exists: untargeted orders allow one per
    /// manager, targeted ones allow one per target nation, and an untargeted and a targeted order
    /// of the same type may coexist.
    /// </summary>
    public virtual bool CanBeGiven(StrategicManager givenTo, Nation target = null)
    {
        foreach(StrategicOrder o in givenTo.GetComponents<StrategicOrder>())
        {
            if (o.GetType() == GetType())
            {
                if (!NeedsTarget() && !o.NeedsTarget())
                {
                    return false;
                }
                else
                {
                    if (NeedsTarget() && o.NeedsTarget() && target == o.Target)
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }

	public Nation GetNation()
	{
		return Manager.ParentNation;
	}

    public virtual void DestroyIfNeeded()
    {
        // Removes this order component when it needs a target but the target is null or no longer
        // in the world's nation list.
        if (NeedsTarget() && (Target == null || !WorldController.Instance.Nations.Contains(Target)))
        {
            Destroy(this);
        }
    }

    public void ClearFromNulledCorps()
    {
        // Rebuilds the set without entries that compare equal to null, which for Unity objects
        // includes destroyed corps.
        List<Corps> cList = new List<Corps>(CorpsSet);
        cList.RemoveAll(item => item == null);
        CorpsSet = new HashSet<Corps>(cList);
    }

    #region XMLManageable implementation
    public XmlElement GetXMLElement(XmlDocument document)
    {
        XmlElement thisElement = document.CreateElement(GetType().ToString());
        // Add the Target attribute if item needs one
        if (Target != null)
            thisElement.SetAttribute("target", Target.GetComponent<UIDContainer>().UID);
        // Nation army type selector
        if (Armytype_UseAll)
            thisElement.SetAttribute("type", "all");
        // Each flag writes the same "type" attribute, so if several flags are set the last one
        // written is the one saved.
        if (Armytype_GuardsOnly)
            thisElement.SetAttribute("type", "guardsOnly");
        if (Armytype_NoGuards)
            thisElement.SetAttribute("type", "noGuards");
        thisElement.SetAttribute("active", Active.ToString());
        // corps
        XmlElement corpsElem = document.CreateElement("corps");
        thisElement.AppendChild(corpsElem);
        foreach (Corps c in CorpsSet)
        {
            XmlElement corpsIDElem = document.CreateElement("corpsUID");
            corpsIDElem.SetAttribute("uid", c.GetComponent<UIDContainer>().UID);
            corpsElem.AppendChild(corpsIDElem);
        }
        return thisElement;
    }

    public void ParseFromXML(XmlElement element)
    {
        // Target if needed
        if (NeedsTarget())
            Target = WorldController.Instance.GetNationByUID(element.GetAttribute("target"));
        // corps group type
        string type = element.GetAttribute("type");
        // A known type string sets exactly one flag; an unknown or missing value leaves all three
        // false.
        Armytype_UseAll = type == "all";
        Armytype_GuardsOnly = type == "guardsOnly";
        Armytype_NoGuards = type == "noGuards";
        // Active is assigned before the corps are read, since setting it to false clears CorpsSet
        // and would discard the loaded corps.
        Active = bool.Parse(element.GetAttribute("active"));
        // corps
        foreach (XmlElement e in element.GetElementsByTagName("corps")[0].ChildNodes)
        {
            // Only the children of the first "corps" element are read, and each UID is resolved
            // through WorldController.
            CorpsSet.Add(WorldController.Instance.GetCorpsByUID((e).GetAttribute("uid")));
        }
    }
    #endregion
}
