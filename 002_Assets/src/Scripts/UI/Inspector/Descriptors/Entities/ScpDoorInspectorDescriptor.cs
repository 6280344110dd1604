/// <summary>
/// Inspector descriptor for a door: reuses the surface-opening layout, titled Door, with the door
/// preview type.
/// </summary>
public class ScpDoorInspectorDescriptor : ScpSurfaceOpeningInspectorDescriptor
{
    public ScpDoorInspectorDescriptor(ScpDoor door) : base(door)
    {
    }

    protected override string GetOpeningTitle()
    {
        return "Door";
    }

    protected override ECompositeDesignPreviewType GetPreviewType()
    {
        return ECompositeDesignPreviewType.DOOR;
    }
}
