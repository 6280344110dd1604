/// <summary>
/// Three states a linked column point can be in: free, linked, or grabbed.
/// </summary>
public enum ELinkedColumnPointState
{
    FREE,
    LINKED,
    GRABBED
}
