/// <summary>
/// Three stair segment alignments: center, left, or right.
/// </summary>
public enum EStairSegmentAlignmentMode 
{
    CENTER,
    LEFT,
    RIGHT
}
