/// <summary>
/// Specializes the surface-opening inspector for windows, giving it the title "Window" and the
/// WINDOW preview type.
/// </summary>
public class ScpWindowInspectorDescriptor : ScpSurfaceOpeningInspectorDescriptor
{
    public ScpWindowInspectorDescriptor(ScpWindow window) : base(window)
    {
    }

    protected override string GetOpeningTitle()
    {
        return "Window";
    }

    protected override ECompositeDesignPreviewType GetPreviewType()
    {
        return ECompositeDesignPreviewType.WINDOW;
    }
}
