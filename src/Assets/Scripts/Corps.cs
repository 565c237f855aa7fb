/*
 * A Corps is a unit component parented under the Province it occupies, and its place is always
 * read back from transform.parent. Each round DoNextRound either advances one province along a
 * path that Move recomputes through Pathfinder only after the order changed, or, when the corps is
 * in battles, acts in one of them at random. Moving between land and water rescales each
 * division's organisation and swaps its stats through OnEnteringWater and OnEnteringLand.
 * CoAnimateMovement then slides the visual onto the new parent, and the XML methods save the corps
 * and rebuild it, looking nations and provinces up by UID through WorldController.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Corps : MonoBehaviour, XMLManageable {


	/* BASE VALUES */
	private bool selected;

	/* VARIABLES */
	public List<Division> Divisions;

	public Nation OwnedBy;

	public List<Battle> InBattles;
	public Province OldPlace;

	public ArmySymbol ArmySymbol;


	/// <summary>
	/// Null means no order; a target equal to the current place also counts as no order in
	/// HasMoveOrder.
	/// </summary>
	private Province MoveTarget;

	// VAR. FOR INTERPOLATION
	private Transform TranslateTo;

	/// <summary>
	/// Starts with the current province at index 0; Move steps to index 1 and drops index 0.
	/// </summary>
	private List<Province> PathToGo;

	public bool Surrendered = false;

	/* GETTERS & SETTERS */
	private bool DirtyPath = false;
	/// <summary>
	/// Setting this true forces Move to recompute the path on its next call.
	/// </summary>
	public bool WorldIsDirty {
		get { return DirtyPath; }
		set{ DirtyPath = value; }
	}

	public bool Selected {
		get { return selected; }
		set { selected = value; }
	}

	void Awake() {
		Divisions = new List<Division>();
		InBattles = new List<Battle>();
		ArmySymbol.gameObject.SetActive(false);

		PathToGo = new List<Province>();
	}

	/// <summary>
	/// Stops every coroutine on this component first, so only one animation loop drives the
	/// transform at a time.
	/// </summary>
	public void AnimateMovement() {
		this.StopAllCoroutines();
		StartCoroutine(CoAnimateMovement());
	}

	/// <summary>
	/// Runs one step per frame until the transform reaches the parent position. The symbol is only
	/// shown once the place is unfogged, and a hidden corps snaps straight to its place. The place
	/// is looked up at most once and then reused.
	/// </summary>
	IEnumerator CoAnimateMovement() {
		Province place = null;
		bool firstUpdateDone = false;
		while(true) {
			yield return null; // Start one frame later.
			// The loop ends as soon as the transform sits on the parent position.
			if (transform.position != transform.parent.position) {
				if (!ArmySymbol.gameObject.activeSelf) {
					if (place == null) {
						place = GetPlace();
					}
					if (!place.Fogged) {
						if (!firstUpdateDone) {
							ArmySymbol.UpdateData();
							firstUpdateDone = true;
						}
						ArmySymbol.gameObject.SetActive(true);
					}
				}

				// MoveTowards with Time.deltaTime as the step gives one world unit per second,
				// about 0.033 per frame at 30 fps.
				if (ArmySymbol.gameObject.activeSelf) {
					// Move Corps object towards parent object world position.
					// Used to animate soldiers moving from one place to another in a smooth manner.
					transform.position = Vector3.MoveTowards(transform.position, transform.parent.position, Time.deltaTime);
					// Gaps wider than this snap instead of sliding. For example, 0.7 units away
					// snaps between normal provinces, but slides when either end has ScaleLevel 1,
					// where the limit is 1.
					float maxDistance = 0.5f;
					if (place == null) {
						place = GetPlace();
					}
					if (place.ScaleLevel == 1 || (OldPlace != null && OldPlace.ScaleLevel == 1)) {
						maxDistance = 1f;
					}

					if ((transform.parent.position - transform.position).magnitude > maxDistance) {
						transform.position = transform.parent.position;
					}
					if (OldPlace.Fogged) {
						transform.position = transform.parent.position;
					}

					if (transform.position == transform.parent.position) {
						// If we've reached our new destination within the world,
						// update the destination's army symbol.
						if (place == null) {
							place = GetPlace();
						}
						place.UpdateArmySymbol();
					}
				} else {
					// A hidden corps jumps directly, so nothing animates under fog.
					transform.position = transform.parent.position;
				}
			} else break;
		}
	}

	public bool HasMoveOrder() {
		return (MoveTarget != GetPlace()) && (MoveTarget != null);
	}

	/// <summary>
	/// True only when the corps defends in at least one battle and attacks in none;
	/// IsInBattleAttacker is the mirror case.
	/// </summary>
	public bool IsInBattleDefender() {
		bool isDefender = false;
		bool isAttacker = false;
		foreach(Battle b in InBattles) {
			if (b.Defenders.Contains(this))
				isDefender = true;
			if (b.Attackers.Contains(this))
				isAttacker = true;
		}

		return isDefender && !isAttacker;
	}

	public bool IsInBattleAttacker() {
		bool isDefender = false;
		bool isAttacker = false;
		foreach(Battle b in InBattles) {
			if (b.Defenders.Contains(this))
				isDefender = true;
			if (b.Attackers.Contains(this))
				isAttacker = true;
		}

		return !isDefender && isAttacker;
	}

	public bool IsInBattle() {
		return InBattles.Count > 0;
	}

	public Province GetMoveTarget() {
		return MoveTarget;
	}

	public void DoNextRound() {
		// Records the province held before this round's step; the animation reads OldPlace for its
		// fog and scale checks.
		OldPlace = transform.parent.GetComponent<Province>();
		if (InBattles.Count == 0) {
			// No battles
			// Perform moves.
			if (MoveTarget != null && GetPlace() != MoveTarget) {
				Province oldPlace = GetPlace();
				// Move toward target.
				Move();
				Province newPlace = GetPlace();

				// The terrain switch compares the provinces before and after the single step Move
				// made.
				if (oldPlace != newPlace) {
					if (!oldPlace.Terrain.Water && newPlace.Terrain.Water) // From land to sea.
						OnEnteringWater();
					if (oldPlace.Terrain.Water && !newPlace.Terrain.Water) // From sea to land.
						OnEnteringLand();
				}
			}
		} else {
			// In battle(s)
			// Perform attacks with remaining organization.
			if (GetOrg() > 0) {
				// Range with int bounds excludes the upper bound, so with 3 battles i is 0, 1 or
				// 2. Nothing happens when total organisation is 0.
				int i = UnityEngine.Random.Range(0, InBattles.Count);
				InBattles[i].DoAction(this);
			}
		}
	}

	/// <summary>
	/// Leaves only the battles where this corps attacks and keeps its defender roles. It then sets
	/// the target to the current place so HasMoveOrder turns false.
	/// </summary>
	public void CancelAttack() {
		// Iterates over a copy so leaving cannot disturb the enumeration of InBattles.
		foreach(Battle b in new List<Battle>(InBattles)) {
			if (b.Attackers.Contains(this))
				b.LetLeave(this);
		}

		MoveTarget = GetPlace();

		// On water this reapplies the naval stats. Percent is taken from the current maximum, so a
		// corps already at sea keeps its organisation ratio.
		if (GetPlace().Terrain.Water)
			OnEnteringWater();
	}

	/// <summary>
	/// Returns the first neighbour, in Neighbours order, that meets the highest-ranked rule that
	/// any neighbour meets, or null when none does. The water and land branches exclude each other.
	/// </summary>
	public Province GetProvinceForRetreat() {
		// Retreat order:
		// 1) Own Water.
		// 2) Any non-enemy uncontrolled water.
		// 3) Allied water.
		// 4) Water where own corps are fighting.
		if (GetPlace().Terrain.Water) {
			foreach(Province p in GetPlace().Neighbours) {
				if (p.AbandonedBy(OwnedBy))
					continue;
				if (p.Terrain.Water && p.CountCorpsOf(OwnedBy) > 0 && p.CountCorpsInBattle() == 0)
					return p;
			}
			foreach(Province p in GetPlace().Neighbours) {
				// Empty water is accepted without the AbandonedBy check.
				if (p.Terrain.Water && (p.CountCorps() == 0))
					return p;
			}
			foreach(Province p in GetPlace().Neighbours) {
				// Occupied water with no battle is rejected if any nation on it is at war with the
				// owner.
				if (p.Terrain.Water && p.CountCorps() > 0 && p.CountCorpsInBattle() == 0) {
					// Do not allow retreat into a war enemy corps hosting water province.
					bool canRetreat = true;
					foreach(Nation eachNation in p.GetNationsOnIt()) {
						if (eachNation != OwnedBy && OwnedBy.Diplomacy.HasActive<ContractWar>(OwnedBy, eachNation))
							canRetreat = false;
					}
					if (canRetreat)
						return p;
				}
			}
			foreach(Province p in GetPlace().Neighbours) {
				if (p.AbandonedBy(OwnedBy))
					continue;
				if (p.Terrain.Water && p.CountCorpsOf(OwnedBy) > 0 && p.CountCorpsInBattle() > 0)
					return p;
			}
		}

		// Retreat priority:
		// 1) Own Land.
		// 2) Occupied Land by own controlled.
		// 3) Own land with other controlled.
		// 4) Land where own corps are fighting.
		if (!GetPlace().Terrain.Water) {
			// Own land side retreat order:
			foreach (Province p in GetPlace().Neighbours) {
				if (p.AbandonedBy(OwnedBy)) continue;
				if (p.OwnedBy == OwnedBy && p.ControlledBy == OwnedBy && p.CountCorpsInBattle() == 0)
					return p;
			}

			foreach (Province p in GetPlace().Neighbours) {
				if (p.AbandonedBy(OwnedBy)) continue;
				if (p.OwnedBy != OwnedBy && p.ControlledBy == OwnedBy && p.CountCorpsInBattle() == 0)
					return p;
			}

			foreach (Province p in GetPlace().Neighbours) {
				// Land this nation owns but another controls, with no corps on it, is taken
				// without the AbandonedBy check.
				if (p.OwnedBy == OwnedBy && p.ControlledBy != OwnedBy && (p.CountCorps() == 0))
					return p;
			}

			foreach (Province p in GetPlace().Neighbours) {
				if (p.AbandonedBy(OwnedBy))
					continue;
				if (p.CountCorpsInBattle() > 0 && p.CountCorpsOf(OwnedBy) > 0)
					return p;
			}
		}

		return null;
	}

	/// <summary>
	/// Surrendered is set in both outcomes; Move clears it once the path has at most one entry
	/// left.
	/// </summary>
	public void Retreat() {
		foreach(Battle b in new List<Battle>(InBattles))
			b.LetLeave(this);

		// Smart retreat location algo:
		// On foot into own land tile.
		// On Water into own water.
		// Otherwise, the corps is destroyed.
		Province retreat = GetProvinceForRetreat();

		// With no retreat province the corps drops its attacks and is deleted.
		if (retreat == null) {
			CancelAttack();
			MilitaryController.Instance.DeleteCorps(this);
		}
		else MoveTo(retreat);
		Surrendered = true;
	}

	public Province GetPlace() {
		return transform.parent.GetComponent<Province>();
	}

	/// <summary>
	/// The path is marked dirty only when the target really changes and differs from the current
	/// place, so reissuing the same order keeps the cached path.
	/// </summary>
	public void MoveTo (Province target) {
		Province oldTarget = MoveTarget;
		MoveTarget = target;

		if (target != GetPlace() && (target != oldTarget))
			DirtyPath = true;
	}

	/// <summary>
	/// Advances at most one province per call.
	/// </summary>
	void Move() {
		// Movement algorithm
		if (DirtyPath) {
			PathToGo = Pathfinder.GetPath(GetPlace(), MoveTarget);
			DirtyPath = false;
		}

		// If reaching destination is possible, do it.
		if (PathToGo.Count > 1) {
			transform.SetParent(PathToGo[1].transform, true);
			PathToGo.RemoveAt(0);
		}

		if (PathToGo.Count <= 1 && Surrendered)
			Surrendered = false;
	}

	/* GETTERS AND SETTERS */
	public float GetOrgPercent() {
		// Ratio of summed organisation to summed maximum, e.g. (30 + 60) / (50 + 100) = 0.6.
		return GetOrg() / GetMaxOrg();
	}
	public float GetMaxOrg() {
		float res = 0;
		for (int i=0; i<Divisions.Count; i++) {
			res += Divisions[i].MaxOrganisation;
		}
		return res;
	}

	/// <summary>
	/// Land maximum taken from each modernizer, regardless of the naval values currently set.
	/// </summary>
	public float GetMaxOrgLand() {
		float res = 0;
		for (int i=0; i<Divisions.Count; i++) {
			res += Divisions[i].GetComponent<DivisionModernizer>().GetPossibleMaxOrg();
		}
		return res;
	}

	public float GetOrg() {
		float res = 0;
		for (int i=0; i<Divisions.Count; i++) {
			res += Divisions[i].Organisation;
		}
		return res;
	}

	/// <summary>
	/// Counts the divisions sharing each DivisionName. Only a strictly higher count replaces the
	/// result, so ties go to the earliest division in the list. An empty list returns null.
	/// </summary>
	public Division GetMostOftenDivision() {
		Division res = null;
		int resAmount = 0;
		foreach (Division div in Divisions) {
			int c = 0;
			foreach (Division div2 in Divisions) {
				if (div2.DivisionName == div.DivisionName) c++;
			}
			if (res == null || c > resAmount) {
				res = div;
				resAmount = c;
			}
		}
		return res;
	}

	/// <summary>
	/// Takes the denominator explicitly. ParseFromXML passes 50, because on water the saved
	/// organisation was relative to the naval maximum of 50 while CalculateFinalValues has just
	/// restored the land maximum.
	/// </summary>
	public void OnEnteringWater(float maxOrg) {
		foreach(Division div in Divisions) {
			// For example, organisation 30 with maximum 60 gives 0.5, which becomes 25 of 50.
			float percent = Mathf.Clamp01(div.Organisation / maxOrg);
			div.MaxOrganisation = 50;
			div.Organisation = div.MaxOrganisation * percent;
			div.Defense = 0;
			div.StaticDefense = 0;
			div.HardAttack = 1;
			div.SoftAttack = 1;
		}
	}

	public void OnEnteringWater() {
		foreach(Division div in Divisions) {
			float percent = Mathf.Clamp01(div.Organisation / div.MaxOrganisation);
			div.MaxOrganisation = 50;
			div.Organisation = div.MaxOrganisation * percent;
			div.Defense = 0;
			div.StaticDefense = 0;
			div.HardAttack = 1;
			div.SoftAttack = 1;
		}
	}

	/// <summary>
	/// The ratio is not clamped here. CalculateFinalValues also resets Organisation, and the next
	/// line overwrites that; for example, 25 of 50 becomes 30 of a land maximum of 60.
	/// </summary>
	public void OnEnteringLand() {
		foreach(Division div in Divisions) {
			float percent = div.Organisation / div.MaxOrganisation;

			div.GetComponent<DivisionModernizer>().CalculateFinalValues();

			div.Organisation = div.MaxOrganisation * percent;
		}
	}

	// LEAVES ALL BATTLES FOR CONVENIENCE.
	public void LeaveAllBattles() {
		foreach(Battle battle in new List<Battle>(InBattles)) {
			battle.LetLeave(this);
		}
	}

	/// <summary>
	/// Counts the distinct provinces that attackers hit this corps from, across the battles where
	/// it defends; returns 0 if there are none.
	/// </summary>
	public int CountAttackingDirections() {
		// Only used for denial of supply logic...
		if (InBattles.Count > 0) {
			HashSet<Province> directions = null;
			foreach (Battle battle in InBattles) {
				if (battle.Defenders.Contains(this)) {
					foreach (Corps corp in battle.Attackers) {
						if (directions == null) directions = new HashSet<Province>();
						directions.Add(corp.GetPlace());
					}
				}
			}
			if (directions != null) {
				return directions.Count;
			}
		}
		return 0;
	}

	public XmlElement GetXMLElement(XmlDocument document) {
		XmlElement infoNode = document.CreateElement("corps");
		infoNode.SetAttribute("uid", GetComponent<UIDContainer>().UID);
		infoNode.SetAttribute("ownedBy", OwnedBy.GetComponent<UIDContainer>().UID);
		infoNode.SetAttribute("place", GetPlace().GetComponent<UIDContainer>().UID);
		infoNode.SetAttribute("oldPlace", OldPlace.GetComponent<UIDContainer>().UID);
		// moveTarget is written only when an order exists, which ParseFromXML checks with
		// HasAttribute.
		if (GetMoveTarget() != null) {
			infoNode.SetAttribute("moveTarget", GetMoveTarget().GetComponent<UIDContainer>().UID);
		}
		infoNode.SetAttribute("surrendered", Surrendered.ToString());

		XmlElement divsNode = document.CreateElement("divisions");
		infoNode.AppendChild(divsNode);
		foreach(Division div in Divisions) {
			divsNode.AppendChild(div.GetXMLElement(document));
		}

		return infoNode;
	}

	public void ParseFromXML(XmlElement element) {
		GetComponent<UIDContainer>().UID = element.GetAttribute("uid");
		OwnedBy = WorldController.Instance.GetNationByUID(element.GetAttribute("ownedBy"));
		// Parented straight to the saved province, and localPosition is zeroed below so no
		// animation plays.
		transform.SetParent(WorldController.Instance.GetProvinceByUID(element.GetAttribute("place")).transform);
		OldPlace = WorldController.Instance.GetProvinceByUID(element.GetAttribute("oldPlace"));
		if (element.HasAttribute("moveTarget")) {
			// Cleared first so that, if the order reaches MoveTo, the target counts as changed and
			// the path is marked dirty.
			MoveTarget = null;
			MilitaryController.Instance.GiveOrderMove(this, WorldController.Instance.GetProvinceByUID(element.GetAttribute("moveTarget")));
		}
		Surrendered = Boolean.Parse(element.GetAttribute("surrendered"));

		transform.localPosition = Vector3.zero;

		// Each saved division is matched by name against the owner's buildable prefabs, with
		// underscores turned back into spaces. A name matching no prefab is skipped, and one
		// matching several prefabs produces several divisions.
		foreach(XmlElement divEl in element.GetElementsByTagName("divisions")[0].ChildNodes) {
			foreach(GameObject divPref in OwnedBy.Production.BuildableDivisions) {
				if (divPref.GetComponent<Division>().DivisionName == divEl.GetAttribute("name").Replace('_', ' ')) {
					GameObject div = GameObject.Instantiate(divPref);
					div.transform.SetParent(transform);
					div.GetComponent<Division>().OwnedBy = OwnedBy;

					div.GetComponent<Division>().ParseFromXML(divEl);
					// Passing true keeps the parsed Organisation while recomputing the other stats
					// for the saved level.
					div.GetComponent<DivisionModernizer>().CalculateFinalValues(true);

					Divisions.Add(div.GetComponent<Division>());
				}
			}
		}

		// When on water: apply naval values.
		if (GetPlace().Terrain.Water)
			OnEnteringWater(50);
	}
}
