using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A room of one floor of the automatic building: a connected set of grid cells (nodes). Its walls run along
/// the outline of its cells, one wall per cell side, so two rooms side by side share equal walls.
/// </summary>
public class ScpAutoRoom
{
    private const float EPSILON = 0.0001f;

    private static readonly Vector2Int[] NEIGHBOUR_DIRECTIONS = { Vector2Int.left, Vector2Int.up, Vector2Int.right, Vector2Int.down };

    protected List<ScpAutoRoomNode> nodes = new();

    //-------------- NODES --------------

    public void SetRoomNodes(List<ScpAutoRoomNode> roomNodes)
    {
        nodes = new List<ScpAutoRoomNode>(roomNodes);
        foreach (ScpAutoRoomNode node in nodes)
        {
            node.room = this;
        }
    }

    public List<ScpAutoRoomNode> GetNodes()
    {
        return nodes;
    }

    // Gives all the cells of this room to the other room; this room is left empty
    public void MergeInto(ScpAutoRoom otherRoom)
    {
        foreach (ScpAutoRoomNode node in nodes)
        {
            node.room = otherRoom;
            otherRoom.nodes.Add(node);
        }
        nodes.Clear();
    }

    // The rooms owning a cell next to one of this room's cells
    public List<ScpAutoRoom> GetNeighbours()
    {
        List<ScpAutoRoom> neighbours = new();

        foreach (ScpAutoRoomNode node in nodes)
        {
            foreach (Vector2Int direction in NEIGHBOUR_DIRECTIONS)
            {
                ScpAutoRoomNode neighbourNode = node.GetGrid().FindNode(node.gridPosition + direction);
                if (neighbourNode == null || neighbourNode.room == null || neighbourNode.room == this) continue;
                if (!neighbours.Contains(neighbourNode.room)) neighbours.Add(neighbourNode.room);
            }
        }

        return neighbours;
    }

    //-------------- BORDER --------------

    // The outline of the room's cells, counter-clockwise, with a point at every cell corner along it
    // (one wall per cell side), or only at the corners where the outline turns
    public List<Vector2> GetRoomBorderPoints(bool removeAlignedPoints = false)
    {
        List<Vector2Int> doubledCorners = GetDoubledBorderCorners();

        if (removeAlignedPoints)
        {
            List<Vector2Int> turningCorners = new();
            for (int i = 0; i < doubledCorners.Count; i++)
            {
                Vector2Int previous = doubledCorners[(i - 1 + doubledCorners.Count) % doubledCorners.Count];
                Vector2Int current = doubledCorners[i];
                Vector2Int next = doubledCorners[(i + 1) % doubledCorners.Count];
                if (current - previous != next - current) turningCorners.Add(current);
            }
            doubledCorners = turningCorners;
        }

        List<Vector2> borderPoints = new();
        foreach (Vector2Int doubledCorner in doubledCorners)
        {
            borderPoints.Add((Vector2)doubledCorner / 2f);
        }

        return borderPoints;
    }

    // One edge per cell side of the outline, with the room on the other side (null outside the building)
    public List<ScpAutoRoomEdge> GetRoomEdges()
    {
        List<ScpAutoRoomEdge> roomEdges = new();
        if (nodes.Count == 0) return roomEdges;

        ScpAutoRoomNodeGrid grid = nodes[0].GetGrid();
        List<Vector2Int> doubledCorners = GetDoubledBorderCorners();
        for (int i = 0; i < doubledCorners.Count; i++)
        {
            Vector2Int doubledA = doubledCorners[i];
            Vector2Int doubledB = doubledCorners[(i + 1) % doubledCorners.Count];

            // The room is on the left of the outline, the other cell on its right
            Vector2Int side = doubledB - doubledA;
            Vector2Int outward = new Vector2Int(side.y, -side.x) / 2;
            Vector2Int otherCellPosition = ((doubledA + doubledB) / 2 + outward) / 2;

            ScpAutoRoomNode otherNode = grid.FindNode(otherCellPosition);
            ScpAutoRoom otherRoom = otherNode != null ? otherNode.room : null;

            roomEdges.Add(new ScpAutoRoomEdge((Vector2)doubledA / 2f, (Vector2)doubledB / 2f, this, otherRoom));
        }

        return roomEdges;
    }

    //-------------- OPENINGS --------------

