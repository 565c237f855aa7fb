/*
 * Global aims are empty marker components that other code tests for through HasGlobalAim. Local
 * aims point at one target nation and lapse after a number of rounds. They save and load the
 * target's UID and the remaining duration. Each subclass adds conditions under which the aim is
 * dropped early before falling back to the base checks.
 */
using System.Xml;
using UnityEngine;

public class AimAlliedState : GlobalAim
{
}
public class AimEconomyPower : GlobalAim
{
}
public class AimHighTechState : GlobalAim
{
}
public class AimLowTechState : GlobalAim
{
}
public class AimMilitaryPower : GlobalAim
{
}
public class AimNeutralState : GlobalAim
{
}
public class AimWorldDomination : GlobalAim
{
}
public class AimWorldPolice : GlobalAim
{
}
public abstract class GlobalAim : MonoBehaviour
{
}
public abstract class LocalAim : MonoBehaviour, XMLManageable
{
	public Nation TargetNation;

	public int Duration;

	/// <summary>
	/// The aim is obsolete when the target is gone or its duration has reached zero or below.
	/// </summary>
	public virtual bool IsObsolete()
	{
		if (TargetNation == null)
		{
			return true;
		}
		if (Duration <= 0)
		{
			return true;
		}
		return false;
	}

	public Nation GetNation()
	{
		return GetComponent<Nation>();
	}

	private void Awake()
	{
		// New local aims start with 20 rounds.
		Duration = 20;
	}

	public XmlElement GetXMLElement(XmlDocument document)
	{
		XmlElement xmlElement = document.CreateElement(GetType().Name);
		// Requires a target nation that carries a UIDContainer.
		xmlElement.SetAttribute("target", TargetNation.GetComponent<UIDContainer>().UID);
		xmlElement.SetAttribute("duration", Duration.ToString());
		return xmlElement;
	}

	public void ParseFromXML(XmlElement element)
	{
		TargetNation = WorldController.Instance.GetNationByUID(element.GetAttribute("target"));
		Duration = int.Parse(element.GetAttribute("duration"));
		if (TargetNation == null)
		{
			// If the saved target UID cannot be resolved, the aim removes itself rather than
			// staying without a target.
			Object.Destroy(this);
		}
	}
}
public class LocalAimConquer : LocalAim
{
	public override bool IsObsolete()
	{
		if (TargetNation == null)
		{
			return true;
		}
		// A conquest aim ends once the two nations are allied.
		if (GetNation().Diplomacy.HasActive<ContractAlliance>(GetNation(), TargetNation))
		{
			return true;
		}
		return base.IsObsolete();
	}
}
public class LocalAimDefendAgainst : LocalAim
{
	public override bool IsObsolete()
	{
		if (TargetNation == null)
		{
			return true;
		}
		if (GetNation().Diplomacy.HasActive<ContractNonAggression>(GetNation(), TargetNation))
		{
			return true;
		}
		if (GetNation().Diplomacy.HasActive<ContractAlliance>(GetNation(), TargetNation))
		{
			return true;
		}
		// The aim is dropped only when the target's aggressiveness is exactly zero.
		if (TargetNation.Diplomacy.Aggressiveness == 0f)
		{
			return true;
		}
		return base.IsObsolete();
	}
}
public class LocalAimImproveRelation : LocalAim
{
	public override bool IsObsolete()
	{
		if (TargetNation == null)
		{
			return true;
		}
		// A relation of 100 or more counts as achieved.
		if (RelationController.Instance.GetRelation(GetNation(), TargetNation) >= 100f)
		{
			return true;
		}
		if (GetNation().Diplomacy.HasActive<ContractAlliance>(GetNation(), TargetNation))
		{
			return true;
		}
		return base.IsObsolete();
	}
}
