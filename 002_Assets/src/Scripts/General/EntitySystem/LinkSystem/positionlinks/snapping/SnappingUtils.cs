/// <summary>
/// Snapping helpers. Imported with "using static" by the linked column (LantavoLinkedColumn.cs), which calls none of them.
/// </summary>
public static class SnappingUtils
{
}
