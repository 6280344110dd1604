/// <summary>
/// Two ways a segment link is measured: as a percentage, or as a distance.
/// </summary>
public enum ESegmentLinkMode 
{
    PERCENTAGE,
    DISTANCE_TO
}
