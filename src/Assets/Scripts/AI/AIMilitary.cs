using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Per-round military behaviour for the nation this component sits on. DoNextRound drives it: enemy
/// list, corps placement, troop moves, attacks and ICBM targets.
/// </summary>
public class AIMilitary : AIAbstract {
	List<Nation> Enemies;
	Nation nb1 = null;
	Nation nb2 = null;
	bool hasCorps = false;
	int beachesCount = 0;
	/// <summary>
	/// filledTargetProvs, reduceBy1 and movableCorps are scratch state for SpreadTroopsEvenly and
	/// are cleared at the start of each use.
	/// </summary>
	Dictionary<Province, int> filledTargetProvs;
	Dictionary<Province, int> reduceBy1;
	List<Corps> movableCorps;


	public AIMilitary () : base() {	}

	public override void Init () {
		base.Init ();
		Enemies = new List<Nation> ();
		filledTargetProvs = new Dictionary<Province, int> ();
		reduceBy1 = new Dictionary<Province, int> ();
		movableCorps = new List<Corps> ();
	}
	
	public override  void DoNextRound () {
		base.DoNextRound ();
		// Enemies is rebuilt first because MoveTroops, Attack and UseICBMs all read it.
		UpdateEnemies ();
		PlaceCorps ();
		// hasCorps is read after PlaceCorps so that corps placed this round count. beachesCount is
		// refreshed only when there are corps, the only case in which it is read.
		hasCorps = WorldController.Instance.HasCorps (GetNation ());
		if (hasCorps) {
			beachesCount = GetMainAI().CountControlledBeaches();
		}
		MoveTroops ();
		// Attack runs after MoveTroops and skips corps that already have a move order, so corps
		// redistributed this round are not also sent into an attack.
		Attack ();
		UseICBMs ();
	}

	/// <summary>
	/// Puts every produced division into a random province the nation both owns and controls.
	/// </summary>
	void PlaceCorps () {
		if (GetNation ().Production.PlacableDivisions.Count > 0) {
			List<Province> ownedAndControlled = WorldController.Instance.GetOwnedAndControlledProvinces(GetNation());
			if(ownedAndControlled.Count>0) {
				foreach(GameObject div in GetNation().Production.PlacableDivisions) {
					Province prov = ownedAndControlled[Random.Range(0, ownedAndControlled.Count)];
					MilitaryController.Instance.PlaceNewCorps(div.GetComponent<Division>(), prov);
				}
				// The queue is cleared only when a province was available. Otherwise the divisions
				// wait for the next round.
				GetNation().Production.PlacableDivisions.Clear();
			}
		}
	}

	/// <summary>
	/// Enemies are members of active war contracts plus members of war contracts this nation has
	/// sent.
	/// </summary>
	void UpdateEnemies () {
		Enemies.Clear ();
		// This pass adds without a duplicate check, so a nation in two wars appears twice. Callers
		// gather targets in HashSets, so repeats do not duplicate targets.
		if (GetNation ().Diplomacy.CountActiveContracts<ContractWar> () > 0) {
			foreach (ContractWar cwar in GetNation().Diplomacy.GetActiveContracts<ContractWar>()) {
				foreach (Nation mem in cwar.Members) {
					if (mem != GetNation ())
						Enemies.Add (mem);
				}
			}
		}

		foreach (ContractGeneral sentContract in GetNation ().Diplomacy.GetAllSentContracts ()) {
			if (sentContract is ContractWar) {
				ContractWar cwar = (ContractWar) sentContract;
				foreach (Nation mem in cwar.Members) {
					// Members of sent contracts are kept only while they are still among
					// WorldController's nations.
					if (mem != GetNation () && ! Enemies.Contains (mem) && WorldController.Instance.Nations.Contains(mem))
						Enemies.Add (mem);
				}
			}
		}
	}

