using UnityEngine;

/// <summary>
/// The room holding the stair of a floor of the automatic building. The stair climbs over the cell at
/// stairPosition, coming from the cell before it (stairPosition - stairDirection); it arrives on the floor above
/// at the cell after it, which is not part of this room.
/// </summary>
public class ScpAutoStairRoom : ScpAutoRoom
{
    public Vector2Int stairPosition;
    public Vector2Int stairDirection;

    public ScpAutoStairRoom(Vector2Int stairPosition, Vector2Int stairDirection)
    {
        this.stairPosition = stairPosition;
        this.stairDirection = stairDirection;
    }

    // No opening on the walls of the cell the stair climbs over
    public override bool CanCreateOpeningOnWall(Vector2 wallPointA, Vector2 wallPointB)
    {
        return !IsWallOfNode(wallPointA, wallPointB, stairPosition);
    }
}
