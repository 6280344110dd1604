/// <summary>
/// Six axis-aligned directions a face of a box-like shape can point.
/// </summary>
public enum EFaceDirection 
{
    TOP,
    BOTTOM,
    LEFT,
    RIGHT,
    FORWARD,
    BACKWARD
}
