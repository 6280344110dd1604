using UnityEngine;

/// <summary>
/// One cell side of a room's outline in the automatic building, with the rooms on both sides of it;
/// a null room is the outside of the building.
/// </summary>
public class ScpAutoRoomEdge
{
    public Vector2 pointA;
    public Vector2 pointB;
    public ScpAutoRoom roomA;
    public ScpAutoRoom roomB;

    public ScpAutoRoomEdge(Vector2 pointA, Vector2 pointB, ScpAutoRoom roomA, ScpAutoRoom roomB)
    {
        this.pointA = pointA;
        this.pointB = pointB;
        this.roomA = roomA;
        this.roomB = roomB;
    }
}
