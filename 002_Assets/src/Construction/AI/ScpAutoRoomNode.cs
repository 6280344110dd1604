using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One cell of the automatic building plan. The nodes form a tree (nextNodes) grown on the grid; a cell is
/// one unit wide and centred on its grid position. The room is the one the cell belongs to on this floor.
/// </summary>
public class ScpAutoRoomNode
{
    public Vector2Int gridPosition;
    public List<ScpAutoRoomNode> nextNodes = new();
    public ScpAutoRoom room = null;

    private ScpAutoRoomNodeGrid grid;

    public ScpAutoRoomNode(Vector2Int gridPosition, ScpAutoRoomNodeGrid grid)
    {
        this.gridPosition = gridPosition;
        this.grid = grid;
    }

    public ScpAutoRoomNodeGrid GetGrid()
    {
        return grid;
    }
}
