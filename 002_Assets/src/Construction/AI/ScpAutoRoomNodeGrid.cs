using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The cells of one floor plan of the automatic building, by grid position. The upper floors work on clones
/// of the ground floor's grid, so every floor has the same outline.
/// </summary>
public class ScpAutoRoomNodeGrid
{
    private List<ScpAutoRoomNode> nodes = new();
    private Dictionary<Vector2Int, ScpAutoRoomNode> nodesByPosition = new();

    public void AddNode(ScpAutoRoomNode node)
    {
        nodes.Add(node);
        nodesByPosition[node.gridPosition] = node;
    }

    // In the order they were added
    public List<ScpAutoRoomNode> GetNodes()
    {
        return nodes;
    }

    public bool IsPositionAvailable(Vector2Int position)
    {
        return !nodesByPosition.ContainsKey(position);
    }

    public ScpAutoRoomNode FindNode(Vector2Int position)
    {
        nodesByPosition.TryGetValue(position, out ScpAutoRoomNode node);
        return node;
    }

    // Same cells and same tree, with no room yet
    public ScpAutoRoomNodeGrid Clone()
    {
        ScpAutoRoomNodeGrid clone = new();

        foreach (ScpAutoRoomNode node in nodes)
        {
            clone.AddNode(new ScpAutoRoomNode(node.gridPosition, clone));
        }

        foreach (ScpAutoRoomNode node in nodes)
        {
            ScpAutoRoomNode clonedNode = clone.FindNode(node.gridPosition);
            foreach (ScpAutoRoomNode nextNode in node.nextNodes)
            {
                clonedNode.nextNodes.Add(clone.FindNode(nextNode.gridPosition));
            }
        }

        return clone;
    }
}
