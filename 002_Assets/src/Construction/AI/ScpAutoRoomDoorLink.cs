using UnityEngine;

/// <summary>
/// A door of the automatic building between two rooms, in the middle of a wall they share.
/// </summary>
public class ScpAutoRoomDoorLink
{
    public ScpAutoRoom roomA;
    public ScpAutoRoom roomB;
    public Vector2 doorPosition;
    public Vector2 doorDirection;

    public ScpAutoRoomDoorLink(ScpAutoRoom roomA, ScpAutoRoom roomB, Vector2 doorPosition, Vector2 doorDirection)
    {
        this.roomA = roomA;
        this.roomB = roomB;
        this.doorPosition = doorPosition;
        this.doorDirection = doorDirection;
    }

    // In either order
    public bool IsBetweenRooms(ScpAutoRoom firstRoom, ScpAutoRoom secondRoom)
    {
        return (roomA == firstRoom && roomB == secondRoom) || (roomA == secondRoom && roomB == firstRoom);
    }
}
