/// <summary>
/// Three directions in which camera movement can be expressed.
/// </summary>
public enum ECameraMoveDir 
{
    FORWARD,
    SIDE,
    UP
}