	/// <summary>
	/// Picks enemy provinces next to own idle corps on land, or next to sea provinces holding own
	/// corps. Each is attacked only if enough strength borders it.
	/// </summary>
	void Attack () {
		if (hasCorps && Enemies.Count > 0) {
			HashSet<Province> toAttack = null;
			// get target provinces
			foreach (Nation enemy in Enemies) {
				//land provinces
				foreach (Province prov in GetMainAI().GetControlledBorderProvincesTo(enemy, false)) {
					// Only border provinces with standing own corps that are not in battle yield
					// land targets.
					if (prov.CountStandingCorpsNotInBattleOf(GetNation ()) > 0) {
						foreach (Province neighbour in prov.Neighbours) {
							if (neighbour.ControlledBy == enemy) {
								if (toAttack == null || ! toAttack.Contains(neighbour)) {
									if (toAttack == null) {
										toAttack = new HashSet<Province>();
									}
									toAttack.Add(neighbour);
								}
							}
						}
					}
				}

				//enemy provinces next to sea provinces with own corps
				foreach (Province enemyProvince in WorldController.Instance.GetControlledProvinces_Internal(enemy)) {
					foreach(Province neighbor in enemyProvince.Neighbours) {
						//if sea and we have CORPS tere
						if (neighbor.Terrain.Water && neighbor.CountCorpsOf(GetNation())>0) {
							if(toAttack == null || ! toAttack.Contains(enemyProvince)) {
								if(toAttack == null) {
									toAttack = new HashSet<Province>();
								}
								toAttack.Add(enemyProvince);
							}
						}
					}

				}
			}

			
			if (toAttack != null) {
				//check for each target if we can win it, if so attack
				foreach (Province p in toAttack) {
					// count defending org
					float defenseOrg = 0f;
					// Defence counts every non-surrendered corps in the target, whoever owns it.
					foreach (Corps c in p.GetCorpsArray()) {
						if (!c.Surrendered) {
							defenseOrg += c.GetOrg ();
						}
					}
					
					//count own org land
					float ownOrg = 0f;
					//count own org at sea
					float motherOrg = 0f;
					
					// Land strength comes only from neighbours this nation controls. Water
					// neighbours feed motherOrg, used only for landings.
					foreach(Province neighbor in p.Neighbours) {
						if (neighbor.ControlledBy == GetNation()) {
							foreach(Corps c in neighbor.GetCorpsArray()) {
								if(c.OwnedBy == GetNation() && !c.IsInBattle() && !c.Surrendered) {
									ownOrg += c.GetOrg();
								}
							}
						} else if(neighbor.Terrain.Water) {
							foreach(Corps c in neighbor.GetCorpsArray()){
								if(c.OwnedBy == GetNation() && !c.IsInBattle() && !c.Surrendered) {
									motherOrg += c.GetOrg();
								}
							}
						}
					}
					
					// attack if win chance is high
					if(ownOrg >= defenseOrg * 1.2f) {
						// A land attack needs 1.2 times the defence. With defenseOrg 50, ownOrg
						// must reach 60. Corps are then sent until their org covers ownOrg, which
						// in practice sends every eligible corps.
						float tmpOrg = ownOrg;
						foreach(Province neighbour in p.Neighbours) {
							if(neighbour.ControlledBy == GetNation() && !neighbour.Terrain.Water) {
								foreach(Corps c in neighbour.GetCorpsArray()) {
									// Corps counted in ownOrg that already have a move order are
									// not re-ordered, so fewer may move than were counted.
									if(!c.HasMoveOrder() && c.OwnedBy == GetNation() && !c.IsInBattle() && !c.Surrendered && c.GetOrg()>0) {
										MilitaryController.Instance.GiveOrderMove(c, p);
										tmpOrg -= c.GetOrg();
										if(tmpOrg <= 0) {
											break;
										}
									}
								}
							}
							if(tmpOrg<=0) {
								break;
							}
						}
					}
					
					//attack beaches with landings
					if(motherOrg >= defenseOrg * 10f && p.IsBeach()) {
						float tmpOrg = motherOrg;
						foreach(Province neighbour in p.Neighbours) {
							if(neighbour.Terrain.Water && neighbour.CountCorpsNotInBattleOf(GetNation())>0) {
								foreach(Corps c in neighbour.GetCorpsArray()) {
									if(!c.HasMoveOrder() && c.OwnedBy == GetNation() && !c.IsInBattle() && !c.Surrendered && c.GetOrg()>0) {
										MilitaryController.Instance.GiveOrderMove(c, p);
										tmpOrg -= c.GetOrg();
										if(tmpOrg <= 0) {
											break;
										}
									}
								}
							}
							if(tmpOrg<=0) {
								break;
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Without enemies, troops gather at the borders of aim nations, or else one ring inside the
	/// border. With enemies, they spread over threatened provinces.
	/// </summary>
	void MoveTroops () {
		if (hasCorps) {

            //if Nation has no enemies, move corps to where they will be needed or spread around
			if (Enemies.Count == 0) {
				List<Nation> aimNations = new List<Nation> ();
				LocalAimConquer[] aimConquers = GetNation ().GetComponents<LocalAimConquer> ();
				foreach (LocalAimConquer conquer in aimConquers) {
					aimNations.Add (conquer.TargetNation);
				}
				LocalAimDefendAgainst[] aimDefends = GetNation ().GetComponents<LocalAimDefendAgainst> ();
				foreach (LocalAimDefendAgainst defend in aimDefends) {
					aimNations.Add (defend.TargetNation);
				}
				// A nation named by several aims appears more than once. This is harmless because
				// border checks only test membership.
				if (aimNations.Count > 0) { //nations planned to be conquered, move troops to their borders
					MoveTroopsToBorders (beachesCount>0, aimNations.ToArray ());
				} else {
					MoveTroopsTo2ndBorders (beachesCount>0);
				}
            //if Nation has enemies and corps, move corps to the provinces nearby
			} else {

                //get all provinces nearby enemy provinces
                List<Province> target = GetVulnerableProvinces ();
				// Sea provinces beside enemy beaches become targets only if this nation has
				// beaches itself.
				if (GetMainAI ().HasBeaches ()) {
					HashSet<Province> tmpTarget = null;
					//add sea provinces next to enemy beaches connected to the nation
					foreach (Nation enemy in Enemies) {
						if(enemy.GetComponent<AIMain>().HasBeaches()) {
							foreach(Province p in enemy.GetComponent<AIMain>().GetControlledBeachesConnectedTo(GetNation())){
								foreach(Province neighbor in p.Neighbours){
									if(neighbor.Terrain.Water) {
										if(tmpTarget==null) {
											tmpTarget = new HashSet<Province>();
										}
										tmpTarget.Add(neighbor);
									}
								}
							}
						}
					}
					if(tmpTarget!=null) {
						foreach(Province p in tmpTarget) {
							if(!target.Contains(p)) {
								target.Add(p);
							}
						}
					}
				}
					
				if (target.Count > 0) {
					SpreadTroopsEvenly (target);
				} else { //backup move to border with enemy nation
					MoveTroopsToBorders (beachesCount>0, Enemies.ToArray ());
				}
			}
		}
	}

	/// <summary>
	/// Returns own provinces adjacent to visible enemy provinces that hold any corps. It never
	/// returns null, so callers can test Count.
	/// </summary>
	List<Province> GetVulnerableProvinces () {
		HashSet<Province> tmpSafer = null;
        //iterate over all enemies
        foreach (Nation enemy in Enemies) {
            //iterate over all enemy's known provinces
            foreach (Province p in GetMainAI().GetVisibleProvinces(enemy)) {
				//if an enemy has a Corps on it, check if any of its neighbors is under control of the Nation
				if (p.CountCorps ()>0) {
					foreach(Province neighbour in p.Neighbours) {
						if(neighbour.ControlledBy == GetNation()) {
							if(tmpSafer == null) {
								tmpSafer = new HashSet<Province>();
							}
							if(!tmpSafer.Contains(neighbour)) {
								tmpSafer.Add(neighbour);
							} 
						}
					}
				}
			}
		}
		//all gathered neighbors of inspected provinces
		if (tmpSafer!=null) {
			return new List<Province>(tmpSafer);
		} else {
			return new List<Province>();
		}
	}

	void MoveTroopsToBorders (bool includeBeaches, params Nation[] borders) {
		List<Province> target = null;
		// An empty border list means the borders with every nation.
		if (borders.Length == 0) {
			// no borders defined = borders with any nations
			SpreadTroopsEvenly (GetMainAI().GetControlledBorderProvinces_Internal (false));
		} else {
			target = new List<Province> ();
			//iterate over all provinces controlled by a Nation
			foreach (Province p in WorldController.Instance.GetControlledProvinces_Internal (GetNation())) {
				//iterate over all given Nations
				//if a province bordered controlled province belongs to any given nations
				//add it to targets
				foreach (Province neighbor in p.Neighbours) {
					// nbBreak stops at the first matching neighbour, so each own province enters
					// the target list at most once.
					bool nbBreak = false;
					foreach (Nation border in borders) {
						if (neighbor.ControlledBy == border) {
							nbBreak = true;
							target.Add(p);
							break;
						}
					}
					if (nbBreak) {
						break;
					}
				}
			}
			SpreadTroopsEvenly (target);
		}
	}

	/// <summary>
	/// Targets own provinces one step behind the border. Example: province A has no foreign land
	/// neighbour but its neighbour B does, so A is a target and B is not.
	/// </summary>
	void MoveTroopsTo2ndBorders (bool includeBeaches) {
		List<Province> target = null;

		//iterate over provinces controlled by a Nation
		foreach (Province p in WorldController.Instance.GetControlledProvinces_Internal (GetNation())) {
			// don't move troops to provinces which are directly at the border
			// works this way also with ocean provinces
			bool nbBreak = false;

			//iterate over provinces neighbors
			foreach (Province neighbour in p.Neighbours) {
				// With includeBeaches, a province touching water counts as being on the border and
				// is excluded too.
				if ((neighbour.ControlledBy != GetNation () && ! neighbour.Terrain.Water) ||
				    (includeBeaches && neighbour.Terrain.Water)) {
					nbBreak = true;
					break;
				}
			}
			if (! nbBreak) {
				nbBreak = false;
				//iterate over all provinces neighbours of the provinces next to province controlled by a Nation
				foreach (Province neighbour in p.Neighbours) {
					foreach (Province neighPro in neighbour.Neighbours) {
						if ((neighPro.ControlledBy != GetNation () && ! neighPro.Terrain.Water) ||
						    (includeBeaches && neighPro.Terrain.Water)) {
							nbBreak = true;
							if (target == null) {
								target = new List<Province>();
							}
							target.Add(p);
							break;
						}
					}
					if (nbBreak) {
						break;
					}
				}
			}
		}
		// If no province qualifies, no corps are moved.
		if (target != null) {
			SpreadTroopsEvenly (target);
		}
	}

	/// <summary>
	/// Levels corps counts across the target provinces. Corps in transit count toward their
	/// destination. Surplus corps and corps outside the targets are sent to the least-filled
	/// province.
	/// </summary>
	void SpreadTroopsEvenly (List<Province> targetProvinces) {
        //if the nation has no corps or there are no target provinces to place them on return
		if (! WorldController.Instance.HasCorps (GetNation ()) || targetProvinces.Count == 0) {
			return;
		}
		//add to corpslist all corps that this army owns
		List<Corps> corpsList = WorldController.Instance.GetCorpsOf (GetNation ());
		//clear the dictionary of target provinces and the number o corps away
		filledTargetProvs.Clear();
		//number of corps with a move order, -1 while not yet counted
		int reducedByCorps = -1;
		// fullfilledTargetProvs gets the overall number of corps per provinces whether they are there or away
		foreach (Province p in targetProvinces) {
			if(!filledTargetProvs.ContainsKey(p)) {
				filledTargetProvs.Add(p,p.CountStandingCorps());
			} else {
				filledTargetProvs[p] = p.CountStandingCorps();
			}
			// reducedByCorps counts corps with a move order. Once it is 0, no corps can be heading
			// to any target, so the scan is skipped for the remaining provinces.
			if(reducedByCorps>0 || reducedByCorps == -1) {
				reducedByCorps = 0;
				foreach(Corps c in corpsList) {
					if(c.HasMoveOrder()) {
						reducedByCorps ++;
					}
					// count corps which are on their way to the target province
					if(c.HasMoveOrder() && c.GetPlace() != p && c.GetMoveTarget() == p) {
						filledTargetProvs[p] = filledTargetProvs[p]+1;
					}
				}
			}
		}
		// find the lowest amount of corps in a target province
		int prioCorpsPerProv = -1;
		foreach(Province p in filledTargetProvs.Keys) {
			// -1 marks "not yet set", so the first province always sets the minimum.
			if(filledTargetProvs[p] < prioCorpsPerProv || prioCorpsPerProv == -1) {
				prioCorpsPerProv = filledTargetProvs[p];
			}
		}
		movableCorps.Clear ();
		reduceBy1.Clear ();
		foreach (Province p in filledTargetProvs.Keys) {
			// A province holding more than minimum + 1 releases its surplus down to minimum + 1.
			// Example: counts {A:1, B:4} give minimum 1, and B releases 4 - 1 - 1 = 2 corps.
			if (filledTargetProvs[p] > (prioCorpsPerProv + 1)) {
				int moveToTarget = 0;
				foreach(Transform child in p.transform) {
					Corps c = child.GetComponent<Corps>();
					// Only corps physically present, idle and with org can be released. Corps in
					// transit raise the count but cannot be released.
					if(c!=null && c.OwnedBy == GetNation() && ! c.HasMoveOrder() && ! c.IsInBattle() && ! c.Surrendered && c.GetOrg()>0) {
						movableCorps.Add(c);
						if(!reduceBy1.ContainsKey(p)) {
							reduceBy1.Add(p, 1);
						} else {
							reduceBy1[p] = reduceBy1[p]+1;
						}
						moveToTarget ++;
						if(moveToTarget == (filledTargetProvs[p] - prioCorpsPerProv - 1)) {
							break;
						}
					}
				}
			}
		}
		if (reduceBy1 != null) {
			foreach (Province p in reduceBy1.Keys) {
				// Released corps are subtracted so the greedy pick below treats them as gone.
				filledTargetProvs[p] = filledTargetProvs[p] - reduceBy1 [p];
			}
		}
		
		foreach (Corps c in corpsList) {
			// Corps standing in a target province stay put. Only those elsewhere join the movable
			// list.
			if (!c.HasMoveOrder() && !c.IsInBattle() && !filledTargetProvs.ContainsKey(c.GetPlace()) && !c.Surrendered && c.GetOrg()>0) {
				movableCorps.Add (c);
			}
		}
		foreach (Corps c in movableCorps) {
			Province target = null;
			foreach (Province targetProv in filledTargetProvs.Keys) {
				// Each corps goes to the currently least-filled target, and the increment below
				// keeps the spread even. Example: {A:1, B:2} with 3 corps ends as {A:3, B:3}. On
				// ties, the earlier key wins.
				if (target == null || filledTargetProvs[targetProv]<filledTargetProvs[target]) {
					target = targetProv;
				}
			}
			if (target != null) {
				MilitaryController.Instance.GiveOrderMove (c, target);
				filledTargetProvs[target]++;
			} else {
				break; // in very rare situations
			}
		}
	}

	/// <summary>
	/// Queues ICBM targets against enemies who are at active war with this nation and have negative
	/// warpoints, provided the nation still owns and controls a province.
	/// </summary>
	void UseICBMs () {
		if (GetNation ().ICBMs > 0 && WorldController.Instance.CountOwnedAndControlledProvinces (GetNation ()) > 0) {
			HashSet<Nation> enemies = null;
			foreach (Nation enemy in Enemies) {
				if (GetNation ().Diplomacy.HasActive<ContractWar>(new Nation[] {GetNation (), enemy})) {
					if (GetMainAI ().GetWarpoints (enemy) < 0) {
						if (enemies == null) {
							enemies = new HashSet<Nation> ();
						}
						enemies.Add (enemy);
					}
				}
			}
			
			if (enemies != null) {
				LinkedList<Province> potTargets = null;
				foreach (Nation enemy in enemies) {
					HashSet<Province> prov = WorldController.Instance.GetOwnedProvinces_Internal (enemy);
					foreach (Province p in prov) {
						// Only provinces the enemy both owns and controls, with nuke importance of
						// at least 0.1, are candidates.
						if (p.ControlledBy == enemy && p.GetNukeImportance() >= 0.1f) {
							if (potTargets == null) {
								potTargets = new LinkedList<Province> ();
							}
							bool added = false;
							foreach (Province tp in potTargets) {
								// Inserting before the first element of equal or higher importance
								// keeps the list in ascending order.
								if (tp.GetNukeImportance () >= p.GetNukeImportance () ) {
									potTargets.AddBefore (potTargets.Find (tp), p);
									added = true;
									break;
								}
							}
							if (!added) {
								potTargets.AddLast(p);
							}
						}
					}
				}
				
				if (potTargets != null) {
					// Iterates over a copy because targets next to own corps are removed from
					// potTargets during the loop.
					foreach (Province tp in new LinkedList<Province>(potTargets)) {
						foreach (Province nb in tp.Neighbours) {
							if (nb.CountCorpsOf (GetNation ()) > 0) {
								potTargets.Remove (tp);
								break;
							}
						}
					}
					
					// Taking from the end queues the most important target first. Example:
					// importances 0.3, 0.1, 0.5 are sorted to 0.1, 0.3, 0.5 and queued as 0.5,
					// 0.3, 0.1.
					while (potTargets.Count > 0) {
						GetNation ().ICBMTargets.Add (potTargets.Last.Value);
						potTargets.RemoveLast ();
					}
				}
			}
		}
	}
}
