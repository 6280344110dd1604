/// <summary>
/// Three face shape kinds: rectangle, triangle, or general polygon.
/// </summary>
public enum EFaceType 
{
    ERectangle,
    ETriangle,
    EPolygon
}
