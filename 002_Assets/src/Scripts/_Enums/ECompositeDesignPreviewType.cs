/// <summary>
/// Composite design preview kinds, with NONE as the zero default value.
/// </summary>
public enum ECompositeDesignPreviewType
{
    NONE,
    NORMAL,
    WINDOW,
    DOOR
}
