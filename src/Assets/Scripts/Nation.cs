/*
 * Holds one nation's resource totals, colour, flag, ICBM count and aims, and runs its round. Each
 * round, province resources grow first. Then Industry, Research, Diplomacy and Production each run
 * in turn, and the national totals are rebuilt from controlled provinces after every step. Metal,
 * oil, material, industry and manpower are stored in provinces, and the national Resource objects
 * hold totals rebuilt from them. Money is held only on the national object. The nation writes
 * itself to XML and is read back through separate calls for core data, flag, production and aims.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;
using System.Globalization;

public class Nation : MonoBehaviour, XMLManageable
{
    private WorldController world;
    public WorldController World
    {
        get { return world; }
        set { world = value; }
    }
    public Color NationColor;
    public bool HasRealFlag;

    /// <summary>
    /// Raised by Production when an ICBM finishes and saved as the icbms attribute.
    /// </summary>
    public int ICBMs;

    /// <summary>
    /// These prefab references are replaced in Awake by child instances, so afterwards they point
    /// at this nation's own Resource objects, which hold the national totals.
    /// </summary>
    public GameObject ResourceMetal;
    public GameObject ResourceOil;
    public GameObject ResourceMaterial;
    public GameObject ResourceMoney;
    public GameObject ResourceManpower;
    public GameObject ResourceIndustry;
    public GameObject ContainerInProduction;
    public List<Resource> NationalResources;
    /// <summary>
    /// The same Resource objects as NationalResources minus industry and manpower, leaving metal,
    /// material, oil and money.
    /// </summary>
    private List<Resource> TradableResources;

    public Sprite Flag;

    public Industry Industry;
    public Production Production;
    public Research Research;
    public Diplomacy Diplomacy;
    public HashSet<Province> ICBMTargets;

    public bool WorldGenerator_IgnoreAims;

    // Use this for initialization
    void Awake()
    {
        this.Industry = GetComponent<Industry>();
        this.Production = GetComponent<Production>();
        this.Research = GetComponent<Research>();
        this.Diplomacy = GetComponent<Diplomacy>();

        // Starts white until SetColor, RandomizeColor or XML loading replaces it.
        NationColor = new Color(1.0f, 1.0f, 1.0f);

        //Ressource stuff

        ResourceMetal = Instantiate(ResourceMetal);
        ResourceMetal.transform.SetParent(transform);

        ResourceOil = Instantiate(ResourceOil);
        ResourceOil.transform.SetParent(transform);

        ResourceMaterial = Instantiate(ResourceMaterial);
        ResourceMaterial.transform.SetParent(transform);

        ResourceMoney = Instantiate(ResourceMoney);
        ResourceMoney.transform.SetParent(transform);

        ResourceIndustry = Instantiate(ResourceIndustry);
        ResourceIndustry.transform.SetParent(transform);

        ResourceManpower = Instantiate(ResourceManpower);
        ResourceManpower.transform.SetParent(transform);

        //disable sprites of resources (to allow code-based resource-handling)
        ResourceMetal.GetComponent<SpriteRenderer>().enabled = false;
        ResourceOil.GetComponent<SpriteRenderer>().enabled = false;
        ResourceMaterial.GetComponent<SpriteRenderer>().enabled = false;
        ResourceMoney.GetComponent<SpriteRenderer>().enabled = false;
        ResourceIndustry.GetComponent<SpriteRenderer>().enabled = false;
        ResourceManpower.GetComponent<SpriteRenderer>().enabled = false;

        //simulate manpower
        ResourceIndustry.GetComponent<Resource>().Amount = 5;

        //create lists

        NationalResources = new List<Resource>();
        // The order is industry, metal, material, oil, money, manpower, and GetResourceByName
        // returns the first name match in this order.
        NationalResources.Add(ResourceIndustry.GetComponent<Resource>());
        NationalResources.Add(ResourceMetal.GetComponent<Resource>());
        NationalResources.Add(ResourceMaterial.GetComponent<Resource>());
        NationalResources.Add(ResourceOil.GetComponent<Resource>());
        NationalResources.Add(ResourceMoney.GetComponent<Resource>());
        NationalResources.Add(ResourceManpower.GetComponent<Resource>());

        TradableResources = new List<Resource>();
        TradableResources.AddRange(NationalResources);
        TradableResources.Remove(ResourceIndustry.GetComponent<Resource>());
        TradableResources.Remove(ResourceManpower.GetComponent<Resource>());

        ContainerInProduction = new GameObject("InProduction");
        ContainerInProduction.transform.SetParent(transform);

        ICBMTargets = new HashSet<Province>();
    }

    public void SetColor(float r, float g, float b)
    {
        NationColor = new Color(r, g, b);
    }

    public void RandomizeColor()
    {
        // Random.Range with int arguments excludes the upper bound, so each channel is 0 to 254
        // divided by 255 and never reaches 1.0.
        float R = UnityEngine.Random.Range(0, 255) / 255.0f;
        float G = UnityEngine.Random.Range(0, 255) / 255.0f;
        float B = UnityEngine.Random.Range(0, 255) / 255.0f;
        SetColor(R, G, B);
    }

    /// <summary>
    /// Totals are rebuilt after every step so each subsystem reads stock and per-round rates that
    /// already include the previous step's changes.
    /// </summary>
    public void DoNextRound()
    {
        GrowProvinceResources();
        UpdateNationalResources();
        Industry.DoNextRound();
        UpdateNationalResources();
        Research.DoNextRound();
        UpdateNationalResources();
        Diplomacy.DoNextRound();
        UpdateNationalResources();
        Production.DoNextRound();
        UpdateNationalResources();
        
    }

    /// <summary>
    /// Oil, metal and material grow by the research bonus value itself, not by a production rate;
    /// any other resource grows by 1. A resource flagged as more than one of the three grows once
    /// per flag.
    /// </summary>
    private void GrowProvinceResources()
    {
        // Only provinces this nation controls grow, whoever owns them.
        foreach (Province p in world.GetControlledProvinces_Internal(this))
        {

            //Growing of resources

            foreach (Resource res in (p.AllResources))
            {
                if (res.Oil)
                {
                    res.IncreaseAmount(Research.BonusOilGain);
                }
                if (res.Metal)
                {
                    res.IncreaseAmount(Research.BonusMetalGain);
                }
                if (res.Material)
                {
                    res.IncreaseAmount(Research.BonusMaterialGain);
                }
                if ((!res.Oil)
                && (!res.Metal)
                && (!res.Material))
                {
                    res.IncreaseAmount(1);
                }
            }
        }
    }

    /// <summary>
    /// ONLY updates the "National Resources"; the "national amount", so to speak. Can be run whenever necessary
    /// </summary>
    public void UpdateNationalResources()
    {
        // Every total except money's stock is reset and rebuilt, so repeated calls give the same
        // result; money's amount is kept because nothing in the provinces sums to it.
        Resource INDUSTRY = ResourceIndustry.GetComponent<Resource>();
        Resource METAL = ResourceMetal.GetComponent<Resource>();
        Resource OIL = ResourceOil.GetComponent<Resource>();
        Resource MATERIAL = ResourceMaterial.GetComponent<Resource>();
        Resource MONEY = ResourceMoney.GetComponent<Resource>();
        Resource Manpower = ResourceManpower.GetComponent<Resource>();
        // Industry starts from a base of 5 before province industry is added, and the bonus below
        // multiplies the base too: 5 plus 10 from provinces with BonusIndustry 1.2 gives 18.
        INDUSTRY.Amount = 5; ///ARTIFICIAL manpower
        INDUSTRY.ProductionPerRound = 0;
        METAL.Amount = 0;
        METAL.ProductionPerRound = 0;
        OIL.Amount = 0;
        OIL.ProductionPerRound = 0;
        MATERIAL.Amount = 0;
        MATERIAL.ProductionPerRound = 0;
        MONEY.ProductionPerRound = 0;
        Manpower.Amount = 0;
        Manpower.ProductionPerRound = 0;


        foreach (Province p in world.GetControlledProvinces_Internal(this))
        {
            foreach (Resource r in p.AllResources)
            {
                if (r.Metal)
                {
                    METAL.Amount += r.Amount;
                    // Per-round rates are scaled by the research bonus while amounts are summed
                    // unscaled; industry adds no per-round rate.
                    METAL.ProductionPerRound += r.ProductionPerRound * Research.BonusMetalGain;
                }
                if (r.Oil)
                {
                    OIL.Amount += r.Amount;
                    OIL.ProductionPerRound += r.ProductionPerRound * Research.BonusOilGain;
                }
                if (r.Material)
                {
                    MATERIAL.Amount += r.Amount;
                    MATERIAL.ProductionPerRound += r.ProductionPerRound * Research.BonusMaterialGain;
                }
                if (r.Industry)
                {
                    INDUSTRY.Amount += r.Amount;
                }
                if (r.Manpower)
                {
                    Manpower.Amount += r.Amount;
                    Manpower.ProductionPerRound += r.ProductionPerRound;
                }
            }
        }
        INDUSTRY.Amount *= Research.BonusIndustry;

        float civilEcoIP = Industry.GetCivilEcoIP();
        float suppliesIP = Industry.GetSuppliesIP();

        // The civil economy and supplies consume metal and material per industry point. For
        // example, 10 civil IP at 0.5 metal per IP lowers metal's rate by 5, and the rate can end
        // up negative.
        METAL.ProductionPerRound -= civilEcoIP * WorldSettings.Instance.CostsCivilEcoMetalPerIP;
        METAL.ProductionPerRound -= suppliesIP * WorldSettings.Instance.CostsSuppliesMetalPerIP;
        MATERIAL.ProductionPerRound -= civilEcoIP * WorldSettings.Instance.CostsCivilEcoMatPerIP;
        MATERIAL.ProductionPerRound -= suppliesIP * WorldSettings.Instance.CostsSuppliesMatPerIP;

        // Oil is charged only for the oil-consuming supplies IP.
        OIL.ProductionPerRound -= Industry.GetOilSuppliesIP() * WorldSettings.Instance.CostsSuppliesOilPerIP;

        // Money's rate is overwritten rather than added to, then research costs are taken off.
        MONEY.ProductionPerRound = Industry.GetProducedMoney();
        MONEY.ProductionPerRound -= Research.GetFinalCosts();
    }

    /// <summary>
    /// Rebuilds a single national amount by summing province resources with the same name, without
    /// the industry base, bonuses or per-round rates. Money is left unchanged, and the name must be
    /// one found in NationalResources.
    /// </summary>
    public void UpdateNationalResourceAmount(string resName)
    {
        Resource res = GetResourceByName(resName);

        if (!res.Money)
        {
            //just for convenience
            res.Amount = 0;

            foreach (Province p in world.GetControlledProvinces_Internal(this))
            {
                foreach (Resource pResource in p.AllResources)
                {
                    if (pResource.ResourceName == res.ResourceName)
                    {
                        res.Amount += pResource.Amount;
                    }
                }
            }
        }
    }

    /// <summary>
    /// This should ALWAYS be used to increase Resources of the nation.
    /// It will choose ANY(doesn't matter which one(so far)) random province of the player and increase the ressouce there
    /// </summary>
    /// <param name="resource"></param>
    /// <param name="Amount"></param>
    public void IncreaseResource(GameObject resource, float amount)
    {
        // No point to continue with any-thing below zero
        if (amount <= 0)
        { return; }

        Resource resourceScript = resource.GetComponent<Resource>();

        // Money goes straight onto the national object. Any other resource goes into one province,
        // so the national total reflects it only after UpdateNationalResources or
        // UpdateNationalResourceAmount.
        if (resourceScript.Money)
        {
            resourceScript.Amount += amount;
            return;
        }

        // Get random Province of player's owned Provinces
        int controlledProvinceMax = 0;
        // Two passes over owned provinces keep only those this nation also controls: the first
        // counts them, the second walks to a random position. With 3 such provinces,
        // Random.Range(0, 3) yields 0, 1 or 2 and the loop stops on that province.
        foreach (Province p in world.GetOwnedProvinces_Internal(this))
        {
            // Make sure the nation is controlling that Province; only then add the Province to the list
            if (p.ControlledBy == this)
            {
                controlledProvinceMax++;
            }
        }

        // If the nation controls none of its owned provinces, the amount is dropped.
        if (controlledProvinceMax > 0)
        {
            int randomIndex = UnityEngine.Random.Range(0, controlledProvinceMax);
            Province pickedProvince = null;
            int index = 0;
            foreach (Province p in world.GetOwnedProvinces_Internal(this))
            {
                // Make sure the nation is controlling that Province; only then add the Province to the list
                if (p.ControlledBy == this)
                {
                    if (randomIndex == index)
                    {
                        pickedProvince = p;
                        break;
                    }
                    index++;
                }
            }

            // Increase resource
            foreach (Resource res in pickedProvince.AllResources)
            {
                // Only the first resource with a matching name receives the amount; a province
                // without that resource receives nothing.
                if (res.ResourceName == resourceScript.ResourceName)
                {
                    res.Amount += amount;
                    return;
                }
            }

        }

    }

    /// <summary>
    /// This should ALWAYS be used to reduce Resources of the nation.
    /// It will choose a random region of that resource and reduce ressources until the expected amount is reached. 
    /// </summary>
    /// <param name="resource"></param>
    /// <param name="Amount"></param>
    public void ReduceResource(GameObject resource, float amount)
    {
        // No point to continue with any-thing below zero
        if (amount <= 0)
        { return; }

        Resource resourceScript = resource.GetComponent<Resource>();

        // Money is reduced on the national object and floored at 0, so spending more than is held
        // just empties it.
        if (resourceScript.Money)
        {
            resourceScript.Amount -= amount;
            if (resourceScript.Amount < 0)
            {
                resourceScript.Amount = 0;
            }
        }

        //don't do for industry and CS! This is intentional!
        if ((!resourceScript.Money)
        && (!resourceScript.Industry)
        && (!resourceScript.CS))
        {
            // Other resources are taken from controlled provinces in the order returned, carrying
            // any shortfall on. Needing 10 when the first province holds 4 leaves it at 0 and
            // carries 6; a next province holding 20 drops to 14. Provinces holding none are
            // skipped, and a shortfall left after the last province is dropped.
            foreach (Province p in world.GetControlledProvinces_Internal(this))
            {
                foreach (Resource res in p.AllResources)
                {
                    if (res.ResourceName == resourceScript.ResourceName)
                    {
                        if (res.Amount > 0)
                        {
                            //first, set new value
                            res.Amount -= amount;
                            if (res.Amount < 0)
                            {
                                amount = Mathf.Abs(res.Amount);
                                res.Amount = 0;
                                if (amount == 0)
                                {
                                    return;
                                }
                            }
                            else
                            {
                                amount = 0;
                            }
                        }
                        // Only the first matching resource in each province is considered.
                        break;
                    }
                }
            }
        }
    }

    public List<Resource> GetTradableResources_Internal()
    {
        // Callers get the nation's own list, not a copy, so changes they make affect it.
        return TradableResources;
    }

    public void SetAI(bool enable)
    {
        // Every AIAbstract component on this object is switched together.
        AIAbstract[] AIs = this.GetComponents<AIAbstract>();
        foreach (AIAbstract a in AIs)
        {
            a.enabled = enable;
        }
    }

    public Resource GetResourceByName(string name)
    {
        foreach (Resource r in NationalResources)
        {
            if (r.ResourceName == name)
            {
                return r;
            }
        }
        return null;
    }

    public bool HasGlobalAim<T>()
    {
        // True only when a T component exists and that component is a GlobalAim.
        return GetComponent<T>() != null && GetComponent<T>() is GlobalAim;
    }

    public bool HasLocalAim<T>(Nation withTarget)
    {
        foreach (T comp in GetComponents<T>())
        {
            // T must be a LocalAim type, since each component is cast to LocalAim. The first aim
            // whose target is withTarget returns true.
            LocalAim aim = (LocalAim)(object)comp;
            if(aim.TargetNation == withTarget){
                return true;
            }
        }
        return false;
    }

    public XmlElement GetXMLElement(XmlDocument document)
    {
        XmlElement nation = document.CreateElement("nation");
        nation.SetAttribute("uid", GetComponent<UIDContainer>().UID);
        // The colour is written as comma-separated floats in the invariant culture so ParseFromXML
        // splits and parses it the same way under any locale.
        nation.SetAttribute("color", NationColor.r.ToString(CultureInfo.InvariantCulture) + "," + NationColor.g.ToString(CultureInfo.InvariantCulture) + "," + NationColor.b.ToString(CultureInfo.InvariantCulture));
        // A flag from the world's shared list is saved by its index; any other sprite is saved by
        // name, which ParseFlagFromXML loads from the Flags resources folder.
        int ind = WorldController.Instance.FlagSprites.IndexOf(Flag);
        if (ind != -1)
        {
            nation.SetAttribute("flag", ind.ToString());
        }
        else
        {
            nation.SetAttribute("flag", Flag.name);
        }
        nation.SetAttribute("money", ResourceMoney.GetComponent<Resource>().Amount.ToString(CultureInfo.InvariantCulture));
        nation.SetAttribute("icbms", ICBMs.ToString());

        nation.AppendChild(Industry.GetXMLElement(document));
        nation.AppendChild(Research.GetXMLElement(document));
        nation.AppendChild(Production.GetXMLElement(document));
        nation.AppendChild(Diplomacy.GetXMLElement(document));

        XmlElement globalAims = document.CreateElement("globalAims");
        nation.AppendChild(globalAims);
        foreach (GlobalAim ga in GetComponents<GlobalAim>())
        {
            // Global aims carry no data, so only an empty element named after the component type
            // is written, which ParseAimsFromXML matches by name.
            XmlElement aim = document.CreateElement(ga.GetType().Name);
            globalAims.AppendChild(aim);
        }

        XmlElement statistics = GetComponent<Statistics>().GetXMLElement(document);
        nation.AppendChild(statistics);

        XmlElement localAims = document.CreateElement("localAims");
        nation.AppendChild(localAims);
        foreach (LocalAim la in GetComponents<LocalAim>())
        {
            localAims.AppendChild(la.GetXMLElement(document));
        }

        return nation;
    }

    public void ParseFromXML(XmlElement element)
    {
        // Restores core data only; production and aims are read by ParseProductionFromXML and
        // ParseAimsFromXML. GetElementsByTagName searches all descendants, so each section is the
        // first match in document order.
        GetComponent<UIDContainer>().UID = element.GetAttribute("uid");
        string[] c = element.GetAttribute("color").Split(',');
        SetColor(float.Parse(c[0], CultureInfo.InvariantCulture), float.Parse(c[1], CultureInfo.InvariantCulture), float.Parse(c[2], CultureInfo.InvariantCulture));
        ParseFlagFromXML(element);
        GetComponent<Statistics>().ParseFromXML((XmlElement)element.GetElementsByTagName("statistics")[0]);
        // Money's stock is never rebuilt from provinces, so the saved value is written straight
        // back here.
        ResourceMoney.GetComponent<Resource>().Amount = float.Parse(element.GetAttribute("money"), CultureInfo.InvariantCulture);
        ICBMs = int.Parse(element.GetAttribute("icbms"));

        Industry.ParseFromXML((XmlElement)element.GetElementsByTagName("industry")[0]);
        Research.ParseFromXML((XmlElement)element.GetElementsByTagName("research")[0]);
        Diplomacy.ParseFromXML((XmlElement)element.GetElementsByTagName("diplomacy")[0]);
    }

    public void ParseProductionFromXML(XmlElement element)
    {
        Production.ParseFromXML((XmlElement)element.GetElementsByTagName("production")[0]);
    }

    public void ParseFlagFromXML(XmlElement element)
    {
        // A missing or empty attribute leaves Flag and HasRealFlag unchanged.
        if (element.HasAttribute("flag") && element.GetAttribute("flag") != string.Empty)
        {
            // A name that loads from Resources/Flags counts as a real flag. Otherwise the value is
            // read as an index into the world's flag list, and a value that is neither leaves Flag
            // as it was but still clears HasRealFlag.
            Sprite s = Resources.Load<Sprite>("Flags/" + element.GetAttribute("flag"));
            if (s != null)
            {
                Flag = s;
                HasRealFlag = true;
            }
            else
            {
                int index = 0;
                if (int.TryParse(element.GetAttribute("flag"), out index))
                {
                    Flag = WorldController.Instance.FlagSprites[index];
                }
                HasRealFlag = false;
            }
        }
    }

    public void ParseAimsFromXML(XmlElement element)
    {
        // Global aims become components by exact element name, and unknown names are ignored.
        // Local aims are read only inside this branch, so they are skipped when no globalAims
        // element exists.
        if (element.GetElementsByTagName("globalAims").Count > 0)
        {
            foreach (XmlElement aim in ((XmlElement)element.GetElementsByTagName("globalAims")[0]).ChildNodes)
            {
                if (aim.Name == "AimAlliedState")
                {
                    gameObject.AddComponent<AimAlliedState>();
                }
                if (aim.Name == "AimEconomyPower")
                {
                    gameObject.AddComponent<AimEconomyPower>();
                }
                if (aim.Name == "AimHighTechState")
                {
                    gameObject.AddComponent<AimHighTechState>();
                }
                if (aim.Name == "AimLowTechState")
                {
                    gameObject.AddComponent<AimLowTechState>();
                }
                if (aim.Name == "AimMilitaryPower")
                {
                    gameObject.AddComponent<AimMilitaryPower>();
                }
                if (aim.Name == "AimNeutralState")
                {
                    gameObject.AddComponent<AimNeutralState>();
                }
                if (aim.Name == "AimWorldDomination")
                {
                    gameObject.AddComponent<AimWorldDomination>();
                }
                if (aim.Name == "AimWorldPolice")
                {
                    gameObject.AddComponent<AimWorldPolice>();
                }
            }

            if (element.GetElementsByTagName("localAims").Count > 0)
            {
                foreach (XmlElement aim in ((XmlElement)element.GetElementsByTagName("localAims")[0]).ChildNodes)
                {
                    if (aim.Name == "LocalAimConquer")
                    {
                        LocalAimConquer c = gameObject.AddComponent<LocalAimConquer>();
                        // Unlike global aims, each local aim restores its own data, such as its
                        // target, from the element.
                        c.ParseFromXML(aim);
                    }
                    if (aim.Name == "LocalAimDefendAgainst")
                    {
                        LocalAimDefendAgainst c = gameObject.AddComponent<LocalAimDefendAgainst>();
                        c.ParseFromXML(aim);
                    }
                    if (aim.Name == "LocalAimImproveRelation")
                    {
                        LocalAimImproveRelation c = gameObject.AddComponent<LocalAimImproveRelation>();
                        c.ParseFromXML(aim);
                    }
                }
            }
        }
    }

}