    // A plain room takes a door or a window on any of its walls
    public virtual bool CanCreateOpeningOnWall(Vector2 wallPointA, Vector2 wallPointB)
    {
        return true;
    }

    // Whether the wall runs along a side of the cell at that grid position
    protected static bool IsWallOfNode(Vector2 wallPointA, Vector2 wallPointB, Vector2Int nodePosition)
    {
        Vector2 a = wallPointA - nodePosition;
        Vector2 b = wallPointB - nodePosition;

        // Left or right side of the cell
        if (Mathf.Abs(a.x - b.x) < EPSILON && Mathf.Abs(Mathf.Abs(a.x) - 0.5f) < EPSILON)
        {
            return Mathf.Min(Mathf.Max(a.y, b.y), 0.5f) - Mathf.Max(Mathf.Min(a.y, b.y), -0.5f) > EPSILON;
        }

        // Bottom or top side of the cell
        if (Mathf.Abs(a.y - b.y) < EPSILON && Mathf.Abs(Mathf.Abs(a.y) - 0.5f) < EPSILON)
        {
            return Mathf.Min(Mathf.Max(a.x, b.x), 0.5f) - Mathf.Max(Mathf.Min(a.x, b.x), -0.5f) > EPSILON;
        }

        return false;
    }

    //-------------- OUTLINE --------------

    // The outer outline of the cells in doubled coordinates (a cell at p has its corners at 2p +- 1),
    // so that every corner is a whole number
    private List<Vector2Int> GetDoubledBorderCorners()
    {
        // Sides of every cell, counter-clockwise; a side shared by two cells of the room is inside it and cancels out
        List<(Vector2Int, Vector2Int)> sides = new();
        HashSet<(Vector2Int, Vector2Int)> remainingSides = new();
        foreach (ScpAutoRoomNode node in nodes)
        {
            Vector2Int center = node.gridPosition * 2;
            Vector2Int[] corners =
            {
                center + new Vector2Int(-1, -1), center + new Vector2Int(1, -1),
                center + new Vector2Int(1, 1), center + new Vector2Int(-1, 1)
            };

            for (int i = 0; i < corners.Length; i++)
            {
                (Vector2Int, Vector2Int) side = (corners[i], corners[(i + 1) % corners.Length]);
                (Vector2Int, Vector2Int) oppositeSide = (side.Item2, side.Item1);
                if (remainingSides.Remove(oppositeSide))
                {
                    sides.Remove(oppositeSide);
                }
                else
                {
                    remainingSides.Add(side);
                    sides.Add(side);
                }
            }
        }

        // Join the sides into loops, turning left where a corner is touched twice so that each loop stays simple;
        // the outer outline is the loop of largest area (the others go around holes)
        List<Vector2Int> outerLoop = new();
        int outerLoopDoubledArea = int.MinValue;
        while (sides.Count > 0)
        {
            (Vector2Int, Vector2Int) startSide = sides[0];
            (Vector2Int, Vector2Int) currentSide = startSide;
            List<Vector2Int> loop = new();

            while (true)
            {
                loop.Add(currentSide.Item1);
                sides.Remove(currentSide);
                remainingSides.Remove(currentSide);

                Vector2Int direction = currentSide.Item2 - currentSide.Item1;
                Vector2Int[] nextDirections = { new Vector2Int(-direction.y, direction.x), direction, new Vector2Int(direction.y, -direction.x) };

                (Vector2Int, Vector2Int) nextSide = startSide;
                foreach (Vector2Int nextDirection in nextDirections)
                {
                    (Vector2Int, Vector2Int) candidateSide = (currentSide.Item2, currentSide.Item2 + nextDirection);
                    if (candidateSide == startSide || remainingSides.Contains(candidateSide))
                    {
                        nextSide = candidateSide;
                        break;
                    }
                }

                if (nextSide == startSide) break;
                currentSide = nextSide;
            }

            int loopDoubledArea = 0;
            for (int i = 0; i < loop.Count; i++)
            {
                Vector2Int a = loop[i];
                Vector2Int b = loop[(i + 1) % loop.Count];
                loopDoubledArea += a.x * b.y - b.x * a.y;
            }

            if (loopDoubledArea > outerLoopDoubledArea)
            {
                outerLoopDoubledArea = loopDoubledArea;
                outerLoop = loop;
            }
        }

        return outerLoop;
    }
}
