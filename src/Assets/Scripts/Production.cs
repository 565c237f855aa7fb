/*
 * Manages a nation's build queue. Items are cloned from template objects into the nation's
 * in-production container and their costs are paid up front through Nation.ReduceResource. Each
 * round, DoNextRound advances queued items in list order while their summed per-round industry
 * cost fits the nation's production IP. Finished divisions become placeable, finished ICBMs raise
 * the nation's ICBM count, and finished enhancements level up the linked province enhancement. The
 * queue and placeable divisions are saved to XML and rebuilt by name from the templates.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class Production : MonoBehaviour, XMLManageable
{
    /// <summary>
    /// Set as prefabs; Awake replaces each entry with an instance linked to this nation, and those
    /// instances are the templates cloned when building or loading divisions.
    /// </summary>
    public List<GameObject> BuildableDivisions;
    public List<GameObject> CurrentlyBuilding;
    /// <summary>
    /// Finished division objects waiting to be placed; they stay alive here rather than being
    /// destroyed.
    /// </summary>
    public List<GameObject> PlacableDivisions;

    public GameObject PrefabICBM;

    Nation nation;

    // Use this for initialization
    void Awake()
    {
        nation = GetComponent<Nation>();

        CurrentlyBuilding = new List<GameObject>();
        PlacableDivisions = new List<GameObject>();

        GameObject inactive = new GameObject("BuildableDivisions");
        inactive.transform.SetParent(transform);

        // An index loop is used because each entry is replaced in place by its instance.
        for (int i = 0; i < BuildableDivisions.Count; i++)
        {
            BuildableDivisions[i] = Instantiate(BuildableDivisions[i]);
            BuildableDivisions[i].transform.SetParent(inactive.transform);
            BuildableDivisions[i].GetComponent<DivisionModernizer>().LinkedNation = nation;
        }

        // The ICBM template, also used as the fallback when a loaded queue item matches no
        // division.
        PrefabICBM = Instantiate(PrefabICBM);
        PrefabICBM.transform.SetParent(inactive.transform);
    }

    public void DoNextRound()
    {
        float IPSpent = 0;
        float availableIP = nation.Industry.GetProductionIP();

        // The loop runs over a copy because finished items are removed from CurrentlyBuilding
        // inside it.
        foreach (GameObject building in new List<GameObject>(CurrentlyBuilding))
        {
            Buildable b = building.GetComponent<Buildable>();

            //check if enough IP are available for next part
            IPSpent += b.CostsIndustryPerRound;

            // IPSpent keeps growing even for items that do not fit, so earlier items have
            // priority. With 10 IP and costs 4, 5, 3, the first two advance (4, then 9) and the
            // third does not (12). Approximately lets a total equal to the budget pass despite
            // float rounding.
            if (((IPSpent <= availableIP)
            || (Mathf.Approximately(IPSpent, availableIP))))
            {
                //build next part
                b.RoundsLeft--;
                if (b.RoundsLeft <= 0)
                {
                    CurrentlyBuilding.Remove(building);
                    // Without a linked enhancement, a division is kept as placeable, and an item
                    // named ICBM becomes one more in the counter and is destroyed.
                    if (b.LinkedEnhancement == null)
                    {
                        if (building.GetComponent<Division>() != null)
                        {
                            PlacableDivisions.Add(building);
                        }
                        if (building.GetComponent<Buildable>().BuildName == "ICBM")
                        {
                            nation.ICBMs++;
                            Destroy(building);
                        }
                    }
                    else
                    {
                        // The queued clone only tracked progress; the province's own enhancement
                        // it links to is levelled up and the clone is destroyed.
                        b.LinkedEnhancement.LevelUp();
                        b.LinkedEnhancement.GetProvince().UpdateIcons();

                        // The popup and the IP rebalance after a new industry level happen only
                        // for the nation the player controls.
                        if (nation == Player.Instance.Controlling)
                        {
                            Can_Popups_Code.CreatePopupInfo("Province enhancement", "We have finished building the following province enhancement:\n" + b.BuildName, true, new Nation[] { (Player.Instance.Controlling) });

                            //only if the enhancement is 'industry'
                            if (b.LinkedEnhancement.GetComponent<Resource>() != null && b.LinkedEnhancement.GetComponent<Resource>().Industry)
                            {
                                nation.Industry.BalanceIPAfterIncrease();
                            }
                        }

                        Destroy(building);
                    }
                }

            }
        }
    }

    /// <summary>
    /// The Nation can afford it
    /// There are still some open tasks: restricting amount of buildings,...
    /// </summary>
    public bool CanAfford(Buildable buildable)
    {
        Nation nation = GetComponent<Nation>();

        // National totals are rebuilt first so the checks use current province sums. Industry cost
        // per round is compared with the industry amount and the other costs with stock; all six
        // must hold.
        nation.UpdateNationalResources();

        bool manpower = buildable.CostsManpower <= nation.ResourceManpower.GetComponent<Resource>().Amount;
        bool material = buildable.CostsMaterial <= nation.ResourceMaterial.GetComponent<Resource>().Amount;
        bool metal = buildable.CostsMetal <= nation.ResourceMetal.GetComponent<Resource>().Amount;
        bool money = buildable.CostsMoney <= nation.ResourceMoney.GetComponent<Resource>().Amount;
        bool oil = buildable.CostsOil <= nation.ResourceOil.GetComponent<Resource>().Amount;
        bool industry = buildable.CostsIndustryPerRound <= nation.ResourceIndustry.GetComponent<Resource>().Amount;

        return (manpower
            && material
            && metal
            && money
            && oil
            && industry);
    }

    /// <summary>
    /// No affordability check is done here. All costs are taken at once, with money floored at 0
    /// and any province shortfall dropped by ReduceResource. Industry is not deducted here but
    /// counted against IP each round in DoNextRound.
    /// </summary>
    private void Build(Buildable buildable)
    {
        Nation nation = GetComponent<Nation>();

        //Reduce Resource
        nation.ReduceResource(nation.ResourceManpower, buildable.CostsManpower);
        nation.ReduceResource(nation.ResourceMaterial, buildable.CostsMaterial);
        nation.ReduceResource(nation.ResourceMetal, buildable.CostsMetal);
        nation.ReduceResource(nation.ResourceMoney, buildable.CostsMoney);
        nation.ReduceResource(nation.ResourceOil, buildable.CostsOil);

        //Init
        buildable.RoundsLeft = buildable.RoundsToBuild;
        CurrentlyBuilding.Add(buildable.gameObject);
    }

    public void BuildEnhancement(ProvinceEnhancement enhancement)
    {
        // The clone is queued, while LinkedEnhancement points at the enhancement inside the
        // province so completion levels that one up.
        Buildable b = CreateBuildable(enhancement.gameObject);
        b.LinkedEnhancement = enhancement;
        Build(b);
    }

    public void BuildDivision(Division division)
    {
        Buildable b = CreateBuildable(division.gameObject);
        Build(b);
    }

    public void BuildElse(Buildable buildable)
    {
        Buildable b = CreateBuildable(buildable.gameObject);
        Build(b);
    }

    private Buildable CreateBuildable(GameObject buildablePrefab)
    {
        // A copy is placed under the nation's in-production container; the source object is never
        // queued itself.
        GameObject o = Instantiate(buildablePrefab);
        o.transform.SetParent(GetComponent<Nation>().ContainerInProduction.transform);
        return o.GetComponent<Buildable>();
    }


    /// <summary>
    /// The full up-front costs are refunded regardless of progress; non-money refunds go to a
    /// random controlled province through IncreaseResource.
    /// </summary>
    public void AbortBuilding(GameObject buildable)
    {
        Buildable script = buildable.GetComponent<Buildable>();

        //Return Resource"
        nation.IncreaseResource(nation.ResourceManpower, script.CostsManpower);
        nation.IncreaseResource(nation.ResourceMaterial, script.CostsMaterial);
        nation.IncreaseResource(nation.ResourceMetal, script.CostsMetal);
        nation.IncreaseResource(nation.ResourceMoney, script.CostsMoney);
        nation.IncreaseResource(nation.ResourceOil, script.CostsOil);

        CurrentlyBuilding.Remove(buildable);
        Destroy(buildable);
    }


    public XmlElement GetXMLElement(XmlDocument document)
    {
        XmlElement production = document.CreateElement("production");

        XmlElement cbuilding = document.CreateElement("currentlyBuilding");
        production.AppendChild(cbuilding);
        foreach (GameObject b in CurrentlyBuilding)
        {
            cbuilding.AppendChild(b.GetComponent<Buildable>().GetXMLElement(document));
        }

        XmlElement pld = document.CreateElement("placableDivisions");
        production.AppendChild(pld);
        foreach (GameObject p in PlacableDivisions)
        {
            XmlElement div = document.CreateElement("division");
            pld.AppendChild(div);
            // Spaces become underscores here and are turned back when loading.
            div.SetAttribute("name", p.GetComponent<Buildable>().BuildName.Replace(' ', '_'));
        }
        
        return production;
    }

    public void ParseFromXML(XmlElement element)
    {
        // Items are appended to the lists made in Awake. An item with linkedProvince is cloned
        // from the matching enhancement in that province, which must exist there. Otherwise the
        // matching division template is cloned, and a name matching no division falls back to the
        // ICBM template.
        foreach (XmlElement c in (element.GetElementsByTagName("currentlyBuilding")[0].ChildNodes))
        {
            //Makes sure the Buildable is retrived and not a Copy (new instance)
            Buildable cb = null;
            if (c.HasAttribute("linkedProvince"))
            {
                Province p = WorldController.Instance.GetProvinceByUID(c.GetAttribute("linkedProvince"));
                foreach (ProvinceEnhancement pe in p.GetEnhancements())
                {
                    if (pe.GetComponent<Buildable>().BuildName == c.GetAttribute("name").Replace('_', ' '))
                    {
                        cb = CreateBuildable(pe.gameObject);
                        break;
                    }
                }
            }
            else
            {
                foreach (GameObject pbd in BuildableDivisions)
                {
                    if (pbd.GetComponent<Buildable>().BuildName == c.GetAttribute("name").Replace('_', ' '))
                    {
                        cb = CreateBuildable(pbd);
                        break;
                    }
                }

                if (cb == null)
                {
                    cb = CreateBuildable(PrefabICBM);
                }
            }

            CurrentlyBuilding.Add(cb.gameObject);
            // The clone is queued first, then Buildable.ParseFromXML restores its saved progress.
            cb.ParseFromXML(c);
        }

        foreach (XmlElement c in (element.GetElementsByTagName("placableDivisions")[0].ChildNodes))
        {
            foreach (GameObject pbd in BuildableDivisions)
            {
                // Every template whose name matches adds one fresh clone for this saved division.
                if (pbd.GetComponent<Buildable>().BuildName == c.GetAttribute("name").Replace('_', ' '))
                {
                    Buildable b = CreateBuildable(pbd);
                    PlacableDivisions.Add(b.gameObject);
                }
            }
        }

    }
}
