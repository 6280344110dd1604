/// <summary>
/// Axis combinations a movement can be limited to, plus All and None.
/// </summary>
public enum EMovementDirection 
{
    X,
    Y,
    Z,
    XY,
    XZ,
    YZ,
    All,
    None
}
