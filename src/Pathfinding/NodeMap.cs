/*
 * Builds a directed movement graph over all provinces, one node each, as seen by the nation in
 * Pathfinder.Perspective. The constructor fixes the nodes once. UpdateMap reads the perspective's
 * wars and alliances, clears every edge list and rebuilds edges outward from the provinces that
 * the perspective, its enemies and its allies control, and from all waters. Land controlled by any
 * other nation is never the target of an edge, so paths can't enter it. Pathfinder must set the
 * perspective before UpdateMap runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// A graph-structure of nodes where are provinces are represented by nodes. Allows for a number of different pathfinding activities. Initializes for one nation but can be updated to others
/// </summary>
public class NodeMap
{

    /// <summary>
    /// Indexed by each node's OwnIndex, which is also what PredecessorIndex refers to.
    /// </summary>
    public Node[] Nodes;
    public Dictionary<Province, Node> ProvinceToNode;
    /// <summary>
    /// Holds the same province-to-node pairs as ProvinceToNode.
    /// </summary>
    public Hashtable ProvinceToNodeTable; //Faster performance for A*

    private bool HasWar;
    private bool HasAlliance;
    private HashSet<Nation> AlliedWith;
    private HashSet<Nation> WarWith;
    private Dictionary<Province, bool> AbandonedProvinces;

    public NodeMap()
    {
        // Sized from the province count at construction, so a changed province set needs a new
        // NodeMap.
        Nodes = new Node[WorldController.Instance.Provinces.Count];
        ProvinceToNode = new Dictionary<Province, Node>();
        ProvinceToNodeTable = new Hashtable();
        AbandonedProvinces = new Dictionary<Province, bool>();
        WarWith = new HashSet<Nation>();
        AlliedWith = new HashSet<Nation>();

        List<Province> provinces = new List<Province>(WorldController.Instance.Provinces);
        // The loop index is a short to match Node.OwnIndex, which is also the node's slot in
        // Nodes.
        for (short i = 0; i < provinces.Count; i++)
        {
            Province province = provinces[i];
            Node node = new Node(province, i);
            Nodes[i] = node;
            ProvinceToNode.Add(province, node);
            ProvinceToNodeTable.Add(province, node);
        }
    }

    /// <summary>
    /// Updates the node map for a nation's perspective: can be expensive since it uses the nation's diplomatic disposition towards provinces and other nations. Can be used to estimate pathing assuming specific diplomatic outcomes and not end up with cornered pathfinding
    /// </summary>
    /// <param name="ignoreSeaBlockades"></param>
    /// <param name="bypassEnemyCorps"></param>
    /// <param name="ignoreLand"></param>
    public void UpdateMap(bool ignoreSeaBlockades, bool bypassEnemyCorps, bool ignoreLand)
    {
        // Pending wars count too, so paths are planned as if a declared war were already running.
        HasWar = Pathfinder.Perspective.Diplomacy.HasPendingOrActive<ContractWar>();
        HasAlliance = Pathfinder.Perspective.Diplomacy.HasActive<ContractAlliance>();

        AbandonedProvinces.Clear();

        if (HasWar)
        {
            WarWith.Clear();
            foreach (ContractGeneral current in Pathfinder.Perspective.Diplomacy.GetCurrentContracts_Internal())
            {
                if (current is ContractWar)
                {
                    // Only the first member other than the perspective is taken from each war
                    // contract.
                    foreach (Nation member in current.Members)
                    {
                        if (member != Pathfinder.Perspective)
                        {
                            WarWith.Add(member);
                            break;
                        }
                    }
                }
            }
            // Receivers of outgoing war offers are treated as enemies as well.
            foreach (DiplomaticMessage message in Pathfinder.Perspective.Diplomacy.OutgoingMessages)
            {
                if (message.IsOffer && message.RelatedContract is ContractWar)
                {
                    WarWith.Add(message.Receiver);
                }
            }
        }
        // Cleared even without alliances so allies from an earlier call don't linger in the
        // abandoned check, which reads this set unguarded.
        AlliedWith.Clear();
        if (HasAlliance)
        {
            foreach (ContractGeneral current in Pathfinder.Perspective.Diplomacy.GetCurrentContracts_Internal())
            {
                if (current is ContractAlliance)
                {
                    foreach (Nation member in current.Members)
                    {
                        if (member != Pathfinder.Perspective)
                        {
                            AlliedWith.Add(member);
                        }
                    }
                }
            }
        }

        // Edges are rebuilt from scratch on every call.
        for (int i = 0; i < Nodes.Length; i++)
        {
            Nodes[i].Neighbours.Clear();
            Nodes[i].IndexForNeighbours = 0;
        }

        //Start from controlled provinces
        UpdateMapHelper(WorldController.Instance.GetControlledProvinces_Internal(Pathfinder.Perspective), true, false);

        //Go from enemies
        if (HasWar)
        {
            foreach (Nation enemy in WarWith)
            {
                // For enemy start sets, links between two provinces of the same enemy bypass the
                // abandoned check.
                UpdateMapHelper(WorldController.Instance.GetControlledProvinces_Internal(enemy), true, true);
            }
        }

        //Go from alliances
        if (HasAlliance)
        {
            foreach (Nation ally in AlliedWith)
            {
                UpdateMapHelper(WorldController.Instance.GetControlledProvinces_Internal(ally), true, false);
            }
        }
        
        // Each water province links to neighbouring waters and to bordering land that passes the
        // checks.
        UpdateMapHelper(WorldController.Instance.GetAllWaters_Internal(), true, false);       
    }

    /// <summary>
    /// Adds edges from each start province to qualifying neighbours. A neighbour in the same start
    /// set qualifies when skipStandardChecks is set, as every call here passes. Otherwise, land
    /// must be controlled by the perspective, an ally or an enemy, and water qualifies unless
    /// blockaded. During a war, the result can then be vetoed for abandoned own, allied or water
    /// neighbours.
    /// </summary>
    private void UpdateMapHelper(HashSet<Province> provsToStartFrom, bool skipStandardChecks = false, bool skipAbandonedCheck = false)
    {
        foreach (Province currentProvince in provsToStartFrom)
        {
            Node currentNode = null;
            foreach (Province neighbouringProvince in currentProvince.Neighbours)
            {
                bool addEdge = false;
                //Selection neighbours
                if (skipStandardChecks && provsToStartFrom.Contains(neighbouringProvince))
                {
                    addEdge = true;
                }
                else if (!neighbouringProvince.Terrain.Water)
                {
                    if (neighbouringProvince.ControlledBy == Pathfinder.Perspective)
                    {
                        addEdge = true;
                    }
                    else if (HasAlliance && AlliedWith.Contains(neighbouringProvince.ControlledBy))
                    {
                        addEdge = true;
                    }
                    else if (HasWar && WarWith.Contains(neighbouringProvince.ControlledBy))
                    {
                        addEdge = true;
                    }
                        
                }
                else //Neighbouring province is waters                                       
                {
                    addEdge = true;
                    // A land province can't step onto water that holds corps of a nation at war
                    // with the perspective; water-to-water moves are unaffected.
                    if (HasWar && !currentProvince.Terrain.Water && neighbouringProvince.CountCorps() > 0)
                    {
                        foreach (Nation nation in neighbouringProvince.GetNationsOnIt())
                        {
                            if (WarWith.Contains(nation))
                            {
                                addEdge = false;
                                break;
                            }
                        }
                    }
                }
                //Abandoned and blockaded provinces
                if (!skipAbandonedCheck || (skipAbandonedCheck && !provsToStartFrom.Contains(neighbouringProvince)))
                {
                    if (addEdge && HasWar)
                    {
                        if (neighbouringProvince.ControlledBy == Pathfinder.Perspective || neighbouringProvince.Terrain.Water || AlliedWith.Contains(neighbouringProvince.ControlledBy))
                        {
                            if (!AbandonedProvinces.ContainsKey(neighbouringProvince))
                            {
                                // AbandonedBy is evaluated at most once per province per UpdateMap
                                // and cached, because many provinces share neighbours.
                                AbandonedProvinces.Add(neighbouringProvince, neighbouringProvince.AbandonedBy(Pathfinder.Perspective));
                            }
                                // During a war, an own province reported as abandoned gets no
                                // incoming edge from this pass, even from a neighbouring own
                                // province.
                                addEdge = !AbandonedProvinces[neighbouringProvince];                            
                        }
                    }
                }

                if (addEdge)
                {
                    // Looked up only once an edge is actually added.
                    if (currentNode == null)
                        currentNode = (Node)ProvinceToNodeTable[currentProvince];

                    //Checks are not exclusive: Allows for multiple entries
                    currentNode.AddNeighbour(ProvinceToNodeTable[neighbouringProvince]);
               
                }
                
            }
        }
    }

}
