using UnityEngine;

/// <summary>
/// A window of the automatic building, in the middle of an outside wall of a room.
/// </summary>
public class ScpAutoRoomWindowLink
{
    public ScpAutoRoom room;
    public Vector2 windowPosition;
    public Vector2 windowDirection;

    public ScpAutoRoomWindowLink(ScpAutoRoom room, Vector2 windowPosition, Vector2 windowDirection)
    {
        this.room = room;
        this.windowPosition = windowPosition;
        this.windowDirection = windowDirection;
    }
}
