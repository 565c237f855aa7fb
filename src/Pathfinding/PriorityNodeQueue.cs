using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A type of priority queue his optimized for high costs of pushing and low cost for popping. Assumes that less nodes may be stored during the life of this object and therefore allows for temporarily exceeding the nodes' physical array size during the open set.
/// </summary>
public class PriorityNodeQueue
{
    /// <summary>
    /// Node indices kept sorted by ascending F, so a push walks the list while a pop takes the
    /// head.
    /// </summary>
    private LinkedList<short> NodeList;
    private NodeMap Map;
    /// <summary>
    /// Maintained by hand and must always equal the list length. The loop in Push relies on it.
    /// </summary>
    public int Count;

    public PriorityNodeQueue(NodeMap nodeMap)
    {
        NodeList = new LinkedList<short>();
        Map = nodeMap;
        Count = 0;
    }

    /// <summary>
    /// Adds a node to the queue
    /// </summary>
    /// <param name="node"></param>
    public void Push(Node node)
    {
        if (Count == 1)
        {
            var current = NodeList.First;
            // The comparison is strict, so a node with equal F goes after existing ones, and ties
            // pop in push order.
            if (node.F < Map.Nodes[current.Value].F)
            {
                NodeList.AddBefore(current, node.OwnIndex);
                node.Open = true;
                Count++;
                return;
            }
        }
        if (Count > 1)
        {
            var current = NodeList.First;
            for (int i = 0; i < Count; i++)
            {
                if (node.F < Map.Nodes[current.Value].F)
                {
                    NodeList.AddBefore(current, node.OwnIndex);
                    node.Open = true;
                    Count++;
                    return;
                }
                current = current.Next;
            }
        }      
        // Also reached when the queue is empty or when the node has the highest F.
        NodeList.AddLast(node.OwnIndex);
        Count++;
        node.Open = true;
    }

    /// <summary>
    /// Pop's a node from the queue (getting the first one)
    /// </summary>
    /// <returns></returns>
    public Node Pop()
    {
        // Throws on an empty queue, so callers check Count first.
        Node res = Map.Nodes[NodeList.First.Value];
        NodeList.RemoveFirst();
        res.Open = false;
        Count--;
        return res;
    }

    public void Clear()
    {
        NodeList.Clear();
        Count = 0;
    }
}
