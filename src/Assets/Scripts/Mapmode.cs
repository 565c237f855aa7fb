/*
 * Base for map display modes. Activate applies fog of war for the viewing nation, then restores
 * each province's terrain sprite. The fog pass first fogs, then unfogs, collecting changed
 * provinces so each is repainted once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class Mapmode : MonoBehaviour {
	public string Tooltip;

	public virtual void Activate(Nation viewer) {
		ActivateFogOfWar(viewer);

		foreach (Province p in WorldController.Instance.Provinces) {
			Sprite spr = p.Terrain.GetSprite();
			if (p.SpriteRenderer.sprite != spr)
				p.SpriteRenderer.sprite = spr;
		}
	}

	public virtual void ActivateFogOfWar(Nation view) {
		if (!WorldSettings.Instance.FogOfWar)
			return;

		if (view != null) {
			HashSet<Province> needRepaint = new HashSet<Province>();
			// Computed once so alliance lookups are skipped for viewers with no alliances.
			bool hasAllies = view.Diplomacy.CountActiveContracts<ContractAlliance>() > 0;

			// Fog everything first.
			foreach (Province p in WorldController.Instance.Provinces) {
				// Fogs all water and all land the viewer does not control.
				if (p.ControlledBy != view || p.Terrain.Water) {
					if (!p.Fogged) {
						p.Fogged = true;
						needRepaint.Add(p);
					}
				}
			}
			// Then unfog stuff.
			foreach (Province p in WorldController.Instance.Provinces) {
				// Unfog own land, land with own corps, allied land, and their neighbours.
				if (p.ControlledBy == view || p.CountCorpsOf(view) > 0 || (hasAllies && view.Diplomacy.HasActive<ContractAlliance>(view, p.ControlledBy))) {
					if (p.Fogged) {
						p.Fogged = false;
						needRepaint.Add(p);
					}
					foreach (Province n in p.Neighbours) {
						if (n.Fogged) {
							n.Fogged = false;
							needRepaint.Add(n);
						}
					}
				}

				// Ally-controlled land is revealed here too; water holding an ally's corps is
				// handled just below.
				bool alliedPresence = hasAllies && p.ControlledBy != view && p.ControlledBy != null && view.Diplomacy.HasActive<ContractAlliance>(view, p.ControlledBy);

				// Water hosting an ally's corps.
				if (p.Terrain.Water && hasAllies) {
					foreach (Nation nat in p.GetNationsOnIt()) {
						if (view != nat && view.Diplomacy.HasActive<ContractAlliance>(view, nat)) {
							alliedPresence = true;
							break;
						}
					}
				}

				if (alliedPresence) {
					if (p.Fogged) {
						p.Fogged = false;
						needRepaint.Add(p);
					}
					foreach (Province n in p.Neighbours) {
						// Reveals only neighbours that are water or held by a non-allied other
						// nation; uncontrolled land is not revealed by this branch.
						if (n.Terrain.Water || (n.ControlledBy != null && n.ControlledBy != view && !view.Diplomacy.HasActive<ContractAlliance>(view, n.ControlledBy))) {
							if (n.Fogged) {
								n.Fogged = false;
								needRepaint.Add(n);
							}
						}
					}
				}
			}

			// Provinces changed in either pass are repainted once, including any fogged and then
			// unfogged again.
			foreach (Province p in needRepaint) {
				p.UpdateColor();
				p.UpdateArmySymbol();
			}
		}
	}

	public virtual void OnProvinceClick(Province clicked) {
		// If not too far from initial click...
		if (MainCamera.Instance.GetComponent<CamTouchScrolling>().CurrentScrollDistance > 0.25f) return;
	}
}
