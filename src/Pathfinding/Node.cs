/*
 * A per-province graph vertex that holds its outgoing edges and the A* state of the current
 * search.
 */
using System.Collections.Generic;
using UnityEngine;

public class Node {
    public float F;
    public float G;
    /// <summary>
    /// Index into NodeMap.Nodes of the node this one was reached from, or -1 for none.
    /// </summary>
    public short PredecessorIndex;
    public byte IndexForNeighbours;

    public List<object> Neighbours;    
    public Province Province;

    public short OwnIndex;
    public bool Closed, Open;    
    
    public Node(Province province, short index) {
        Neighbours = new List<object>();
        this.Province = province;
        OwnIndex = index;
    }

    public void Reset() {
        F = 0;
        G = 0;
        PredecessorIndex = -1;
        Closed = false;
        Open = false;
    }

    public void AddNeighbour(object node) {
        Neighbours.Add(node);
        IndexForNeighbours += 1;
    }
}
