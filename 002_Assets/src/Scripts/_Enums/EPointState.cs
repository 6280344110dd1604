/// <summary>
/// Four positions a point can have relative to a shape.
/// </summary>
public enum EPointState 
{
    INSIDE,
    OUTSIDE,
    INTERSECTION,
    BORDERPOINT
}
