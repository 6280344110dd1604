/// <summary>
/// Holds a library element that is given directly, looked up by ID in the TLibType library from
/// ScpLibManager, or left null; a lookup result that is not a TLibElementType also gives null
/// through `as`.
/// </summary>
public class ScpOptionalLibElement<TLibElementType, TLibType> where TLibElementType : ScpLibElement where TLibType : ScpLib
{
    private readonly TLibElementType _libElement;

    public TLibElementType GetLibElement() { return _libElement; }

    public ScpOptionalLibElement(TLibElementType libElement)
    {
        _libElement = libElement;
    }

    public ScpOptionalLibElement(int libElementID)
    {
        _libElement = ScpLibManager.GetLibOfType<TLibType>().GetLibElementByID(libElementID) as TLibElementType;
    }

    public ScpOptionalLibElement()
    {
    }
}
