/// <summary>
/// Three local direction vectors of a transform: forward, right, and up.
/// </summary>
public enum ETransformVector 
{
    FORWARD,
    RIGHT,
    UP
}
