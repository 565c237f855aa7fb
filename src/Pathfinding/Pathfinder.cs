/*
 * Finds province paths with A* over the shared NodeMap. InitializeMap must run first: it records
 * the perspective nation, creates the map when it is absent or on a full reset, and rebuilds its
 * edges for that nation. GetPath then searches those edges, using straight-line distances between
 * province positions as both step cost and estimate. All search state lives in static fields and
 * on the nodes, so searches must not overlap.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// A* implementation 
/// </summary>
public static class Pathfinder
{

    private static PriorityNodeQueue OpenList;
    public static Nation Perspective;  
    public static NodeMap nodeMap;

    private static Transform ToTransform;
    private static Vector3 ToPos;

    /// <summary>
    /// Initializes a map for a nation's perspective. Offers ways to allow or restrict coastal movements
    /// </summary>
    /// <param name="perspective"></param>
    /// <param name="fullReset"></param>
    /// <param name="ignoreSeaBlockades"></param>
    /// <param name="bypassEnemyCorps"></param>
    /// <param name="ignoreLand"></param>
    public static void InitializeMap(Nation perspective, bool fullReset = false, bool ignoreSeaBlockades = false, bool bypassEnemyCorps = false, bool ignoreLand = false)
    {
        // Set before UpdateMap, which reads it.
        Perspective = perspective;
        // Otherwise the existing nodes are reused and only their edges rebuilt.
        if (nodeMap == null || fullReset)
        {
            nodeMap = null;
            nodeMap = new NodeMap();
        }
        nodeMap.UpdateMap(ignoreSeaBlockades, bypassEnemyCorps, ignoreLand);
    }

    //The actual A* implementation
    public static List<Province> GetPath(Province from, Province to)
    {
        List<Province> res = new List<Province>();

        // The cached target position feeds the heuristic in ExpandNode.
        ToPos = to.transform.position;
        OpenList = new PriorityNodeQueue(nodeMap);

        //Reset all nodes
        foreach (Node currentNode in nodeMap.Nodes)
        {
            // Only the open, closed and predecessor flags are reset; G and F are overwritten
            // whenever a node is reached while not open.
            currentNode.Open = false;
            currentNode.Closed = false;
            currentNode.PredecessorIndex = -1;
        }

        Node startNode = nodeMap.ProvinceToNode[from];
        OpenList.Push(startNode);

        do
        {
            Node currentNode = OpenList.Pop();
            // The goal is checked on pop, not on push, so the returned route is the cheapest
            // found. Predecessors are followed back to the start (index -1) and the list is
            // reversed, giving start first; from equal to to yields just [from].
            if (currentNode.Province == to)
            {
                Node _currentNode = currentNode;
                do
                {
                    res.Add(_currentNode.Province);
                    if (_currentNode.PredecessorIndex == -1)
                    {
                        break;
                    }
                    _currentNode = nodeMap.Nodes[_currentNode.PredecessorIndex];
                } while (true);
                res.Reverse();
                return res;
            }
            currentNode.Closed = true;
            ExpandNode(currentNode, to);
        } while (OpenList.Count > 0);

        // Empty when the open list runs dry without reaching the target.
        return res;
    }
    
    private static void ExpandNode(Node node, Province to)
    {
        Transform neighbourTransform;
        Transform nodeTransform = null;
        for (int i = 0; i < node.Neighbours.Count; i++)
        {
            // An entry is null when the neighbouring province had no node in the table.
            if (node.Neighbours[i] != null)
            {
                Node neighbour = (Node)node.Neighbours[i];

                if (neighbour.Closed)
                {
                    continue;
                }

                neighbourTransform = neighbour.Province.transform;
                if (nodeTransform == null)
                {
                    nodeTransform = node.Province.transform;
                }
                //Use normal euclidian distance comparisson                
                float movementCost = (neighbourTransform.position - nodeTransform.position).magnitude;

                float newG = node.G + movementCost;

                // An open node keeps its current route unless the new one is strictly shorter.
                if (neighbour.Open && newG >= neighbour.G)
                {
                    continue;
                }

                neighbour.PredecessorIndex = node.OwnIndex;
                neighbour.G = newG;
                float expectDistance = (ToPos - neighbourTransform.position).magnitude;
                neighbour.F = newG + expectDistance;                

                //Also when already open: the queue takes a node twice, so it pops at its lower F first (its older entry finds nothing left to improve)
                OpenList.Push(neighbour);
            }
        }
    }

    /// <summary>
    /// Returns the perspective of the most recent InitializeMap call.
    /// </summary>
    public static Nation GetLastPerspective()
    {
        return Perspective;
    }
}
