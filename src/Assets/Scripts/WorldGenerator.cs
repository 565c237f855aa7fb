/*
 * Builds a hex-offset province map in stages. It lays out provinces on a grid with a two-cell
 * water border, links each one to its neighbours, adds wraparound links between opposite edges and
 * grows terrain regions. It then assigns terrain-dependent resources, grows nations outward from
 * random seeds, gives nations random aims and hands every remaining land province to a nation.
 * Each stage reads and writes the province and nation collections of the WorldController, so
 * GenerateWorld must keep its order: resources need terrain, nations need terrain and neighbours,
 * start stocks need ownership, and ocean detection needs the saved water list. Grid coordinates
 * live only in transform positions (0.5 per column, 0.36 per row, odd rows shifted 0.25), which
 * DetectProvinceNeighbours decodes again. CompressMap is a separate pass that merges triangles of
 * three same-owner base provinces into one larger province.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class WorldGenerator : MonoBehaviour
{
    /// <summary>
    /// Each terrain prefab must carry a TerrainType component: CreateTerrainType and CreateTerrain
    /// read it after instantiating, and CreateTerrain compares province terrain against the
    /// prefab's TerrainType Name.
    /// </summary>
    public GameObject TerrainDesertPrefab;
    public GameObject TerrainForestPrefab;
    public GameObject TerrainMountainsPrefab;
    public GameObject TerrainPlanePrefab;
    public GameObject TerrainWaterPrefab;

    public GameObject ResourceMetalPrefab;
    public GameObject ResourceOilPrefab;
    public GameObject ResourceMaterialPrefab;
    public GameObject ResourceIndustryPrefab;
    public GameObject ResourceCSPrefab;
    public GameObject ResourceManpowerPrefab;

    /// <summary>
    /// Both containers are replaced in Awake by new child objects, so any value assigned in the
    /// Inspector is overwritten.
    /// </summary>
    public GameObject ContainerProvinces;
    public GameObject ContainerNations;

    public Sprite ProvinceScale1;
    public Sprite ProvinceScale1Ripped;

    /// <summary>
    /// Region counts are fractions of the total province count. GenerateWorld multiplies by
    /// width*height and truncates, so 0.02 on a 40×30 map gives 24 water regions. The Size_Min and
    /// Size_Max values are truncated to int and bound the growth steps per region in CreateTerrain.
    /// </summary>
    public float Amount_Of_Waters;
    public float Size_Min_Waters;
    public float Size_Max_Waters;
    public float Amount_Of_Forests;
    public float Size_Min_Forests;
    public float Size_Max_Forests;
    public float Amount_Of_Deserts;
    public float Size_Min_Deserts;
    public float Size_Max_Deserts;
    public float Amount_Of_Mountains;
    public float Size_Min_Mountains;
    public float Size_Max_Mountains;

    /// <summary>
    /// Per-province probabilities, each tested as UnityEngine.Random.Range(0f, 1f) &lt;= chance, so
    /// a value of 1 always triggers. Oil uses a separate chance for desert and for plane provinces.
    /// </summary>
    public float Chance_Province_Metal;
    public float Chance_Province_Oil;
    public float Chance_Province_Oil_Plane;
    public float Chance_Province_Material;
    public float Chance_Province_Industry;
    public float Chance_Province_CS;

    WorldController worldController;
    /// <summary>
    /// Set in Awake; if several generators exist, the last one to wake is kept.
    /// </summary>
    public static WorldGenerator Instance;

    /// <summary>
    /// Number of grid cells including the water border; it is set at the start of GenerateWorld and
    /// is the base for the terrain region counts.
    /// </summary>
    int provincesCount;

    /// <summary>
    /// Needs a WorldController on the same GameObject, because every generation step goes through
    /// the cached reference.
    /// </summary>
    public void Awake()
    {
        Instance = this;
        worldController = GetComponent<WorldController>();

        ContainerNations = new GameObject("Nations");
        ContainerNations.transform.SetParent(transform);
        ContainerProvinces = new GameObject("Provinces");
        ContainerProvinces.transform.SetParent(transform);
    }

    /// <summary>
    /// Runs the whole generation once. Terrain types are applied in the order water, forest,
    /// mountains, desert. Each CreateTerrain call seeds only on provinces that are still plane, but
    /// its growth can overwrite earlier land types. At least one nation must exist by the end,
    /// because the pathfinder is initialised with Nations[0].
    /// </summary>
    public void GenerateWorld(int width, int height, int amountNations)
    {
        provincesCount = width * height;
        CreateProvinces(width, height);
        worldController.WorldEffect = true;
        // Wraparound links are added here, before any terrain exists, so terrain growth and nation
        // growth can spread across the map edges.
        DetectProvinceNeighbours(true);

        CreateTerrain(TerrainWaterPrefab, (int)(Amount_Of_Waters * provincesCount), (int)Size_Min_Waters, (int)Size_Max_Waters);
        CreateTerrain(TerrainForestPrefab, (int)(Amount_Of_Forests * provincesCount), (int)Size_Min_Forests, (int)Size_Max_Forests);
        CreateTerrain(TerrainMountainsPrefab, (int)(Amount_Of_Mountains * provincesCount), (int)Size_Min_Mountains, (int)Size_Max_Mountains);
        CreateTerrain(TerrainDesertPrefab, (int)(Amount_Of_Deserts * provincesCount), (int)Size_Min_Deserts, (int)Size_Max_Deserts);

        // Resources are rolled after all terrain is placed, because each resource type depends on
        // the final terrain flags.
        CreateAllResources();

        CreateNations(amountNations);
        CreateGlobalAims();

        // Runs after nation growth, so that land which no nation reached still gets an owner
        // before start stocks are computed from owned provinces.
        BindEmptyProvinces();
        DistributeStartRessources();
        DetectBeaches();
        // The water list has to be filled before DetectWholeWaters, which iterates only over that
        // list.
        SaveWaterProvinces();
        DetectWholeWaters();

        Pathfinder.InitializeMap(WorldController.Instance.Nations[0], true, false, false, false);
    }

    public void CreateAllResources()
    {
        CreateRessources();
    }

    /// <summary>
    /// Runs in two passes. The first pass guarantees each nation some material production. The
    /// second pass then re-reads national production, so the stocks it grants already include any
    /// guaranteed material.
    /// </summary>
    public void DistributeStartRessources()
    {
        //provide all nations with at least one material income
        foreach (Nation n in worldController.Nations)
        {
            n.UpdateNationalResources();
            // If a nation's provinces produce no material, one random owned province gets
            // production 1. Its enhancement level is set to match, and its icons are refreshed.
            if (n.ResourceMaterial.GetComponent<Resource>().ProductionPerRound == 0)
            {
                List<Province> provs = new List<Province>(worldController.GetOwnedProvinces_Internal(n));
                Province rndProvince = provs[UnityEngine.Random.Range(0, provs.Count)];
                rndProvince.ResourceMaterial.ProductionPerRound = 1;
                rndProvince.ResourceMaterial.GetComponent<ProvinceEnhancement>().Level = (byte)rndProvince.ResourceMaterial.ProductionPerRound;
                rndProvince.UpdateIcons();
            }
        }

        foreach (Nation n in WorldController.Instance.Nations)
        {
            WorldSettings w = WorldSettings.Instance;
            int country_provinces = WorldController.Instance.CountOwnedProvinces(n);

            n.UpdateNationalResources();
            // The start stock is production times the per-income setting, clamped to 5–100. For
            // example, metal production 3 with StartMetalPerIncome 10 gives 30, and production 0
            // still gives 5.
            n.IncreaseResource(n.ResourceMetal, Mathf.Clamp(n.ResourceMetal.GetComponent<Resource>().ProductionPerRound * w.StartMetalPerIncome, 5, 100));
            n.IncreaseResource(n.ResourceOil, Mathf.Clamp(n.ResourceOil.GetComponent<Resource>().ProductionPerRound * w.StartOilPerIncome, 5, 100));
            n.IncreaseResource(n.ResourceMaterial, Mathf.Clamp(n.ResourceMaterial.GetComponent<Resource>().ProductionPerRound * w.StartMaterialPerIncome, 5, 100));
            // Money is based on province count instead of production. For example, 25 provinces ×
            // 5 gives 125, which is clamped to 100.
            n.IncreaseResource(n.ResourceMoney, Mathf.Clamp(country_provinces * WorldSettings.Instance.StartMoneyPerProvince, 5f, 100f));
        }
    }

    /// <summary>
    /// Creates w×h provinces row by row. Each one is placed by the offset-row formula that
    /// DetectProvinceNeighbours later inverts.
    /// </summary>
    void CreateProvinces(int w, int h)
    {
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                Province p = worldController.CreateProvince();
                // Odd rows are shifted half a column (0.25) to form the hex layout. For example,
                // x=2, y=3 gives position (1.25, 1.08).
                p.transform.position = new Vector2(x * 0.5f + y % 2 * 0.25f, y * 0.36f);

                // The two outermost rows and columns on every side become water. A corner cell
                // passes both tests, and the second call replaces the terrain from the first.
                if (y < 2 || y > h - 3)
                    CreateTerrainType(TerrainWaterPrefab, p);

                if (x < 2 || x > w - 3)
                    CreateTerrainType(TerrainWaterPrefab, p);

                p.SetColor(1, 1, 1);
            }
        }
    }

    /// <summary>
    /// Rebuilds the grid from positions and then links each base-scale province to up to six hex
    /// neighbours. With worldEffect set, it also links the first and last province of each row and
    /// of each column to each other.
    /// </summary>
    public void DetectProvinceNeighbours(bool worldEffect = false)
    {
        // Array cells start as null, so any slot not filled by a base-scale province is treated as
        // missing by every bounds-and-null check below.
        Province[,] collection = new Province[worldController.Width, worldController.Height];

        for (int y = 0; y < worldController.Height; y++)
        {
            for (int x = 0; x < worldController.Width; x++)
            {
                collection[x, y] = null;
            }
        }

        foreach (Province p in worldController.Provinces)
        {
            if (p.ScaleLevel == 0)
            {
                // Inverts the layout formula. For example, position (1.75, 0.36) gives y =
                // round(0.36/0.36) = 1, then x = round((1.75 − 0.25)/0.5) = 3. Provinces above
                // scale 0 are skipped, since merged provinces sit off this grid.
                int y = Mathf.RoundToInt(p.transform.position.y / 0.36f);
                int x = Mathf.RoundToInt((p.transform.position.x - (y % 2 * 0.25f)) / 0.5f);
                collection[x, y] = p;
            }
        }

        for (int y = 0; y < worldController.Height; y++)
        {
            for (int x = 0; x < worldController.Width; x++)
            {
                Province cur = collection[x, y];

                if (cur != null)
                {
                    // Odd rows are shifted right, so an even row's diagonal neighbours are at x
                    // and x−1 in the rows above and below, and an odd row's are at x+1 and x.
                    // midRow holds that +0/+1 offset for the right-hand diagonals.
                    int midRow = 0;
                    if (y % 2 == 0)
                        midRow = 0;
                    else
                        midRow = 1;

                    //direct neighbours
                    if (x + midRow >= 0 && x + midRow < worldController.Width && y + 1 >= 0 && y + 1 < worldController.Height && (collection[x + midRow, y + 1] != null))
                        cur.Neighbours.Add(collection[x + midRow, y + 1]);

                    if (x + 1 >= 0 && x + 1 < worldController.Width && (collection[x + 1, y] != null))
                        cur.Neighbours.Add(collection[x + 1, y]);

                    if (x + midRow >= 0 && x + midRow < worldController.Width && y - 1 >= 0 && y - 1 < worldController.Height && (collection[x + midRow, y - 1] != null))
                        cur.Neighbours.Add(collection[x + midRow, y - 1]);

                    // Here midRow flips to the offset for the left-hand diagonals: 1 on even rows
                    // (x−1) and 0 on odd rows (x).
                    if (y % 2 == 0)
                        midRow = 1;
                    else
                        midRow = 0;

                    if (x - midRow >= 0 && x - midRow < worldController.Width && y - 1 >= 0 && y - 1 < worldController.Height && (collection[x - midRow, y - 1] != null))
                        cur.Neighbours.Add(collection[x - midRow, y - 1]);

                    if (x - 1 >= 0 && x - 1 < worldController.Width && (collection[x - 1, y] != null))
                        cur.Neighbours.Add(collection[x - 1, y]);

                    if (x - midRow >= 0 && x - midRow < worldController.Width && y + 1 >= 0 && y + 1 < worldController.Height && (collection[x - midRow, y + 1] != null))
                        cur.Neighbours.Add(collection[x - midRow, y + 1]);
                }
            }
        }

        // The edge links go in both directions with Contains checks, so neither end gets the same
        // partner added twice by this pass. A row or column holding a single province is skipped
        // because both ends are the same.
        if (worldEffect)
        {
            //all rows X to worldeffect
            for (int y = 0; y < worldController.Height; y++)
            {
                Province leftMost = null;
                Province rightMost = null;
                for (int x = 0; x < worldController.Width; x++)
                {
                    if (collection[x, y] != null)
                    {
                        leftMost = collection[x, y];
                        break;
                    }
                }

                for (int x = worldController.Width - 1; x > 0; x--)
                {
                    if (collection[x, y] != null)
                    {
                        rightMost = collection[x, y];
                        break;
                    }
                }

                if (leftMost != null && rightMost != null && leftMost != rightMost)
                {
                    if (!leftMost.Neighbours.Contains(rightMost))
                        leftMost.Neighbours.Add(rightMost);
                    if (!rightMost.Neighbours.Contains(leftMost))
                        rightMost.Neighbours.Add(leftMost);
                }
            }

            //all rows Y to worldeffect
            for (int x = 0; x < worldController.Width; x++)
            {
                // The column pass pairs the lowest-index and highest-index provinces in each
                // column, named downMost and upMost.
                Province upMost = null;
                Province downMost = null;
                for (int y = 0; y < worldController.Height; y++)
                {
                    if (collection[x, y] != null)
                    {
                        downMost = collection[x, y];
                        break;
                    }
                }

                for (int y = worldController.Height - 1; y > 0; y--)
                {
                    if (collection[x, y] != null)
                    {
                        upMost = collection[x, y];
                        break;
                    }
                }

                if (upMost != null && downMost != null && upMost != downMost)
                {
                    if (!upMost.Neighbours.Contains(downMost))
                        upMost.Neighbours.Add(downMost);
                    if (!downMost.Neighbours.Contains(upMost))
                        downMost.Neighbours.Add(upMost);
                }
            }
        }
    }

    /// <summary>
    /// Seeds the nations one after another and grows each fully before the next is created, so
    /// earlier nations claim land first. Later seeds are drawn only from land no nation has taken
    /// yet.
    /// </summary>
    void CreateNations(int amountNations)
    {
        // The pool holds only land provinces. Once it is empty, the remaining nations in the count
        // are not created at all.
        List<Province> provinces = new List<Province>();
        foreach (Province p in worldController.Provinces)
        {
            if (!p.Terrain.Water)
                provinces.Add(p);
        }
        int landProvincesCount = provinces.Count;

        for (int i = 0; i < amountNations; i++)
        {
            if (provinces.Count > 0)
            {
                Nation n = worldController.CreateNation();
                n.SetColor(UnityEngine.Random.Range(0.15f, 0.95f), UnityEngine.Random.Range(0.15f, 0.95f), UnityEngine.Random.Range(0.15f, 0.95f));

                // The seed is removed from the pool so that no later nation can start on it.
                // Provinces added during growth are removed the same way.
                Province startingProvince = provinces[UnityEngine.Random.Range(0, provinces.Count)];
                worldController.SetProvinceOwner(startingProvince, n, true);
                worldController.SetProvinceController(startingProvince, n, true);
                provinces.Remove(startingProvince);

                // Each nation's target size is the land count divided by the nation count, using
                // integer division. For example, 600 land provinces and 8 nations give 75, so up
                // to 74 growth steps after the seed.
                int nationStartingProvinces = landProvincesCount / amountNations;
                if (nationStartingProvinces > 1)
                {
                    int amountProvinces = UnityEngine.Random.Range(Convert.ToInt32(nationStartingProvinces * 0.25f), nationStartingProvinces) - 1;
                    amountProvinces = nationStartingProvinces - 1;

                    for (int j = 0; j < amountProvinces; j++)
                    {
                        // The frontier list holds owned provinces that touch free land. An owned
                        // province is added once per free neighbour, so provinces with more open
                        // borders are picked more often.
                        List<Province> ownedDirectProvinces = new List<Province>();
                        foreach (Province ownedProvince in worldController.GetOwnedProvinces_Internal(n))
                        {
                            foreach (Province cur in ownedProvince.Neighbours)
                            {
                                if (cur.ControlledBy == null && cur.OwnedBy == null && cur.Terrain.Name != "Water")
                                {
                                    ownedDirectProvinces.Add(ownedProvince);
                                }
                            }
                        }

                        if (ownedDirectProvinces.Count > 0)
                        {
                            // Each step adds at most one province. A nation that is surrounded by
                            // water or by other nations simply stops growing, and its remaining
                            // steps pass without effect.
                            Province rndOwned = ownedDirectProvinces[UnityEngine.Random.Range(0, ownedDirectProvinces.Count)];

                            List<Province> thirdNeighbours = new List<Province>();
                            foreach (Province neighbour in rndOwned.Neighbours)
                            {
                                if (neighbour.ControlledBy == null && neighbour.OwnedBy == null && neighbour.Terrain.Name != "Water")
                                {
                                    thirdNeighbours.Add(neighbour);
                                }
                            }

                            if (thirdNeighbours.Count > 0)
                            {
                                Province thirdStageProvince = thirdNeighbours[UnityEngine.Random.Range(0, thirdNeighbours.Count)];
                                worldController.SetProvinceOwner(thirdStageProvince, n, true);
                                worldController.SetProvinceController(thirdStageProvince, n, true);
                                provinces.Remove(thirdStageProvince);
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Assigns the unowned land provinces to a neighbouring or the nearest nation
    /// </summary>
    void BindEmptyProvinces()
    {
        // First phase: a flood fill in waves. Each pass collects every unowned land province that
        // touches an owned land province, then gives each one to a random owner among its
        // neighbours. The loop ends once a pass finds no candidates.
        while (true)
        {
            List<Province> candidates = new List<Province>();
            foreach (Province p in worldController.Provinces)
            {
                if (p.ControlledBy == null && p.OwnedBy == null && !p.Terrain.Water)
                {
                    foreach (Province n in p.Neighbours)
                    {
                        if (n.ControlledBy != null && n.OwnedBy != null && !n.Terrain.Water)
                        {
                            candidates.Add(p);
                            break;
                        }
                    }
                }
            }

            if (candidates.Count == 0)
                break;

            // Candidates are assigned in list order, and owners are read at that moment. A
            // candidate visited later in the same pass can therefore also pick an owner from a
            // neighbour assigned earlier in the pass.
            foreach (Province p in candidates)
            {
                List<Nation> owners = new List<Nation>();
                foreach (Province n in p.Neighbours)
                {
                    if (n.ControlledBy != null && n.OwnedBy != null && n.Terrain.Name != "Water")
                    {
                        if (!owners.Contains(n.OwnedBy))
                            owners.Add(n.OwnedBy);
                    }
                }

                Nation chose = owners[UnityEngine.Random.Range(0, owners.Count)];
                worldController.SetProvinceOwner(p, chose, true);
                worldController.SetProvinceController(p, chose, true);
            }
        }

        // Second phase: land that no owned province touches, such as islands, takes the owner of
        // an owned province within a search radius that grows in steps of 0.5. The search runs up
        // to Width*0.5 steps, so a width of 40 allows radii up to 9.5.
        foreach (Province p in worldController.Provinces)
        {
            if (p.OwnedBy == null && !p.Terrain.Water)
            {
                Vector3 pos = p.transform.position;

                bool done = false;
                for (int i = 0; i < worldController.Width * 0.5f; i++)
                {
                    float dis = i * 0.5f;
                    foreach (Province check in worldController.Provinces)
                    {
                        if (check != p && check.OwnedBy != null)
                        {
                            // The first owned province in collection order that falls within the
                            // current radius wins. Within one step this need not be the closest
                            // one. A province with no owner in range stays unowned.
                            if ((check.transform.position - pos).magnitude <= dis)
                            {
                                worldController.SetProvinceOwner(p, check.OwnedBy, true);
                                worldController.SetProvinceController(p, check.OwnedBy, true);
                                done = true;
                                break;
                            }
                        }
                    }

                    if (done)
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Replaces a province's terrain with a new instance of the prefab, parented under the
    /// province. The old terrain object is destroyed first.
    /// </summary>
    public void CreateTerrainType(GameObject terrainPrefab, Province target)
    {
        if (target.Terrain != null && target.Terrain.gameObject != null)
        {
            MonoBehaviour.Destroy(target.Terrain.gameObject);
        }

        GameObject go = MonoBehaviour.Instantiate(terrainPrefab);
        go.transform.SetParent(target.transform);
        // The Terrain reference is switched at once, so later checks in the same frame already see
        // the new type even though Unity destroys the old object only at the end of the frame.
        target.Terrain = go.GetComponent<TerrainType>();
    }

    /// <summary>
    /// Creates terrain regions starting at random plane provinces
    /// </summary>
    public void CreateTerrain(GameObject terrainPrefab, int amount, int minSize, int maxSize)
    {
        // Region seeds may only be provinces that are plane at the start of this call. Provinces
        // grown into are taken out of this list, so a later region cannot seed on them.
        List<Province> candidates = new List<Province>();
        foreach (Province p in worldController.Provinces)
        {
            if (p.Terrain.Plane)
                candidates.Add(p);
        }

        for (int i = 0; i < amount; i++)
        {
            if (candidates.Count > 0)
            {
                List<Province> currentTerrain = new List<Province>();
                Province startingPos = candidates[UnityEngine.Random.Range(0, candidates.Count)];
                CreateTerrainType(terrainPrefab, startingPos);
                startingPos.SetColor(1, 1, 1);

                currentTerrain.Add(startingPos);
                candidates.Remove(startingPos);

                if (maxSize > 1)
                {
                    // The integer Random.Range excludes its maximum, so the region gets between
                    // minSize−1 and maxSize−1 growth steps. For example, min 3 and max 6 give 2–5
                    // steps, or 3–6 provinces in total, counting the seed, if every step succeeds.
                    // With maxSize 1 or less, a region stays a single province.
                    int newtarget = UnityEngine.Random.Range(minSize - 1, maxSize);

                    for (int j = 0; j < newtarget; j++)
                    {
                        // Region members are weighted by how many of their neighbours have a
                        // different terrain, so members on a long border are picked more often.
                        List<Province> terrainCandidates = new List<Province>();
                        foreach (Province pro in currentTerrain)
                        {
                            foreach (Province n in pro.Neighbours)
                            {
                                if (n.Terrain.Name != terrainPrefab.GetComponent<TerrainType>().Name)
                                {
                                    terrainCandidates.Add(pro);
                                }
                            }
                        }

                        if (terrainCandidates.Count > 0)
                        {
                            Province province = terrainCandidates[UnityEngine.Random.Range(0, terrainCandidates.Count)];

                            List<Province> finalCandidates = new List<Province>();
                            foreach (Province pro in province.Neighbours)
                            {
                                // The new province must be land of a different type. Water regions
                                // therefore grow only into land, and land regions never overwrite
                                // water. If the chosen member has no such neighbour, that growth
                                // step is lost.
                                if (pro.Terrain.Name != terrainPrefab.GetComponent<TerrainType>().Name && !pro.Terrain.Water)
                                {
                                    finalCandidates.Add(pro);
                                }
                            }

                            if (finalCandidates.Count > 0)
                            {
                                Province finalSelect = finalCandidates[UnityEngine.Random.Range(0, finalCandidates.Count)];
                                Destroy(finalSelect.Terrain.gameObject);
                                GameObject go = MonoBehaviour.Instantiate(terrainPrefab);
                                finalSelect.Terrain = go.GetComponent<TerrainType>();
                                finalSelect.Terrain.gameObject.transform.SetParent(finalSelect.transform);

                                finalSelect.SetColor(1, 1, 1);

                                currentTerrain.Add(finalSelect);
                                candidates.Remove(finalSelect);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rolls resources for each province from its terrain, so it has to run after all terrain is
    /// placed. Each check uses its own random draw.
    /// </summary>
    void CreateRessources()
    {
        foreach (Province p in worldController.Provinces)
        {
            if (p.Terrain.Mountains && UnityEngine.Random.Range(0f, 1f) <= Chance_Province_Metal)
            {
                // The float Range includes both ends, so metal and oil production can be any value
                // from 1 to 5.
                p.ResourceMetal.ProductionPerRound = UnityEngine.Random.Range(1f, 5f);
            }

            if ((p.Terrain.Desert && UnityEngine.Random.Range(0f, 1f) <= Chance_Province_Oil))
            {
                p.ResourceOil.ProductionPerRound = UnityEngine.Random.Range(1f, 5f);
            }

            if ((p.Terrain.Plane && UnityEngine.Random.Range(0f, 1f) <= Chance_Province_Oil_Plane))
            {
                p.ResourceOil.ProductionPerRound = UnityEngine.Random.Range(1f, 5f);
            }

            //CS
            if (!p.Terrain.Water && UnityEngine.Random.Range(0f, 1f) <= Chance_Province_CS)
            {
                p.ResourceCivilStructures.Amount = 1;
                p.ResourceCivilStructures.GetComponent<ProvinceEnhancement>().Level = (byte)p.ResourceCivilStructures.Amount;
            }

            //Bonus Ressources
            if (!p.Terrain.Water && !p.Terrain.Desert)
            {
                if (UnityEngine.Random.Range(0f, 1f) <= Chance_Province_Material)
                {
                    // The integer Range excludes its maximum: material production is 1 or 2 and
                    // industry is 1–3. The enhancement level is kept equal to the rolled value.
                    p.ResourceMaterial.ProductionPerRound = UnityEngine.Random.Range(1, 3);
                    p.ResourceMaterial.GetComponent<ProvinceEnhancement>().Level = (byte)p.ResourceMaterial.ProductionPerRound;
                }

                if (UnityEngine.Random.Range(0f, 1f) <= Chance_Province_Industry)
                {
                    p.ResourceIndustry.Amount = UnityEngine.Random.Range(1, 4);
                    p.ResourceIndustry.GetComponent<ProvinceEnhancement>().Level = (byte)p.ResourceIndustry.Amount;
                }
            }

            if (!p.Terrain.Water)
            {
                // Manpower depends on the civil structures rolled just above. For example, 1 CS
                // with ManpowerRatePerCS 0.5 and ManpowerRatePerProvince 1 gives an amount of 3
                // and production of 1.5.
                p.ResourceManpower.Amount = p.ResourceCivilStructures.Amount + 2;
                p.ResourceManpower.ProductionPerRound = ((WorldSettings.Instance.ManpowerRatePerCS * p.ResourceCivilStructures.Amount) + WorldSettings.Instance.ManpowerRatePerProvince);
            }

            p.UpdateIcons();
        }
    }

    /// <summary>
    /// Gives each nation not flagged with WorldGenerator_IgnoreAims a random set of aim components.
    /// </summary>
    public void CreateGlobalAims()
    {
        foreach (Nation n in WorldController.Instance.Nations)
        {
            if (!n.WorldGenerator_IgnoreAims)
            {
                // Range(1, 5) yields 1–4, and 4 matches no case. Domination, police, neutral and
                // no primary aim each have a one-in-four chance.
                switch (UnityEngine.Random.Range(1, 5))
                {
                    case 1:
                        {
                            n.gameObject.AddComponent<AimWorldDomination>();
                            break;
                        }
                    case 2:
                        {
                            n.gameObject.AddComponent<AimWorldPolice>();
                            break;
                        }
                    case 3:
                        {
                            n.gameObject.AddComponent<AimNeutralState>();
                            break;
                        }
                }

                // Range(1, 4) yields 1–3, so high tech, low tech or neither each have a
                // one-in-three chance.
                switch (UnityEngine.Random.Range(1, 4))
                {
                    case 1:
                        {
                            n.gameObject.AddComponent<AimHighTechState>();
                            break;
                        }
                    case 2:
                        {
                            n.gameObject.AddComponent<AimLowTechState>();
                            break;
                        }
                }

                // An alliance aim can only come with a non-neutral primary aim, at a one-in-two
                // chance. Economy and military aims are rolled independently at one in two each.
                if (n.GetComponent<AimNeutralState>() == null)
                {
                    if (UnityEngine.Random.Range(1, 3) == 2)
                    {
                        n.gameObject.AddComponent<AimAlliedState>();
                    }
                }

                if (UnityEngine.Random.Range(1, 3) == 2)
                {
                    n.gameObject.AddComponent<AimEconomyPower>();
                }

                if (UnityEngine.Random.Range(1, 3) == 2)
                {
                    n.gameObject.AddComponent<AimMilitaryPower>();
                }
            }
        }
    }

    /// <summary>
    /// Marks every land province that has at least one water neighbour, which includes neighbours
    /// linked across the map edges.
    /// </summary>
    public void DetectBeaches()
    {
        foreach (var p in WorldController.Instance.Provinces)
        {
            if (!p.Terrain.Water)
            {
                foreach (var n in p.Neighbours)
                {
                    if (n.Terrain.Water)
                    {
                        p.SetAsBeach();
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies every water province into the controller's water list, which DetectWholeWaters then
    /// walks.
    /// </summary>
    public void SaveWaterProvinces()
    {
        foreach (Province p in WorldController.Instance.Provinces)
        {
            if (p.Terrain.Water)
            {
                worldController.GetAllWaters_Internal().Add(p);
            }
        }
    }

    /// <summary>
    /// Each water province not yet reached starts a new Ocean. DetectOcean fills ConnectedOceans
    /// for every province it reaches, so each connected body of water creates exactly one Ocean.
    /// </summary>
    public void DetectWholeWaters()
    {
        foreach (Province p in worldController.GetAllWaters_Internal())
        {
            if (p.ConnectedOceans == null)
            {
                Ocean o = new Ocean();
                WorldController.Instance.Oceans.Add(o);

                DetectOcean(p, new HashSet<Province>(), o);
            }
        }
    }

    /// <summary>
    /// A depth-first flood fill that spreads only through water. A land neighbour is tagged with
    /// the ocean but does not spread it further, so a coastal province can collect several oceans
    /// in its ConnectedOceans set.
    /// </summary>
    void DetectOcean(Province start, HashSet<Province> alreadyChecked, Ocean ocean)
    {
        if (start.ConnectedOceans == null)
        {
            start.ConnectedOceans = new HashSet<Ocean>();
        }

        start.ConnectedOceans.Add(ocean);
        alreadyChecked.Add(start);

        if (start.Terrain.Water)
        {
            foreach (var n in start.Neighbours)
            {
                if (!alreadyChecked.Contains(n))
                {
                    DetectOcean(n, alreadyChecked, ocean);
                }
            }
        }
    }

    /// <summary>
    /// Merges triangles of three base provinces that share an owner into one province of scale
    /// level 1. All merged-away provinces are deleted together at the end.
    /// </summary>
    public void CompressMap(IEnumerable<Province> provinces, int maxCompressLevel)
    {
        HashSet<Province> all = new HashSet<Province>(provinces);
        HashSet<Province> currentlyDestroyed = new HashSet<Province>();
        HashSet<Province> combining = new HashSet<Province>();
        List<Province> probableNeighbours = new List<Province>();

        foreach (Province one in all)
        {
            if (one.ScaleLevel == 0 && one.gameObject != null)
            {
                //check: up //down //not destroyed //And are in Selection //Not merged before

                if (!currentlyDestroyed.Contains(one))
                {
                    Province up = null;
                    Province down = null;

                    // Looks for two neighbours in the selection that are unmerged, at scale 0 and
                    // have the same owner as this province: one with greater x and lower y (up),
                    // and one with smaller x and lower y (down). A province with both forms a
                    // triangle with them.
                    foreach (var node in one.Neighbours)
                    {
                        if (!currentlyDestroyed.Contains(node) && node.ScaleLevel == 0)
                        {
                            if (node.OwnedBy == one.OwnedBy && node != one && all.Contains(node))
                            {
                                // Direct hex neighbours are 0.5 apart in the same row and about
                                // 0.44 apart diagonally (from offsets 0.25 and 0.36). Wraparound
                                // partners on the far edge fail this distance test and are never
                                // merged.
                                if ((node.transform.position - one.transform.position).magnitude <= 0.5f)
                                {
                                    if (node.transform.position.x > one.transform.position.x)
                                    {
                                        if (node.transform.position.y < one.transform.position.y)
                                            up = node;
                                    }

                                    if (node.transform.position.x < one.transform.position.x)
                                    {
                                        if (node.transform.position.y < one.transform.position.y)
                                            down = node;
                                    }
                                }
                            }

                            if (up != null && down != null)
                                break;
                        }
                    }

                    if (up != null && down != null)
                    {
                        combining.Clear();
                        combining.Add(one);
                        combining.Add(down);
                        combining.Add(up);

                        //Find main province type
                        int cntForest = 0;
                        int cntDesert = 0;
                        int cntMountains = 0;
                        int cntPlane = 0;
                        int cntWater = 0;

                        //Fetch all resources
                        float metalAmount = 0;
                        float materialAmount = 0;
                        float oilAmount = 0;
                        float manpowerAmount = 0;
                        float industryAmount = 0;
                        float csAmount = 0;

                        // The surviving province is the one whose terrain has the most members in
                        // the triangle. Two forests and one plane always keep a forest node. With
                        // three different terrains, the last node visited wins.
                        Province master = null;
                        probableNeighbours.Clear();

                        foreach (var node in combining)
                        {
                            probableNeighbours.AddRange(node.Neighbours);

                            // Metal and oil are summed as production, while material, industry and
                            // CS are summed as enhancement levels. Manpower is summed as an
                            // amount.
                            metalAmount += node.ResourceMetal.ProductionPerRound;
                            materialAmount += node.EnhancementMaterial.Level;
                            oilAmount += node.ResourceOil.ProductionPerRound;
                            manpowerAmount += node.ResourceManpower.Amount;
                            industryAmount += node.EnhancementIndustry.Level;
                            csAmount += node.EnhancementCS.Level;

                            if (node.Terrain.Forest)
                            {
                                cntForest++;
                                if (Mathf.Max(cntForest, cntDesert, cntMountains, cntPlane, cntWater) == cntForest)
                                {
                                    master = node;
                                }
                            }

                            if (node.Terrain.Mountains)
                            {
                                cntMountains++;
                                if (Mathf.Max(cntForest, cntDesert, cntMountains, cntPlane, cntWater) == cntMountains)
                                {
                                    master = node;
                                }
                            }

                            if (node.Terrain.Desert)
                            {
                                cntDesert++;
                                if (Mathf.Max(cntForest, cntDesert, cntMountains, cntPlane, cntWater) == cntDesert)
                                {
                                    master = node;
                                }
                            }

                            if (node.Terrain.Plane)
                            {
                                cntPlane++;
                                if (Mathf.Max(cntForest, cntDesert, cntMountains, cntPlane, cntWater) == cntPlane)
                                {
                                    master = node;
                                }
                            }

                            if (node.Terrain.Water)
                            {
                                cntWater++;
                                if (Mathf.Max(cntForest, cntDesert, cntMountains, cntPlane, cntWater) == cntWater)
                                {
                                    master = node;
                                }
                            }
                        }

                        //Apply
                        master.ScaleLevel = 1;
                        // The survivor moves to the first province's position and then down by
                        // 0.18, half the row spacing of 0.36, which centres it between the two
                        // rows it now covers.
                        master.transform.position = one.transform.position;
                        master.transform.Translate(0, -0.18f, 0);
                        master.transform.localScale = new Vector3(1.01f, 1.01f, 1f);
                        master.SpriteRenderer.sortingOrder = 0;

                        //Apply Resources & Levels

                        master.EnhancementCS.Level = (byte)csAmount;
                        master.EnhancementIndustry.Level = (byte)industryAmount;
                        master.EnhancementMaterial.Level = (byte)materialAmount;

                        master.EnhancementCS.Calculate();
                        master.EnhancementIndustry.Calculate();
                        master.EnhancementMaterial.Calculate();

                        // Summed metal is written only to a mountain survivor, and summed oil only
                        // to a desert or plane survivor. Otherwise the survivor keeps its own
                        // value.
                        if (master.Terrain.Mountains)
                        {
                            master.ResourceMetal.ProductionPerRound = metalAmount;
                        }

                        if (master.Terrain.Desert || master.Terrain.Plane)
                        {
                            master.ResourceOil.ProductionPerRound = oilAmount;
                        }

                        master.ResourceManpower.Amount = manpowerAmount;

                        master.UpdateIcons();

                        //Remove OtherNeighbours

                        foreach (var node in combining)
                        {
                            if (node != master)
                            {
                                //Destroyed later, so that no province referencing a destroyed gameobject is checked in between
                                currentlyDestroyed.Add(node);
                            }
                        }

                        // The survivor takes over the outer neighbours of all three provinces and
                        // registers itself in each of them. Provinces inside the triangle or
                        // already marked for deletion are left out.
                        master.Neighbours.Clear();

                        foreach (var node in probableNeighbours)
                        {
                            if (!currentlyDestroyed.Contains(node) && !combining.Contains(node))
                            {
                                master.Neighbours.Add(node);

                                node.Neighbours.Add(master);
                            }
                        }

                        //Enhance boundaries
                        foreach (ProvinceEnhancement enhancements in master.GetEnhancements())
                        {
                            enhancements.Calculate();
                        }

                        master.SpriteRenderer.sprite = master.GetSprite();

                        if (master.ScaleLevel == 1)
                        {
                            //Colliders

                            Destroy(master.gameObject.GetComponent<PolygonCollider2D>());
                            CircleCollider2D topCollider = master.gameObject.AddComponent<CircleCollider2D>();
                            CircleCollider2D leftCollider = master.gameObject.AddComponent<CircleCollider2D>();
                            CircleCollider2D rightCollider = master.gameObject.AddComponent<CircleCollider2D>();
                            topCollider.offset = new Vector2(0, 0.15f);
                            topCollider.radius = 0.25f;
                            leftCollider.offset = new Vector2(-0.25f, -0.18f);
                            leftCollider.radius = 0.26f;
                            rightCollider.offset = new Vector2(0.25f, -0.18f);
                            rightCollider.radius = 0.26f;
                        }
                    }
                }
            }

        }

        // Deletion happens once, after the loop, so that every check in the loop still sees live
        // objects.
        WorldController.Instance.DeleteProvince(currentlyDestroyed);
    }
}
