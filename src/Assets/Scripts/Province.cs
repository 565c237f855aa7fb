/*
 * Represents one map province as a Unity component. On Awake it builds its resource icons and
 * enhancements, and it tints its sprite from the owner's colour, fog and selection state. It works
 * out which nation controls it from the corps parented under its GameObject, and it saves or loads
 * itself as XML. Corps are always found with GetComponentsInChildren, so a corps counts as being
 * in a province exactly when its GameObject is a child of that province. Every tint passes through
 * one stored base colour that is scaled by colorChanger, and the selection coroutine animates that
 * multiplier. ParseNeighbours is separate from ParseFromXML because it resolves neighbour UIDs
 * through WorldController, so the provinces it refers to need to be findable by then.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using UnityEngine;

public class Province : MonoBehaviour, XMLManageable
{
    public Sprite StandardSprite;
    public Sprite StandardSpriteScale1;
    public Sprite ArrowLine;
    public Sprite StripsSprite;
    public Sprite StripsScale1Sprite;
    /// <summary>
    /// 0 means a single-cell province. 1 means a larger province drawn with StandardSpriteScale1,
    /// with three border anchor points and, once loaded, three circle colliders. GetSprite returns
    /// StandardSprite for any value other than 1.
    /// </summary>
    public int ScaleLevel = 0;
    /// <summary>
    /// A child renderer created in Awake. It is shown over the province in the controller's colour
    /// while the controller differs from the owner.
    /// </summary>
    SpriteRenderer Strips;

    Nation ownedBy;
    Nation controlledBy;
    TerrainType terrain;

    List<Resource> resources;
    HashSet<Province> neighbours;
    bool selected;
    /// <summary>
    /// Only SetAsBeach changes this, and only to true; nothing here clears it again.
    /// </summary>
    bool isBeach = false;

    // Color conception
    Color color;
    /// <summary>
    /// Direct references to the six resource children created in Awake; the same objects also sit
    /// in the resources list.
    /// </summary>
    public Resource ResourceMetal;
    public Resource ResourceOil;
    public Resource ResourceMaterial;
    public Resource ResourceManpower;
    public Resource ResourceIndustry;
    public Resource ResourceCivilStructures;
    /// <summary>
    /// The industry, civil structure and material enhancements live on the matching resource
    /// objects. EnhancementFortress starts as an inspector reference and is replaced in Awake by a
    /// clone owned by this province.
    /// </summary>
    public ProvinceEnhancement EnhancementIndustry;
    public ProvinceEnhancement EnhancementCS;
    public ProvinceEnhancement EnhancementMaterial;
    public ProvinceEnhancement EnhancementFortress;
    /// <summary>
    /// Set to null in Awake, so code reading it must cope with null until something fills it.
    /// </summary>
    public HashSet<Ocean> ConnectedOceans;
    /// <summary>
    /// Returns the live list rather than a copy, so changes made by a caller alter the province's
    /// own resources.
    /// </summary>
    public List<Resource> AllResources
    { get { return resources; } }
    /// <summary>
    /// Each of the three filters builds a new list per call. A resource with Amount 0 and
    /// ProductionPerRound 2 is in GrowingResources and ActiveResources but not in
    /// NonEmptyResources.
    /// </summary>
    public List<Resource> GrowingResources
    {
        get
        {
            List<Resource> result = new List<Resource>();
            foreach (Resource resource in resources)
            {
                if (resource.ProductionPerRound > 0)
                {
                    result.Add(resource);
                }
            }
            return result;
        }
    }
    public List<Resource> NonEmptyResources
    {
        get
        {
            List<Resource> result = new List<Resource>();
            foreach (Resource resource in resources)
            {
                if (resource.Amount > 0)
                {
                    result.Add(resource);
                }
            }
            return result;
        }
    }
    public List<Resource> ActiveResources
    {
        get
        {
            List<Resource> result = new List<Resource>();
            foreach (Resource resource in resources)
            {
                if (resource.Amount > 0 || resource.ProductionPerRound > 0)
                {
                    result.Add(resource);
                }
            }
            return result;
        }
    }

    public SpriteRenderer SpriteRenderer;

    /// <summary>
    /// Brightness multiplier kept in [0.66, 1] by UpdateDirtyColor. ApplyCurrentColor scales the
    /// base colour by it, so 1 shows the full colour and 0.66 the selected, dimmed colour.
    /// </summary>
    float colorChanger;

    public bool Selected
    {
        get
        {
            return selected;
        }
        set
        {
            // Selecting first clears the flag on every province, including this one, so at most
            // one province stays selected. Reselecting an already selected province passes through
            // false (colorChanger 0.75) and back to true (colorChanger 1), which restarts the fade
            // from full brightness.
            if (value == true)
            {
                foreach (Province province in WorldController.Instance.Provinces)
                {
                    province.Selected = false;
                }
            }
            // On select the multiplier jumps to 1 and fades down; on deselect it jumps to 0.75 and
            // rises back to 1.
            if (value == true && selected == false)
            {
                colorChanger = 1f;
            }
            if (value == false && selected == true)
            {
                colorChanger = 0.75f;
            }
            selected = value;
            // Stops every coroutine on this component, not only an earlier fade, so only one fade
            // runs at a time.
            StopAllCoroutines();
            StartCoroutine("UpdateDirtyColor");
        }
    }
    public TerrainType Terrain
    {
        get
        {
            return terrain;
        }
        set
        {
            terrain = value;
        }
    }
    public Nation OwnedBy
    {
        get
        {
            return ownedBy;
        }
        set
        {
            ownedBy = value;
        }
    }
    public Nation ControlledBy
    {
        get
        {
            return controlledBy;
        }
        set
        {
            controlledBy = value;
        }
    }
    public HashSet<Province> Neighbours
    {
        get
        {
            return neighbours;
        }
    }


    /// <summary>
    /// Read by UpdateColor and UpdateArmySymbol; changing it does not repaint anything until one of
    /// those is called.
    /// </summary>
    public bool Fogged;

    public bool Locked_For_GetWholeBeaches;

    // Use this for initialization
    void Awake()
    {
        // Created here rather than at the declarations, so they exist before any other component's
        // Start uses them.
        resources = new List<Resource>();
        neighbours = new HashSet<Province>();

        GetComponent<SpriteRenderer>().receiveShadows = true;

        getCorpsInstance = new List<Corps>();

        // Built once and kept inactive. UpdateControllingNation turns it on and picks its sprite
        // and colour when control changes hands.
        GameObject strips = new GameObject("Strips");
        strips.AddComponent<SpriteRenderer>();
        strips.GetComponent<SpriteRenderer>().sprite = StripsSprite;
        strips.GetComponent<SpriteRenderer>().color = Color.white;
        strips.GetComponent<SpriteRenderer>().sortingLayerName = "Second";
        strips.transform.SetParent(transform);
        strips.transform.position = Vector3.zero;
        // The localPosition assignment runs after the parent is set, so the strips sit exactly on
        // the province centre whatever the world position was.
        strips.transform.localPosition = Vector3.zero;
        Strips = strips.GetComponent<SpriteRenderer>();
        strips.SetActive(false);
        // Initialize ColoredSprite
        SpriteRenderer = GetComponent<SpriteRenderer>();
        SpriteRenderer.color = color;
        colorChanger = 1f;

        // Each resource prefab is parented with worldPositionStays false, so it is placed relative
        // to the province; only the metal icon has its local scale reset here.
        GameObject metal = GameObject.Instantiate(WorldGenerator.Instance.ResourceMetalPrefab);
        metal.transform.SetParent(transform, false);
        metal.transform.localScale = Vector3.one;
        resources.Add(metal.GetComponent<Resource>());
        ResourceMetal = metal.GetComponent<Resource>();

        GameObject oil = GameObject.Instantiate(WorldGenerator.Instance.ResourceOilPrefab);
        oil.transform.SetParent(transform, false);
        resources.Add(oil.GetComponent<Resource>());
        ResourceOil = oil.GetComponent<Resource>();

        GameObject material = GameObject.Instantiate(WorldGenerator.Instance.ResourceMaterialPrefab);
        material.transform.SetParent(transform, false);
        resources.Add(material.GetComponent<Resource>());
        ResourceMaterial = material.GetComponent<Resource>();

        GameObject manpower = GameObject.Instantiate(WorldGenerator.Instance.ResourceManpowerPrefab);
        manpower.transform.SetParent(transform, false);
        resources.Add(manpower.GetComponent<Resource>());
        ResourceManpower = manpower.GetComponent<Resource>();

        GameObject cs = GameObject.Instantiate(WorldGenerator.Instance.ResourceCSPrefab);
        cs.transform.SetParent(transform, false);
        resources.Add(cs.GetComponent<Resource>());
        ResourceCivilStructures = cs.GetComponent<Resource>();

        GameObject industry = GameObject.Instantiate(WorldGenerator.Instance.ResourceIndustryPrefab);
        industry.transform.SetParent(transform, false);
        resources.Add(industry.GetComponent<Resource>());
        ResourceIndustry = industry.GetComponent<Resource>();

        EnhancementIndustry = ResourceIndustry.GetComponent<ProvinceEnhancement>();
        EnhancementCS = ResourceCivilStructures.GetComponent<ProvinceEnhancement>();
        EnhancementMaterial = ResourceMaterial.GetComponent<ProvinceEnhancement>();
        // Cloning the assigned fortress gives each province its own instance, which stays hidden
        // and is parented under this province.
        EnhancementFortress = Instantiate(EnhancementFortress.gameObject).GetComponent<ProvinceEnhancement>();
        EnhancementFortress.transform.SetParent(transform);
        EnhancementFortress.GetComponent<SpriteRenderer>().enabled = false;

        ConnectedOceans = null;

        // Runs last because it needs all six resource references assigned above.
        UpdateIcons();
    }

    /// <summary>
    /// Moves colorChanger by 0.77 per second toward 0.66 while selected and toward 1 otherwise,
    /// repainting every frame. For example, a fade from 1 to 0.66 covers 0.34 and takes about 0.44
    /// s, and a rise from 0.75 to 1 takes about 0.32 s. The coroutine ends as soon as the clamped
    /// value reaches either bound.
    /// </summary>
    public IEnumerator UpdateDirtyColor()
    {
        while (true)
        {
            if (Selected)
            {
                if (colorChanger > 0.66f)
                {
                    colorChanger -= 0.77f * Time.deltaTime;
                    colorChanger = Mathf.Clamp(colorChanger, 0.66f, 1f);
                }
            }
            else
            {
                if (colorChanger < 1f)
                {
                    colorChanger += 0.77f * Time.deltaTime;
                    colorChanger = Mathf.Clamp(colorChanger, 0.66f, 1f);
                }
            }

            ApplyCurrentColor();

            // Clamping lands exactly on a bound, so this check is what stops the loop once the
            // fade is complete.
            if (Mathf.Approximately(colorChanger, 0.66f) || Mathf.Approximately(colorChanger, 1f))
            {
                yield break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Multiplying a Color scales alpha too, so alpha is forced back to 1 afterwards. For example,
    /// base (0.8, 0.4, 0.2) at 0.66 becomes (0.528, 0.264, 0.132, 1).
    /// </summary>
    void ApplyCurrentColor()
    {
        Color c = color * colorChanger;
        c = new Color(c.r, c.g, c.b, 1f);
        SpriteRenderer.color = c;
    }

    /// <summary>
    /// Land provinces walk their child corps in order and may change the controller. Water
    /// provinces always have their owner and controller cleared.
    /// </summary>
    public void UpdateControllingNation()
    {
        if (Terrain.Water == false)
        {
            Corps[] corpsInProvince = this.gameObject.GetComponentsInChildren<Corps>();
            Nation lastControlledBy = ControlledBy;

            if (corpsInProvince.Length > 0)
            {
                foreach (var corps in corpsInProvince)
                {
                    if (corps != null)
                    {
                        // A foreign corps captures a province still held by its owner only if its
                        // nation has a pending or active war with the owner. If someone else holds
                        // the province and the corps is at war with that holder, control goes back
                        // to the owner when the corps is not at war with the owner, and to the
                        // corps' nation when it is.
                        if (corps.OwnedBy != OwnedBy)
                        {
                            if (ControlledBy == OwnedBy)
                            {
                                if (corps.OwnedBy.Diplomacy.HasPendingOrActive<ContractWar>(corps.OwnedBy, OwnedBy))
                                {
                                    WorldController.Instance.SetProvinceController(this, corps.OwnedBy, true);
                                }
                            }
                            else
                            {
                                if (corps.OwnedBy.Diplomacy.HasPendingOrActive<ContractWar>(corps.OwnedBy, ControlledBy))
                                {
                                    if (!corps.OwnedBy.Diplomacy.HasPendingOrActive<ContractWar>(corps.OwnedBy, ownedBy))
                                    {
                                        WorldController.Instance.SetProvinceController(this, ownedBy, true);
                                    }
                                    else
                                    {
                                        WorldController.Instance.SetProvinceController(this, corps.OwnedBy, true);
                                    }
                                }
                            }
                        }
                        // The owner's own corps or a corps allied with the owner hands control
                        // back to the owner and ends the loop. Such a corps therefore overrides
                        // any change made by corps earlier in the child order, and later corps are
                        // not looked at.
                        if (corps.OwnedBy != OwnedBy)
                        {
                            if (corps.OwnedBy.Diplomacy.HasActive<ContractAlliance>(corps.OwnedBy, OwnedBy))
                            {
                                WorldController.Instance.SetProvinceController(this, OwnedBy, true);
                                break;
                            }
                        }
                        else
                        {
                            WorldController.Instance.SetProvinceController(this, OwnedBy, true);
                            break;
                        }
                    }
                }
            }

            // News is posted only when control changed during this call and the new controller is
            // the player's nation. The total that gates it sums five resources without civil
            // structures. The listed text includes every resource with a positive Amount; for
            // example, amounts 3 and 1.5 give "3.00 <name>, 1.50 <name>".
            if (ControlledBy != lastControlledBy && ControlledBy == Player.Instance.Controlling)
            {
                float amount = ResourceIndustry.Amount + ResourceManpower.Amount + ResourceMetal.Amount + ResourceOil.Amount + ResourceMaterial.Amount;
                if (amount > 0)
                {
                    string str = string.Empty;
                    foreach (Resource resource in this.AllResources)
                    {
                        if (resource.Amount > 0)
                        {
                            if (str != string.Empty)
                            {
                                str += ", ";
                            }
                            str += resource.Amount.ToString("0.00") + " " + resource.ResourceName;
                        }
                    }
                    Panel_News.Instance.CreateNews("We captured:\n" + str, new Nation[] { Player.Instance.Controlling });
                }
            }

            var wc = WorldController.Instance;
            // Strips show whenever controller and owner differ, except in the diplomacy map mode.
            // The sprite is chosen only when the strips are switched on, but the colour is
            // refreshed on every call.
            if (ControlledBy != OwnedBy && wc.CurrentMapmode != wc.MapmodeDiplomacy)
            {
                if (!Strips.gameObject.activeSelf)
                {
                    Strips.gameObject.SetActive(true);
                    if (this.ScaleLevel == 0)
                    {
                        Strips.sprite = StripsSprite;
                    }
                    if (this.ScaleLevel == 1)
                    {
                        Strips.sprite = StripsScale1Sprite;
                    }
                    Strips.sortingOrder = 2;
                }

                Strips.color = ControlledBy.NationColor;
            }
            else
            {
                if (Strips.gameObject.activeSelf)
                {
                    Strips.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            WorldController.Instance.SetProvinceOwner(this, null, true);
            WorldController.Instance.SetProvinceController(this, null, true);
        }
    }

    /// <summary>
    /// Shows one ArmySymbol for the whole stack of corps in the province. It picks the corps whose
    /// most frequent division name matches the most other corps, then shows the total division
    /// count as text and the average organisation as the bar; every other symbol is hidden. When
    /// the province is fogged, all symbols are hidden instead.
    /// </summary>
    public void UpdateArmySymbol()
    {
        Corps[] corpsInProvince = this.gameObject.GetComponentsInChildren<Corps>();

        if (Fogged == false)
        {
            Corps symbolCorps = null;
            Corps bD = null;
            int maxCount = -1;
            int divisionsSum = 0;
            int armyCount = 0;
            float org = 0f;

            if (corpsInProvince.Length > 0)
            {
                ArmySymbol foundArmy = null;
                foreach (Corps corps in corpsInProvince)
                {
                    // foundArmy ends up as the last active symbol in child order, and armyCount
                    // counts how many were active before this update.
                    if (corps.ArmySymbol.gameObject.activeSelf)
                    {
                        foundArmy = corps.ArmySymbol;
                        armyCount++;
                    }
                    int equalsCount = 0;
                    Division divOften = corps.GetMostOftenDivision();
                    foreach (Corps corpsCompare in corpsInProvince)
                    {
                        if (corpsCompare != corps)
                        {
                            if (divOften.DivisionName == corpsCompare.GetMostOftenDivision().DivisionName)
                            {
                                equalsCount++;
                            }
                        }
                    }
                    // The strict > keeps the earliest corps on a tie. For example, with most-often
                    // divisions A, A and B the counts are 1, 1 and 0, so the first corps wins.
                    if (symbolCorps == null || equalsCount > maxCount)
                    {
                        symbolCorps = corps;
                        maxCount = equalsCount;
                    }
                    divisionsSum += corps.Divisions.Count;
                    org += corps.GetOrgPercent();
                }

                // Dividing is safe because this branch only runs when there is at least one corps.
                org /= corpsInProvince.Length;

                ArmySymbol rightArmy = null;
                if (bD != null)
                {
                    rightArmy = bD.ArmySymbol;
                }
                else
                {
                    rightArmy = symbolCorps.ArmySymbol;
                }

                if (rightArmy.gameObject.activeSelf == false)
                {
                    rightArmy.gameObject.SetActive(true);
                }
                if (foundArmy != null && foundArmy != rightArmy && foundArmy.gameObject.activeSelf == true)
                {
                    foundArmy.gameObject.SetActive(false);
                }
                // Hides any other active symbols when more than one was showing, so only the
                // chosen one stays visible.
                if (armyCount > 1)
                {
                    foreach (Corps corps in corpsInProvince)
                    {
                        if (corps.ArmySymbol.gameObject.activeSelf)
                        {
                            if (corps.ArmySymbol != rightArmy)
                            {
                                corps.ArmySymbol.gameObject.SetActive(false);
                            }
                        }
                    }
                }
                rightArmy.UpdateData();
                rightArmy.SetText(divisionsSum.ToString());
                rightArmy.SetBar(org);
            }
        }
        else if (corpsInProvince.Length > 0)
        {
            foreach (Corps corps in corpsInProvince)
            {
                if (corps.ArmySymbol.gameObject.activeSelf)
                {
                    corps.ArmySymbol.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Repaints only when red, green or blue actually change; alpha is not compared, and the new
    /// colour gets alpha 1. The repaint keeps the current selection multiplier.
    /// </summary>
    public void SetColor(float r, float g, float b)
    {
        if (r != color.r || g != color.g || b != color.b)
        {
            color = new Color(r, g, b);

            ApplyCurrentColor();
        }
    }

    public Color GetColor()
    {
        return color;
    }

    public void SetColor(Color c)
    {
        this.SetColor(c.r, c.g, c.b);
    }

    /// <summary>
    /// Fog darkens by a factor of 0.55, so an owner colour of (1, 0, 0) becomes (0.55, 0, 0). An
    /// unowned province is white, or grey at 0.55 when fogged. Alpha scaled by the multiplication
    /// is dropped by SetColor.
    /// </summary>
    public void UpdateColor()
    {
        float fog = 0.55f;
        if (OwnedBy != null)
        {
            if (Fogged == false)
            {
                this.SetColor(OwnedBy.NationColor);
            }
            else
            {
                this.SetColor(OwnedBy.NationColor * fog);
            }
        }
        else
        {
            if (Fogged == false)
            {
                this.SetColor(1f, 1f, 1f);
            }
            else
            {
                this.SetColor(fog, fog, fog);
            }
        }
    }

    /// <summary>
    /// Writes the base colour without colorChanger, so any selection dimming is lost until
    /// ApplyCurrentColor or the fade coroutine runs again.
    /// </summary>
    public void ApplyColor()
    {
        SpriteRenderer.color = color;
    }

    /// <summary>
    /// Metal, oil and material icons are scaled when they produce, and industry and civil structure
    /// icons when their Amount is positive. Otherwise their renderers are disabled, and manpower's
    /// renderer is always disabled. This method only ever disables renderers and never enables
    /// them.
    /// </summary>
    public void UpdateIcons()
    {

        if (ResourceMetal.ProductionPerRound > 0)
        {
            ResourceMetal.transform.localScale = Vector3.one * 0.15f;
        }
        else
        {
            ResourceMetal.GetComponent<SpriteRenderer>().enabled = false;
        }
        if (ResourceOil.ProductionPerRound > 0)
        {
            ResourceOil.transform.localScale = Vector3.one * 0.5f;
        }
        else
        {
            ResourceOil.GetComponent<SpriteRenderer>().enabled = false;
        }
        if (ResourceMaterial.ProductionPerRound > 0)
        {
            ResourceMaterial.transform.localScale = Vector3.one * 0.25f;
        }
        else
        {
            ResourceMaterial.GetComponent<SpriteRenderer>().enabled = false;
        }

        if (ResourceIndustry.Amount > 0)
        {
            ResourceIndustry.transform.localScale = Vector3.one * 0.16f;
        }
        else
        {
            ResourceIndustry.GetComponent<SpriteRenderer>().enabled = false;
        }

        if (ResourceCivilStructures.Amount > 0)
        {
            ResourceCivilStructures.transform.localScale = Vector3.one * 0.3f;
        }
        else
        {
            ResourceCivilStructures.GetComponent<SpriteRenderer>().enabled = false;
        }

        //manpower
        ResourceManpower.GetComponent<SpriteRenderer>().enabled = false;

        // Collects the icons to lay out. A resource can be added twice if it both produces and is
        // flagged Industry or CS with a positive Amount.
        List<Resource> existing = new List<Resource>();
        foreach (Resource r in resources)
        {
            if (!r.Manpower && r.ProductionPerRound > 0)
            {
                existing.Add(r);
            }

            if (r.Industry && r.Amount > 0)
            {
                existing.Add(r);
            }
            if (r.CS && r.Amount > 0)
            {
                existing.Add(r);
            }
        }

        // Two icons stack vertically, three form two over one, and four form a 2×2 grid 0.08 units
        // from the centre. With one icon or more than four, positions stay as they were. For
        // example, with metal, oil and industry active, metal goes upper left, oil upper right and
        // industry below.
        if (existing.Count == 2)
        {
            existing[0].transform.localPosition = new Vector2(0f, 0.08f);
            existing[1].transform.localPosition = new Vector3(0f, -0.08f, 0f);
        }
        if (existing.Count == 3)
        {
            existing[0].transform.localPosition = new Vector2(-0.08f, 0.08f);
            existing[1].transform.localPosition = new Vector3(0.08f, 0.08f, 0f);
            existing[2].transform.localPosition = new Vector3(0f, -0.08f, 0f);
        }
        if (existing.Count == 4)
        {
            existing[0].transform.localPosition = new Vector2(-0.08f, 0.08f);
            existing[1].transform.localPosition = new Vector3(0.08f, 0.08f, 0f);
            existing[2].transform.localPosition = new Vector3(-0.08f, -0.08f, 0f);
            existing[3].transform.localPosition = new Vector3(0.08f, -0.08f, 0f);
        }
    }

    /// <summary>
    /// A reused buffer: GetCorps refills and returns the same list object on every call, so a
    /// caller that keeps the result sees it change on the next call.
    /// </summary>
    List<Corps> getCorpsInstance;
    public List<Corps> GetCorps()
    {
        gameObject.GetComponentsInChildren<Corps>(getCorpsInstance);
        return getCorpsInstance;
    }

    /// <summary>
    /// Unlike GetCorps, this and the Count methods below allocate a new array on each call.
    /// </summary>
    public Corps[] GetCorpsArray()
    {
        return this.gameObject.GetComponentsInChildren<Corps>();
    }

    public int CountCorps()
    {
        return this.gameObject.GetComponentsInChildren<Corps>().Length;
    }

    public int CountCorpsOf(Nation owner)
    {
        int count = 0;
        foreach (var corps in this.gameObject.GetComponentsInChildren<Corps>())
        {
            if (corps.OwnedBy == owner)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// "Standing" throughout these counters means the corps has no move order.
    /// </summary>
    public int CountStandingCorpsNotInBattleOf(Nation owner)
    {
        int count = 0;
        foreach (var corps in this.gameObject.GetComponentsInChildren<Corps>())
        {
            if (corps.OwnedBy == owner && !corps.IsInBattle() && !corps.HasMoveOrder())
            {
                count++;
            }
        }
        return count;
    }

    public int CountCorpsNotInBattleOf(Nation owner)
    {
        int count = 0;
        foreach (var corps in this.gameObject.GetComponentsInChildren<Corps>())
        {
            if (corps.OwnedBy == owner && !corps.IsInBattle())
            {
                count++;
            }
        }
        return count;
    }

    public int CountMovingCorps()
    {
        int count = 0;
        foreach (var corps in this.gameObject.GetComponentsInChildren<Corps>())
        {
            if (corps.HasMoveOrder())
            {
                count++;
            }
        }
        return count;
    }

    public int CountStandingCorps()
    {
        int count = 0;
        foreach (var corps in this.gameObject.GetComponentsInChildren<Corps>())
        {
            if (corps.HasMoveOrder() == false)
            {
                count++;
            }
        }
        return count;
    }

    public int CountStandingCorpsOf(Nation owner)
    {
        int count = 0;
        foreach (var corps in this.gameObject.GetComponentsInChildren<Corps>())
        {
            if (corps.HasMoveOrder() == false && corps.OwnedBy == owner)
            {
                count++;
            }
        }
        return count;
    }

    public int CountCorpsInBattle()
    {
        int count = 0;
        foreach (var corps in this.gameObject.GetComponentsInChildren<Corps>())
        {
            if (corps.IsInBattle())
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Groups child corps by their owning nation, creating each nation's list on first sight.
    /// </summary>
    public Dictionary<Nation, List<Corps>> GetCorpsInNations()
    {
        Dictionary<Nation, List<Corps>> dictionary = new Dictionary<Nation, List<Corps>>();
        foreach (Corps corpsOfProvince in this.gameObject.GetComponentsInChildren<Corps>())
        {
            if (dictionary.ContainsKey(corpsOfProvince.OwnedBy))
            {
                dictionary[corpsOfProvince.OwnedBy].Add(corpsOfProvince);
            }
            else
            {
                dictionary.Add(corpsOfProvince.OwnedBy, new List<Corps>());
                dictionary[corpsOfProvince.OwnedBy].Add(corpsOfProvince);
            }
        }
        return dictionary;
    }

    public List<Nation> GetNationsOnIt()
    {
        List<Nation> nations = new List<Nation>();
        foreach (Corps corps in this.gameObject.GetComponentsInChildren<Corps>())
        {
            if (!nations.Contains(corps.OwnedBy))
            {
                nations.Add(corps.OwnedBy);
            }
        }
        return nations;
    }

    /// <summary>
    /// Returns true as soon as a corps has a different owner from the first corps seen; with no
    /// corps or one owner it returns false.
    /// </summary>
    public bool HasMoreThan1Nation()
    {
        Nation first = null;
        foreach (Corps corps in this.gameObject.GetComponentsInChildren<Corps>())
        {
            if (first == null)
            {
                first = corps.OwnedBy;
            }
            if (corps.OwnedBy != first)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The fixed order CS, industry, material, fortress is the order used when saving and when
    /// matching enhancements on load.
    /// </summary>
    public List<ProvinceEnhancement> GetEnhancements()
    {
        List<ProvinceEnhancement> list = new List<ProvinceEnhancement>();
        list.Add(EnhancementCS);
        list.Add(EnhancementIndustry);
        list.Add(EnhancementMaterial);
        list.Add(EnhancementFortress);
        return list;
    }

    public bool IsBeach()
    {
        return isBeach;
    }

    public void SetAsBeach()
    {
        isBeach = true;
    }

    /// <summary>
    /// True only when the nation has at least one corps tied to this province and all of them have
    /// surrendered. Corps on the province are checked first. Only if there are none does it look at
    /// corps on neighbours whose OldPlace is this province. For example, two corps here with one
    /// not surrendered gives false, and no such corps anywhere also gives false.
    /// </summary>
    public bool AbandonedBy(Nation nation)
    {
        bool inNation = false;
        foreach (var corps in GetCorps())
        {
            if (corps.OwnedBy == nation)
            {
                inNation = true;
                if (!corps.Surrendered)
                {
                    return false;
                }
            }
        }

        if (!inNation)
        {
            foreach (var province in neighbours)
            {
                foreach (var corps in province.GetCorps())
                {
                    if (corps.OwnedBy == nation && corps.OldPlace == this)
                    {
                        inNation = true;
                        if (!corps.Surrendered)
                        {
                            return false;
                        }
                    }
                }
            }
        }

        return inNation;
    }

    /// <summary>
    /// A weighted sum of this province's value. For example, industry 2, civil structures 1,
    /// material production 0.5, fortress level 50 and manpower 30 give 2 + 1 + 0.5 + 0.5 + 3 = 7.
    /// </summary>
    public float GetNukeImportance()
    {
        float result = 0f;

        result += ResourceIndustry.Amount;
        result += ResourceCivilStructures.Amount;
        result += ResourceMaterial.ProductionPerRound;
        result += EnhancementFortress.Level / 100f;
        result += ResourceManpower.Amount / 10f;

        return result;
    }

    public Sprite GetSprite()
    {
        if (this.ScaleLevel == 1)
        {
            return this.StandardSpriteScale1;
        }
        else
        {
            return this.StandardSprite;
        }
    }

    /// <summary>
    /// For a land province, fills four parallel lists with one border segment for each pair of
    /// anchor points between this province and a differently owned neighbour. A scale-0 province
    /// has one anchor point and a scale-1 province has three. Each success appends exactly one
    /// entry to every list, which keeps them aligned.
    /// </summary>
    public void GetBorderPositions(out List<Vector2> positions, out List<Vector3> rotations, out List<Vector3> scales, out List<Color> colors)
    {
        positions = new List<Vector2>();
        rotations = new List<Vector3>();
        scales = new List<Vector3>();
        colors = new List<Color>();

        if (Terrain.Water == false)
        {
            foreach (var province in this.Neighbours)
            {
                if (province.OwnedBy != this.OwnedBy)
                {
                    Vector2[] provinceVectors = null;
                    Vector2[] neighbourVectors = null;

                    if (this.ScaleLevel == 0)
                    {
                        provinceVectors = new Vector2[] { transform.position };
                    }
                    if (this.ScaleLevel == 1)
                    {
                        provinceVectors = new Vector2[3];
                        provinceVectors[0] = transform.position + new Vector3(0f, 0.18f, 0f);
                        provinceVectors[1] = transform.position + new Vector3(0.25f, -0.18f, 0);
                        provinceVectors[2] = transform.position + new Vector3(-0.25f, -0.18f, 0f);
                    }

                    if (province.ScaleLevel == 0)
                    {
                        neighbourVectors = new Vector2[] { province.transform.position };
                    }
                    if (province.ScaleLevel == 1)
                    {
                        neighbourVectors = new Vector2[3];
                        neighbourVectors[0] = province.transform.position + new Vector3(0f, 0.18f, 0f);
                        neighbourVectors[1] = province.transform.position + new Vector3(0.25f, -0.18f, 0);
                        neighbourVectors[2] = province.transform.position + new Vector3(-0.25f, -0.18f, 0f);
                    }

                    if (provinceVectors != null && neighbourVectors != null)
                    {
                        foreach (var vectorProvince in provinceVectors)
                        {
                            foreach (var vectorNeighbour in neighbourVectors)
                            {
                                Vector2 position = Vector3.zero;
                                Vector3 rotation = Vector3.zero;
                                Vector3 scale = new Vector3(1f, 1.15f, 1f);

                                bool success = false;

                                // Only anchor pairs at most 0.5 apart get a segment, and the
                                // direction picks the offset and rotation. For example, a
                                // neighbour anchor at (+0.25, +0.4) is about 0.47 away, up and to
                                // the right, so it gets rotation 63 and offset (0.124, 0.176). A
                                // neighbour straight above or below, with equal x, matches no case
                                // and gets no segment.
                                if ((vectorNeighbour - vectorProvince).magnitude <= 0.5f)
                                {
                                    if (vectorNeighbour.x > vectorProvince.x && vectorNeighbour.y > vectorProvince.y)
                                    {
                                        rotation = new Vector3(0f, 0f, 63f);
                                        position = new Vector2(0.124f, 0.176f);
                                        success = true;
                                    }
                                    if (vectorNeighbour.x > vectorProvince.x && vectorNeighbour.y  < vectorProvince.y)
                                    {
                                        rotation = new Vector3(0f, 0f, -63f);
                                        position = new Vector2(0.124f, -0.176f);
                                        success = true;
                                    }
                                    if (vectorNeighbour.x < vectorProvince.x && vectorNeighbour.y < vectorProvince.y)
                                    {
                                        rotation = new Vector3(0f, 0f, 63f);
                                        position = new Vector2(-0.124f, -0.176f);
                                        success = true;
                                    }
                                    if (vectorNeighbour.x < vectorProvince.x && vectorNeighbour.y > vectorProvince.y)
                                    {
                                        rotation = new Vector3(0f, 0f, -63f);
                                        position = new Vector2(-0.124f, 0.176f);
                                        success = true;
                                    }
                                    if (vectorNeighbour.x > vectorProvince.x && Mathf.Approximately(vectorNeighbour.y, vectorProvince.y))
                                    {
                                        scale = new Vector3(1f, 1f, 1f);
                                        position = new Vector2(0.246f, 0f);
                                        rotation = Vector3.zero;
                                        success = true;
                                    }
                                    if (vectorNeighbour.x < vectorProvince.x && Mathf.Approximately(vectorNeighbour.y, vectorProvince.y))
                                    {
                                        scale = new Vector3(1f, 1f, 1f);
                                        position = new Vector2(-0.246f, 0f);
                                        rotation = Vector3.zero;
                                        success = true;
                                    }
                                }
                                if (success)
                                {
                                    // Borders with land neighbours are black. Borders facing water
                                    // use this province's owner colour at 66% brightness.
                                    if (!province.Terrain.Water)
                                    {
                                        colors.Add(Color.black);
                                    }
                                    else
                                    {
                                        Color colorN = OwnedBy.NationColor;
                                        colorN = new Color(colorN.r * 0.66f, colorN.g * 0.66f, colorN.b * 0.66f);
                                        colors.Add(colorN);
                                    }
                                    // Stored relative to the province centre, so on a scale-1
                                    // province the segment is attached to the anchor lobe it came
                                    // from.
                                    positions.Add(vectorProvince - (Vector2)transform.position + position);
                                    rotations.Add(rotation);
                                    scales.Add(scale);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes the UID, terrain name, position and optional owner and controller UIDs. Scale
    /// attributes are written only when ScaleLevel is above 0. Numbers use the invariant culture so
    /// that ParseFromXML reads them back the same on any locale. Neighbours, resources and
    /// enhancements become child elements.
    /// </summary>
    public XmlElement GetXMLElement(XmlDocument document)
    {
        XmlElement e = document.CreateElement("province");
        e.SetAttribute("uid", GetComponent<UIDContainer>().UID);
        e.SetAttribute("terrainType", Terrain.Name);
        if (controlledBy != null)
        {
            e.SetAttribute("controlledBy", controlledBy.GetComponent<UIDContainer>().UID);
        }
        if (ownedBy != null)
        {
            e.SetAttribute("ownedBy", ownedBy.GetComponent<UIDContainer>().UID);
        }
        e.SetAttribute("x", this.transform.position.x.ToString(CultureInfo.InvariantCulture));
        e.SetAttribute("y", this.transform.position.y.ToString(CultureInfo.InvariantCulture));
        e.SetAttribute("z", this.transform.position.z.ToString(CultureInfo.InvariantCulture));
        if (ScaleLevel > 0)
        {
            e.SetAttribute("scaleX", this.transform.localScale.x.ToString(CultureInfo.InvariantCulture));
            e.SetAttribute("scaleY", this.transform.localScale.y.ToString(CultureInfo.InvariantCulture));
            e.SetAttribute("scaleLevel", ScaleLevel.ToString());
        }

        XmlElement neigboursEl = document.CreateElement("neighbours");
        e.AppendChild(neigboursEl);
        foreach (Province province in Neighbours)
        {
            XmlElement el = document.CreateElement("nb");
            el.SetAttribute("uid", province.GetComponent<UIDContainer>().UID);
            neigboursEl.AppendChild(el);
        }

        XmlElement resourcesEl = document.CreateElement("resources");
        e.AppendChild(resourcesEl);
        foreach (Resource resource in AllResources)
        {
            resourcesEl.AppendChild(resource.GetXMLElement(document));
        }

        XmlElement enhancementsEl = document.CreateElement("enhancements");
        e.AppendChild(enhancementsEl);
        foreach (ProvinceEnhancement enhancement in GetEnhancements())
        {
            enhancementsEl.AppendChild(enhancement.GetXMLElement(document));
        }

        return e;
    }

    /// <summary>
    /// Restores a province saved by GetXMLElement: UID and position first, then the scale layout,
    /// terrain, controller and owner, and finally the resource and enhancement values. The
    /// resources and enhancements it fills must already exist, since they are created in Awake.
    /// </summary>
    public void ParseFromXML(XmlElement element)
    {
        GetComponent<UIDContainer>().UID = element.GetAttribute("uid");

        float x = float.Parse(element.GetAttribute("x"), CultureInfo.InvariantCulture);
        float y = float.Parse(element.GetAttribute("y"), CultureInfo.InvariantCulture);
        float z = float.Parse(element.GetAttribute("z"), CultureInfo.InvariantCulture);
        transform.position = new Vector3(x, y, z);
        // Scale is applied only when all three attributes are present, otherwise the prefab's
        // scale and sprite stay.
        if (element.HasAttribute("scaleLevel") && element.HasAttribute("scaleX") && element.HasAttribute("scaleY"))
        {
            int scaleLevel = int.Parse(element.GetAttribute("scaleLevel"));
            float scaleX = float.Parse(element.GetAttribute("scaleX"), CultureInfo.InvariantCulture);
            float scaleY = float.Parse(element.GetAttribute("scaleY"), CultureInfo.InvariantCulture);
            this.ScaleLevel = scaleLevel;
            transform.localScale = new Vector3(scaleX, scaleY, 1f);
            SpriteRenderer.sprite = GetSprite();
            // A scale-1 province replaces its polygon collider with three circles whose offsets
            // roughly follow the three anchor points used in GetBorderPositions.
            if (ScaleLevel == 1)
            {
                GetComponent<SpriteRenderer>().sortingOrder = 0;
                Destroy(gameObject.GetComponent<PolygonCollider2D>());
                CircleCollider2D topCollider = gameObject.AddComponent<CircleCollider2D>();
                CircleCollider2D leftCollider = gameObject.AddComponent<CircleCollider2D>();
                CircleCollider2D rightCollider = gameObject.AddComponent<CircleCollider2D>();
                topCollider.offset = new Vector2(0f, 0.15f);
                topCollider.radius = 0.25f;
                leftCollider.offset = new Vector2(-0.25f, -0.18f);
                leftCollider.radius = 0.26f;
                rightCollider.offset = new Vector2(0.25f, -0.18f);
                rightCollider.radius = 0.26f;
            }
        }

        // The saved name is compared with each terrain prefab's Name; a name matching none of the
        // five creates no terrain.
        string terrainTypeStr = element.GetAttribute("terrainType");
        // Set TerrainType
        if (terrainTypeStr == WorldGenerator.Instance.TerrainWaterPrefab.GetComponent<TerrainType>().Name)
        {
            WorldGenerator.Instance.CreateTerrainType(WorldGenerator.Instance.TerrainWaterPrefab, this);
        }

        if (terrainTypeStr == WorldGenerator.Instance.TerrainDesertPrefab.GetComponent<TerrainType>().Name)
        {
            WorldGenerator.Instance.CreateTerrainType(WorldGenerator.Instance.TerrainDesertPrefab, this);
        }

        if (terrainTypeStr == WorldGenerator.Instance.TerrainForestPrefab.GetComponent<TerrainType>().Name)
        {
            WorldGenerator.Instance.CreateTerrainType(WorldGenerator.Instance.TerrainForestPrefab, this);
        }

        if (terrainTypeStr == WorldGenerator.Instance.TerrainMountainsPrefab.GetComponent<TerrainType>().Name)
        {
            WorldGenerator.Instance.CreateTerrainType(WorldGenerator.Instance.TerrainMountainsPrefab, this);
        }

        if (terrainTypeStr == WorldGenerator.Instance.TerrainPlanePrefab.GetComponent<TerrainType>().Name)
        {
            WorldGenerator.Instance.CreateTerrainType(WorldGenerator.Instance.TerrainPlanePrefab, this);
        }

        // The controller is set before the owner, both through WorldController so its own
        // bookkeeping sees the change.
        Nation cB = WorldController.Instance.GetNationByUID(element.GetAttribute("controlledBy"));        
        WorldController.Instance.SetProvinceController(this, cB, true);

        Nation oB = WorldController.Instance.GetNationByUID(element.GetAttribute("ownedBy"));
        WorldController.Instance.SetProvinceOwner(this, oB, true);

        // Each saved resource element is matched to the existing resource whose ResourceName
        // equals the element name with underscores turned into spaces. Elements with no match are
        // skipped.
        XmlNodeList xmlResources = (element.GetElementsByTagName("resources"))[0].ChildNodes;
        foreach (XmlElement el in xmlResources)
        {
            foreach (Resource r in AllResources)
            {
                if (el.Name.Replace('_',' ') == r.ResourceName)
                {
                    r.ParseFromXML(el);
                    break;
                }
            }
        }
        // Enhancements are matched the same way, on Title.
        XmlNodeList xmlEnhancements = (element.GetElementsByTagName("enhancements"))[0].ChildNodes;
        foreach (XmlElement el in xmlEnhancements)
        {
            foreach (ProvinceEnhancement r in GetEnhancements())
            {
                if (r.Title == el.Name.Replace('_', ' '))
                {
                    r.ParseFromXML(el);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Neighbours is a HashSet, so a UID listed twice adds the province only once.
    /// </summary>
    public void ParseNeighbours(XmlElement element)
    {
        foreach (XmlElement el in (element.GetElementsByTagName("neighbours"))[0].ChildNodes)
        {
            Neighbours.Add(WorldController.Instance.GetProvinceByUID(el.GetAttribute("uid")));
        }
    }
}
