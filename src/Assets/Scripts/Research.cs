/*
 * Holds one nation's technologies and turns their levels into the bonus factors that other systems
 * read. Awake replaces each prefab in the list with a private copy. Each round, DoNextRound pays
 * for and advances active technologies in list order, refreshes lock states and then recomputes
 * every factor in UpdateEffects. Loading restores matching technologies, reapplies their effects
 * and recomputes the factors the same way.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class Research : MonoBehaviour, XMLManageable {

    /// <summary>
    /// Filled with prefabs beforehand; after Awake each entry is an instantiated copy parented
    /// under a Technologies child object.
    /// </summary>
    public List<GameObject> Technologies;
    public float BonusIndustry, BonusMetalGain, BonusOilGain, BonusMaterialGain;
    public float RecoveryFactor, InfOrgFactor, OffensiveFactor, DefensiveFactor;
    public float BonusDefForest, BonusDefMountains, BonusDefPlane, BonusDefDesert;

    private Nation nation;

    private void Awake() {
        GameObject holder = new GameObject("Technologies");
        holder.transform.SetParent(transform);
        for (int i = 0; i < Technologies.Count; i++) {
            // Overwrites the prefab reference with the copy, so level changes land on this
            // nation's copy and not on the shared prefab.
            Technologies[i] = Instantiate(Technologies[i].gameObject);
            Technologies[i].transform.SetParent(holder.transform);
            Technologies[i].GetComponent<Technology>().Init();
        }
        nation = GetComponent<Nation>();
    }

    /// <summary>
    /// Sums MoneyCostsPerRound over active technologies only; inactive ones cost nothing.
    /// </summary>
    public float GetFinalCosts() {
        float res = 0;
        foreach (GameObject go in Technologies) {
            if (go.GetComponent<Technology>().Active) {
                res += go.GetComponent<Technology>().MoneyCostsPerRound;
            }
        }
        return res;
    }

    public void DoNextRound() {
        foreach (GameObject go in Technologies) {
            Technology curr = go.GetComponent<Technology>();
            if (curr.Active) {
                Resource money = nation.ResourceMoney.GetComponent<Resource>();
                // A technology is paid for only when the remaining money covers it, and earlier
                // list entries are paid first. With 10 money and two active techs costing 6 each,
                // the first is paid and advanced, and the second is skipped this round because
                // only 4 is left.
                if (money.Amount >= curr.MoneyCostsPerRound) {
                    money.Amount -= curr.MoneyCostsPerRound;
                    int oldLvl = curr.Level;
                    curr.DoNextRound();
                    // Effects are reapplied on any level change, but the popup below appears only
                    // for a rise and only for the player's nation.
                    if (oldLvl != curr.Level) {
                        curr.ActivateEffects();
                    }
                    if (oldLvl < curr.Level) {
                        if (Player.Instance.Controlling == nation) {
                            string content = "Sir,\n we have finished researching the following technology:\n" + curr.TechName;
                            Can_Popups_Code.CreatePopupInfo("Research complete", content, true, nation);
                        }
                    }
                }
            }
        }
        
        // Runs after the paying loop so lock states reflect this round's new levels.
        foreach (GameObject go in Technologies) {
            go.GetComponent<Technology>().UpdateLockedState();
        }

        UpdateEffects();
    }

    //?Add: Works only with one TechName per Type; therefore no guarantee for hit
    public T GetTech<T>() {
        foreach (GameObject go in Technologies) {
            if (go.GetComponent<Technology>() is T) {
                return (T)(object)go.GetComponent<Technology>();
            }
        }
        return default(T);
    }

    /// <summary>
    /// Matches by TechName, not by reference, so a different instance with the same name, such as a
    /// prefab, finds the copy in this list; returns null without a match.
    /// </summary>
    public Technology GetTech(Technology similar) {
        foreach (GameObject go in Technologies) {
            if (go.GetComponent<Technology>().TechName == similar.TechName) {
                return go.GetComponent<Technology>();
            }
        }
        return null;
    }
    
    /// <summary>
    /// Expects a technology of type T in the list; the TechWithBonus is read from that technology's
    /// GameObject.
    /// </summary>
    public TechWithBonus GetBonusTech<T>() {
        Technology tech = (Technology)(object)GetTech<T>();
        TechWithBonus bonus = tech.GetComponent<TechWithBonus>();
        return bonus;
    }
    
    //Check validity of different bonus-increases
    private void UpdateEffects() {
        //Early and advanced industry
        TechEarlyIndustry tei = GetTech<TechEarlyIndustry>();
        // Each factor is 1 plus level times the tech's bonus, so level 3 with bonus 0.05 gives
        // 1.15. The advanced industry term is added on top, so both industry techs stack linearly.
        // Every technology type read in this method must be present in the list.
        BonusIndustry = 1 + tei.Level * tei.GetComponent<TechWithBonus>().Bonus;
        TechAdvancedIndustry tai = GetTech<TechAdvancedIndustry>();
        BonusIndustry += GetTech<TechAdvancedIndustry>().Level * tai.GetComponent<TechWithBonus>().Bonus;
        // Only the player's nation rebalances industry points here.
        if (Player.Instance.Controlling == nation) {
            nation.Industry.BalanceIPAfterIncrease();
        }

        //Resource gain bonus (for now only at nation level)
        TechMetal tm = GetTech<TechMetal>();
        BonusMetalGain = 1 + tm.Level * tm.GetComponent<TechWithBonus>().Bonus;
        TechOil to = GetTech<TechOil>();
        BonusOilGain = 1 + to.Level * to.GetComponent<TechWithBonus>().Bonus;
        TechMaterial tmat = GetTech<TechMaterial>();
        BonusMaterialGain = 1 + tmat.Level * tmat.GetComponent<TechWithBonus>().Bonus;

        //Supply
        TechSupplySystem tss = GetTech<TechSupplySystem>();
        // Recovery starts from a base of 0.05 instead of 1 and grows by level times bonus.
        RecoveryFactor = 0.05f + tss.Level * tss.GetComponent<TechWithBonus>().Bonus;

        //InfOrg
        float oldFactor = InfOrgFactor;
        TechMilitaryEdTraining tmiltr = GetTech<TechMilitaryEdTraining>();
        InfOrgFactor = 1 + tmiltr.Level * tmiltr.GetComponent<TechWithBonus>().Bonus;
        // Divisions are recalculated only when the factor actually changed. Divisions whose corps
        // stands on water are skipped, and the buildable templates are refreshed too.
        if (oldFactor != InfOrgFactor) {
            foreach (Division div in WorldController.Instance.GetDivisionsOf(GetComponent<Nation>())) {
                if (!div.GetCorps().GetPlace().Terrain.Water) {
                    div.GetComponent<DivisionModernizer>().CalculateFinalValues(true);
                }
            }
            UpdateBuildableDivisions();
        }

        //Offensive & Defensive
        TechDefensive td = GetTech<TechDefensive>();
        DefensiveFactor = 1 + td.Level * td.GetComponent<TechWithBonus>().Bonus;
        TechOffensive toff = GetTech<TechOffensive>();
        OffensiveFactor = 1 + toff.Level * toff.GetComponent<TechWithBonus>().Bonus;

        //Terrain-bonuses
        TechDefPlane tpl = GetTech<TechDefPlane>();
        // Terrain bonuses start at 0 rather than 1, and camouflage below adds the same amount to
        // all four. For example, forest level 2 with bonus 0.1 plus camouflage level 1 with bonus
        // 0.05 gives 0.25.
        BonusDefPlane = (tpl.Level * tpl.GetComponent<TechWithBonus>().Bonus);
        TechDefForest tf = GetTech<TechDefForest>();
        BonusDefForest = (tf.Level * tf.GetComponent<TechWithBonus>().Bonus);
        TechDefMountains tmount = GetTech<TechDefMountains>();
        BonusDefMountains = (tmount.Level * tmount.GetComponent<TechWithBonus>().Bonus);
        TechDefDesert tdes = GetTech<TechDefDesert>();
        BonusDefDesert = (tdes.Level * tdes.GetComponent<TechWithBonus>().Bonus);

        TechCamouflage cam = GetTech<TechCamouflage>();
        BonusDefPlane += cam.Level * cam.GetComponent<TechWithBonus>().Bonus;
        BonusDefForest += cam.Level * cam.GetComponent<TechWithBonus>().Bonus;
        BonusDefMountains += cam.Level * cam.GetComponent<TechWithBonus>().Bonus;
        BonusDefDesert += cam.Level * cam.GetComponent<TechWithBonus>().Bonus;
    }

    /// <summary>
    /// Recalculates every buildable division template of the nation, passing false where existing
    /// divisions above pass true.
    /// </summary>
    public void UpdateBuildableDivisions() {
        foreach (GameObject div in nation.Production.BuildableDivisions) {
            div.GetComponent<DivisionModernizer>().CalculateFinalValues(false);
        }
    }

    /// <summary>
    /// One child element per technology, in list order, each produced by the technology itself.
    /// </summary>
    public XmlElement GetXMLElement(XmlDocument document) {
        XmlElement res = document.CreateElement("research");
        foreach(GameObject go in Technologies) {
            res.AppendChild(go.GetComponent<Technology>().GetXMLElement(document));
        }
        return res;
    }

    public void ParseFromXML(XmlElement element) {
        foreach (XmlElement tech in element.ChildNodes) {
            foreach (GameObject go in Technologies) {
                // Underscores in element names are read as spaces before the comparison with
                // TechName, since XML names can't contain spaces; elements matching no technology
                // are ignored.
                if (go.GetComponent<Technology>().TechName == tech.Name.Replace('_', ' ')) {
                    go.GetComponent<Technology>().ParseFromXML(tech);
                }
            }
        }
        // After all levels are loaded, every technology refreshes its lock state and reapplies its
        // effects, and then the factors are recomputed from the new levels.
        foreach (GameObject go in Technologies) {
            go.GetComponent<Technology>().UpdateLockedState();
            go.GetComponent<Technology>().ActivateEffects();
        }
        UpdateEffects();
    }
}
