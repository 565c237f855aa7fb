/*
 * Base research item. While Active, DoNextRound counts TimeLeft down each round and raises Level
 * when it reaches zero. UpdateLockedState clears Locked once the owning nation's prerequisite
 * technologies are far enough along. Subclasses override Init, ActivateEffects and GetDescription,
 * and each technology saves its own state to XML.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class Technology : MonoBehaviour, XMLManageable
{
	public string TechName;
	public string Description;

    public int Level;
	public int MaxLevel;

	public int NeededTime;
    public int TimeLeft;

	public float MoneyCostsPerRound;

    private bool active;
    /// <summary>
    /// Activating resets TimeLeft to NeededTime and restarts the countdown; deactivating keeps the
    /// current TimeLeft.
    /// </summary>
    public bool Active
    {
        get
        {
            return active;
        }
        set
        {
			active = value;
			if (active) 
			{
                TimeLeft = NeededTime; 
			}
		}
	}

    public bool Locked;
    public bool Placeholder;

	public Color Color;

	public List<Technology> RequiresFully;
	public List<Technology> RequiresOneLevel;

    /// <summary>
    /// Example with NeededTime 3: after three active rounds Level rises by one. The player's nation
    /// then continues with a fresh timer, while other nations, or reaching MaxLevel, stop with
    /// TimeLeft 0. The check compares against the owner field filled by UpdateLockedState.
    /// </summary>
    public virtual void DoNextRound()
    {
		if (Active && Level < MaxLevel) 
		{
			TimeLeft--;
			if (TimeLeft == 0) 
			{
				Level++;
				if (Level == MaxLevel || owner != Player.Instance.Controlling)
				{
					Active = false;
					TimeLeft = 0;
				} else 
				{
					TimeLeft = NeededTime;
				}
			}
		}
	}

	public virtual void ActivateEffects()
	{
	}

    private Nation owner;
    
	/// <summary>
	/// The owning Nation is the component on the grandparent of this technology's transform.
	/// </summary>
	protected Nation GetOwner()
	{
		return transform.parent.parent.GetComponent<Nation> ();
	}

    public void UpdateLockedState()
    {
        // initialization
        if (owner == null)
        {
            owner = GetOwner();
        }

        // update research lock
        if (Locked)
        {
            // Locked stays set unless every RequiresFully technology is at MaxLevel and every
            // RequiresOneLevel technology has a nonzero Level, each looked up as the owner's own
            // instance through Research.GetTech.
            bool unlock = true;
            foreach (Technology t in RequiresFully)
            {
                if (owner.Research.GetTech(t).Level < owner.Research.GetTech(t).MaxLevel)
                {
                    return;
                }
            }
            foreach (Technology t in RequiresOneLevel)
            {
                // there should always be at least one technology of type t; if not, something might be wrong with
                // the research list of a nation
                if (owner.Research.GetTech(t).Level == 0)
                {
                    return;
                }
            }
            Locked = !unlock;
        }
    }

    public virtual string GetDescription()
    {
        return Description;
    }

    public virtual void Init()
    {
    }

    #region XMLManageable implementation
    public XmlElement GetXMLElement(XmlDocument document)
    {
        // Spaces in TechName become underscores because XML element names cannot contain spaces.
        XmlElement thisElement = document.CreateElement(TechName.Replace(' ', '_'));
        thisElement.SetAttribute("locked", Locked.ToString());
        thisElement.SetAttribute("level", Level.ToString());
        thisElement.SetAttribute("active", Active.ToString());
        thisElement.SetAttribute("timeLeft", TimeLeft.ToString());
        return thisElement;
    }

    public void ParseFromXML(XmlElement element)
    {
        Locked = bool.Parse(element.GetAttribute("locked"));
        Level = int.Parse(element.GetAttribute("level"));
        // TimeLeft is parsed after Active because activating resets it to NeededTime.
        Active = bool.Parse(element.GetAttribute("active"));
        TimeLeft = int.Parse(element.GetAttribute("timeLeft"));
    }
    #endregion
}
