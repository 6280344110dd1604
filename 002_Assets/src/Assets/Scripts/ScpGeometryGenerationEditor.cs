/// <summary>
/// Two plain data holders: a pixel coordinate paired with the colour it had, and a polygon given as
/// a list of pixel coordinates.
/// </summary>
public class ManualGeometrySavedPoint
{
    public UnityEngine.Vector2Int pixelCoord;
    public UnityEngine.Color initialColor;

    public ManualGeometrySavedPoint(UnityEngine.Vector2Int newPixelCoord, UnityEngine.Color newInitialColor)
    {
        pixelCoord = newPixelCoord;
        initialColor = newInitialColor;
    }
}

public class ManualGeometrySavedPolygon
{
    public System.Collections.Generic.List<UnityEngine.Vector2Int> pixelCoords;

    public ManualGeometrySavedPolygon(System.Collections.Generic.List<UnityEngine.Vector2Int> newPixelCoords)
    {
        // The list reference is stored as given, so later changes the caller makes to that list
        // show up in this polygon.
        pixelCoords = newPixelCoords;
    }
}
