using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class Battle : MonoBehaviour, XMLManageable
{
	public List<Corps> Attackers;

	public List<Corps> Defenders;

	public List<BattleParticles> Emitters;

	private void Awake()
	{
		Attackers = new List<Corps>();
		Defenders = new List<Corps>();
		Emitters = new List<BattleParticles>();
	}

	public void CreateParticleEmitters()
	{
		if (Attackers.Count <= 0 || Defenders.Count <= 0)
		{
			return;
		}
		Province component = Attackers[0].transform.parent.GetComponent<Province>();
		Province component2 = Defenders[0].transform.parent.GetComponent<Province>();
		GameObject original = null;
		GameObject original2 = null;
		if (!component.Terrain.Water)
		{
			original = MilitaryController.Instance.PrefabBattleParticles;
		}
		else
		{
			original = MilitaryController.Instance.PrefabBattleParticlesWater;
		}
		if (!component2.Terrain.Water)
		{
			original2 = MilitaryController.Instance.PrefabBattleParticles;
		}
		else
		{
			original2 = MilitaryController.Instance.PrefabBattleParticlesWater;
		}
		GameObject gameObject = Object.Instantiate(original);
		gameObject.transform.SetParent(component.transform);
		gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
		gameObject.GetComponent<BattleParticles>().Target = component2;
		GameObject gameObject2 = Object.Instantiate(original2);
		gameObject2.transform.SetParent(component2.transform);
		gameObject2.transform.localPosition = new Vector3(0f, 0f, 0f);
		Emitters.Add(gameObject.GetComponent<BattleParticles>());
		Emitters.Add(gameObject2.GetComponent<BattleParticles>());
	}

	public void LetLeave(Corps corps)
	{
		if (Attackers.Contains(corps))
		{
			Attackers.Remove(corps);
		}
		if (Defenders.Contains(corps))
		{
			Defenders.Remove(corps);
		}
		if (corps.InBattles.Contains(this))
		{
			corps.InBattles.Remove(this);
		}
	}

	public void LetJoinAsAttacker(Corps corps)
	{
		Attackers.Add(corps);
		corps.InBattles.Add(this);
	}

	public void LetJoinAsDefender(Corps corps)
	{
		Defenders.Add(corps);
		corps.InBattles.Add(this);
	}

	public void DoAction(Corps sender)
	{
		foreach (Division division in sender.Divisions)
		{
			if (!(division.Organisation > 0f))
			{
				continue;
			}
			Corps corps = null;
			if (Attackers.Contains(sender))
			{
				corps = GetRandomAbleCorps(Defenders);
			}
			if (Defenders.Contains(sender))
			{
				corps = GetRandomAbleCorps(Attackers);
			}
			if (!(corps != null))
			{
				continue;
			}
			Division randomAbleDivision = GetRandomAbleDivision(corps);
			if (!(randomAbleDivision != null))
			{
				continue;
			}
			float num = 0f;
			if (randomAbleDivision.HardTarget)
			{
				num = division.HardAttack * Random.Range(0.75f, 1.25f);
			}
			else
			{
				num = division.SoftAttack * Random.Range(0.75f, 1.25f);
			}
			if (num == 0f)
			{
				num = 0.1f;
			}
			float num2 = num * 0.1f;
			num *= division.OwnedBy.Research.OffensiveFactor;
			if (Attackers.Contains(corps))
			{
				num -= randomAbleDivision.Defense;
			}
			if (Defenders.Contains(corps))
			{
				num -= randomAbleDivision.StaticDefense;
			}
			if (num > 0f)
			{
				num *= 1f - (randomAbleDivision.OwnedBy.Research.DefensiveFactor - 1f);
			}
			else
			{
				num *= randomAbleDivision.OwnedBy.Research.DefensiveFactor;
			}
			if (num < num2)
			{
				if (num >= 0f)
				{
					num = num2;
				}
				else
				{
					float num3 = Mathf.Abs(num);
					num = num2 * Mathf.Pow(0.985f, num3);
				}
			}
			num *= Mathf.Clamp01(sender.OwnedBy.Industry.GetRealSuppliesRatio());
			if (division.UsesOil)
			{
				num *= Mathf.Clamp01(sender.OwnedBy.Industry.GetRealSuppliesOilRatio());
			}
			if (Defenders.Contains(corps))
			{
				num *= Mathf.Pow(0.66f, randomAbleDivision.transform.parent.GetComponent<Corps>().GetPlace().EnhancementFortress.Level);
				Province place = corps.GetPlace();
				if (place.Terrain.Forest)
				{
					num *= 1f + (1f - randomAbleDivision.BonusDefForest);
				}
				if (place.Terrain.Desert)
				{
					num *= 1f + (1f - randomAbleDivision.BonusDefDesert);
				}
				if (place.Terrain.Mountains)
				{
					num *= 1f + (1f - randomAbleDivision.BonusDefMountains);
				}
				if (place.Terrain.Plane)
				{
					num *= 1f + (1f - randomAbleDivision.BonusDefPlane);
				}
				if (!place.Terrain.Water && sender.GetPlace().Terrain.Water)
				{
					num *= 0.1f;
				}
				num *= Mathf.Pow(1.25f, corps.CountAttackingDirections() - 1);
			}
			if (sender.OwnedBy.Industry.GetRealSuppliesRatio() == 0f)
			{
				num = 0f;
			}
			if (division.UsesOil && sender.OwnedBy.Industry.GetRealSuppliesOilRatio() == 0f)
			{
				num = 0f;
			}
			randomAbleDivision.Organisation -= num;
			if (randomAbleDivision.Organisation < 0f)
			{
				randomAbleDivision.Organisation = 0f;
			}
		}
	}

	public bool DestroyNeeded()
	{
		if (Attackers.Count == 0 || Defenders.Count == 0)
		{
			return true;
		}
		foreach (Corps attacker in Attackers)
		{
			if (attacker == null)
			{
				return true;
			}
		}
		foreach (Corps defender in Defenders)
		{
			if (defender == null)
			{
				return true;
			}
		}
		foreach (Corps defender2 in Defenders)
		{
			foreach (Corps attacker2 in Attackers)
			{
				if (!defender2.GetPlace().Neighbours.Contains(attacker2.GetPlace()))
				{
					return true;
				}
			}
		}
		return false;
	}

	public void DestroySelf()
	{
		foreach (Corps item in new List<Corps>(Defenders))
		{
			LetLeave(item);
		}
		foreach (Corps item2 in new List<Corps>(Attackers))
		{
			LetLeave(item2);
		}
		Defenders.Clear();
		Attackers.Clear();
		foreach (BattleParticles emitter in Emitters)
		{
			emitter.SetLightActive(active: false);
			Object.Destroy(emitter.gameObject);
		}
		Emitters.Clear();
		MilitaryController.Instance.Battles.Remove(this);
		Object.Destroy(base.gameObject);
	}

	private Corps GetRandomAbleCorps(List<Corps> corpsList)
	{
		List<Corps> list = new List<Corps>();
		foreach (Corps corps in corpsList)
		{
			if (corps.GetOrg() > 0f)
			{
				list.Add(corps);
			}
		}
		if (list.Count > 0)
		{
			return list[Random.Range(0, list.Count)];
		}
		return null;
	}

	private Division GetRandomAbleDivision(Corps corps)
	{
		List<Division> list = new List<Division>();
		foreach (Division division in corps.Divisions)
		{
			if (division.Organisation > 0f)
			{
				list.Add(division);
			}
		}
		if (list.Count > 0)
		{
			return list[Random.Range(0, list.Count)];
		}
		return null;
	}

	public XmlElement GetXMLElement(XmlDocument document)
	{
		XmlElement xmlElement = document.CreateElement("battle");
		XmlElement xmlElement2 = document.CreateElement("attackingCorps");
		xmlElement.AppendChild(xmlElement2);
		foreach (Corps attacker in Attackers)
		{
			XmlElement xmlElement3 = document.CreateElement("corps");
			xmlElement3.SetAttribute("uid", attacker.GetComponent<UIDContainer>().UID);
			xmlElement2.AppendChild(xmlElement3);
		}
		XmlElement xmlElement4 = document.CreateElement("defendingCorps");
		xmlElement.AppendChild(xmlElement4);
		foreach (Corps defender in Defenders)
		{
			XmlElement xmlElement5 = document.CreateElement("corps");
			xmlElement5.SetAttribute("uid", defender.GetComponent<UIDContainer>().UID);
			xmlElement4.AppendChild(xmlElement5);
		}
		return xmlElement;
	}

	public void ParseFromXML(XmlElement element)
	{
		foreach (XmlElement item in element.GetElementsByTagName("attackingCorps")[0].ChildNodes)
		{
			LetJoinAsAttacker(WorldController.Instance.GetCorpsByUID(item.GetAttribute("uid")));
		}
		foreach (XmlElement item2 in element.GetElementsByTagName("defendingCorps")[0].ChildNodes)
		{
			LetJoinAsDefender(WorldController.Instance.GetCorpsByUID(item2.GetAttribute("uid")));
		}
	}
}
