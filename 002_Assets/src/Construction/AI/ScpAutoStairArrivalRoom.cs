using UnityEngine;

/// <summary>
/// The room where the stair of the floor below arrives: the cell the stair comes up through
/// (bellowStairPosition) and the cell after it in the stair's direction.
/// </summary>
public class ScpAutoStairArrivalRoom : ScpAutoRoom
{
    public Vector2Int bellowStairPosition;
    public Vector2Int bellowStairDirection;

    public ScpAutoStairArrivalRoom(Vector2Int bellowStairPosition, Vector2Int bellowStairDirection)
    {
        this.bellowStairPosition = bellowStairPosition;
        this.bellowStairDirection = bellowStairDirection;
    }

    // No opening on the walls of the cell the stair comes up through
    public override bool CanCreateOpeningOnWall(Vector2 wallPointA, Vector2 wallPointB)
    {
        return !IsWallOfNode(wallPointA, wallPointB, bellowStairPosition);
    }
}
