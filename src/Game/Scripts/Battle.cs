/*
 * Tracks one fight between attacking and defending corps and applies damage as loss of division
 * organisation. LetJoinAsAttacker and LetJoinAsDefender also record the battle in the corps'
 * InBattles list, and LetLeave removes both links. DoAction runs for one acting corps at a time.
 * Once DestroyNeeded reports the fight is over, DestroySelf releases every corps, destroys the
 * emitters and removes the battle from MilitaryController's list. Saving and loading refer to
 * corps by UID.
 */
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

	/// <summary>
	/// Uses only the first attacker's and first defender's provinces and picks the water prefab per
	/// side. Only the attacker's emitter gets a Target, so only it shows an arrow.
	/// </summary>
	public void CreateParticleEmitters()
	{
		if (Attackers.Count <= 0 || Defenders.Count <= 0)
		{
			return;
		}
		Province attackerPlace = Attackers[0].transform.parent.GetComponent<Province>();
		Province defenderPlace = Defenders[0].transform.parent.GetComponent<Province>();
		GameObject attackerPrefab = null;
		GameObject defenderPrefab = null;
		if (!attackerPlace.Terrain.Water)
		{
			attackerPrefab = MilitaryController.Instance.PrefabBattleParticles;
		}
		else
		{
			attackerPrefab = MilitaryController.Instance.PrefabBattleParticlesWater;
		}
		if (!defenderPlace.Terrain.Water)
		{
			defenderPrefab = MilitaryController.Instance.PrefabBattleParticles;
		}
		else
		{
			defenderPrefab = MilitaryController.Instance.PrefabBattleParticlesWater;
		}
		GameObject attackerEmitter = Object.Instantiate(attackerPrefab);
		attackerEmitter.transform.SetParent(attackerPlace.transform);
		attackerEmitter.transform.localPosition = new Vector3(0f, 0f, 0f);
		attackerEmitter.GetComponent<BattleParticles>().Target = defenderPlace;
		GameObject defenderEmitter = Object.Instantiate(defenderPrefab);
		defenderEmitter.transform.SetParent(defenderPlace.transform);
		defenderEmitter.transform.localPosition = new Vector3(0f, 0f, 0f);
		Emitters.Add(attackerEmitter.GetComponent<BattleParticles>());
		Emitters.Add(defenderEmitter.GetComponent<BattleParticles>());
	}

	/// <summary>
	/// For a corps not in this battle, nothing changes.
	/// </summary>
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

	/// <summary>
	/// Each of the sender's divisions that still has organisation strikes one random able division
	/// of a random able enemy corps.
	/// </summary>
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
			if (corps == null)
			{
				continue;
			}
			Division randomAbleDivision = GetRandomAbleDivision(corps);
			if (randomAbleDivision == null)
			{
				continue;
			}
			// Hard targets take HardAttack and others take SoftAttack, each times a random factor
			// from 0.75 to 1.25. A zero roll is raised to 0.1.
			float damage = 0f;
			if (randomAbleDivision.HardTarget)
			{
				damage = division.HardAttack * Random.Range(0.75f, 1.25f);
			}
			else
			{
				damage = division.SoftAttack * Random.Range(0.75f, 1.25f);
			}
			if (damage == 0f)
			{
				damage = 0.1f;
			}
			// The floor is 10% of the raw roll, taken before research and defense modifiers apply.
			float minimumDamage = damage * 0.1f;
			damage *= division.OwnedBy.Research.OffensiveFactor;
			// The target's Defense applies when it is attacking and StaticDefense when it is
			// defending.
			if (Attackers.Contains(corps))
			{
				damage -= randomAbleDivision.Defense;
			}
			if (Defenders.Contains(corps))
			{
				damage -= randomAbleDivision.StaticDefense;
			}
			if (damage > 0f)
			{
				// Example: a defensive factor of 1.2 gives 1 - 0.2 = 0.8, cutting positive damage
				// by 20%. Negative damage is instead scaled further below zero.
				damage *= 1f - (randomAbleDivision.OwnedBy.Research.DefensiveFactor - 1f);
			}
			else
			{
				damage *= randomAbleDivision.OwnedBy.Research.DefensiveFactor;
			}
			if (damage < minimumDamage)
			{
				if (damage >= 0f)
				{
					damage = minimumDamage;
				}
				else
				{
					// Example: a floor of 1 with damage of -20 gives 1 × 0.985^20 ≈ 0.74. Heavy
					// defense shrinks the hit without reaching zero.
					float excessDefense = Mathf.Abs(damage);
					damage = minimumDamage * Mathf.Pow(0.985f, excessDefense);
				}
			}
			// Supply ratios are clamped to 0..1, so a surplus gives no bonus.
			damage *= Mathf.Clamp01(sender.OwnedBy.Industry.GetRealSuppliesRatio());
			if (division.UsesOil)
			{
				damage *= Mathf.Clamp01(sender.OwnedBy.Industry.GetRealSuppliesOilRatio());
			}
			if (Defenders.Contains(corps))
			{
				// Each fortress level multiplies damage by 0.66, so two levels give about 0.44.
				damage *= Mathf.Pow(0.66f, randomAbleDivision.transform.parent.GetComponent<Corps>().GetPlace().EnhancementFortress.Level);
				Province place = corps.GetPlace();
				if (place.Terrain.Forest)
				{
					// A terrain bonus above 1 reduces damage and below 1 raises it. A bonus of 1.2
					// gives 0.8. Several terrain flags stack.
					damage *= 1f + (1f - randomAbleDivision.BonusDefForest);
				}
				if (place.Terrain.Desert)
				{
					damage *= 1f + (1f - randomAbleDivision.BonusDefDesert);
				}
				if (place.Terrain.Mountains)
				{
					damage *= 1f + (1f - randomAbleDivision.BonusDefMountains);
				}
				if (place.Terrain.Plane)
				{
					damage *= 1f + (1f - randomAbleDivision.BonusDefPlane);
				}
				if (!place.Terrain.Water && sender.GetPlace().Terrain.Water)
				{
					// Attacks from water onto land deal a tenth of the damage.
					damage *= 0.1f;
				}
				// Each attacking direction beyond the first adds 25%. Three directions give 1.25²
				// = 1.5625.
				damage *= Mathf.Pow(1.25f, corps.CountAttackingDirections() - 1);
			}
			// No supplies, or no oil for an oil-using division, zero the hit after all other
			// modifiers.
			if (sender.OwnedBy.Industry.GetRealSuppliesRatio() == 0f)
			{
				damage = 0f;
			}
			if (division.UsesOil && sender.OwnedBy.Industry.GetRealSuppliesOilRatio() == 0f)
			{
				damage = 0f;
			}
			randomAbleDivision.Organisation -= damage;
			if (randomAbleDivision.Organisation < 0f)
			{
				randomAbleDivision.Organisation = 0f;
			}
		}
	}

	/// <summary>
	/// The battle ends if a side is empty, a corps reference is destroyed, or any defender–attacker
	/// pair is no longer in neighbouring provinces.
	/// </summary>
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
		// Iterates over copies because LetLeave removes entries from these lists.
		foreach (Corps defender in new List<Corps>(Defenders))
		{
			LetLeave(defender);
		}
		foreach (Corps attacker in new List<Corps>(Attackers))
		{
			LetLeave(attacker);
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
		XmlElement battleElement = document.CreateElement("battle");
		XmlElement attackingElement = document.CreateElement("attackingCorps");
		battleElement.AppendChild(attackingElement);
		foreach (Corps attacker in Attackers)
		{
			XmlElement corpsElement = document.CreateElement("corps");
			corpsElement.SetAttribute("uid", attacker.GetComponent<UIDContainer>().UID);
			attackingElement.AppendChild(corpsElement);
		}
		XmlElement defendingElement = document.CreateElement("defendingCorps");
		battleElement.AppendChild(defendingElement);
		foreach (Corps defender in Defenders)
		{
			XmlElement corpsElement = document.CreateElement("corps");
			corpsElement.SetAttribute("uid", defender.GetComponent<UIDContainer>().UID);
			defendingElement.AppendChild(corpsElement);
		}
		return battleElement;
	}

	public void ParseFromXML(XmlElement element)
	{
		// Corps rejoin through the join methods, so their InBattles lists are restored too. Only
		// the first attackingCorps and defendingCorps elements are read.
		foreach (XmlElement corpsElement in element.GetElementsByTagName("attackingCorps")[0].ChildNodes)
		{
			LetJoinAsAttacker(WorldController.Instance.GetCorpsByUID(corpsElement.GetAttribute("uid")));
		}
		foreach (XmlElement corpsElement in element.GetElementsByTagName("defendingCorps")[0].ChildNodes)
		{
			LetJoinAsDefender(WorldController.Instance.GetCorpsByUID(corpsElement.GetAttribute("uid")));
		}
	}
}
