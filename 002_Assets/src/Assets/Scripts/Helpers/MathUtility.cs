// Index arithmetic used by the polygon clipper to walk around polygons.
public static class MathUtility
{
    // Wraps any index (negative or past the end) into [0, count).
    public static int ClampListIndex(int index, int count)
    {
        return ((index % count) + count) % count;
    }
}
