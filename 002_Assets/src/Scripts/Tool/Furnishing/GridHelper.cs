using UnityEngine;

public static class GridHelper
{
    /// <summary>
    /// Each axis snaps on its own, e.g. x=1.3 on a 0.5 grid gives 1.5; exact halves round to even,
    /// and a zero axis gives NaN.
    /// </summary>
    public static Vector3 GetSnappedPos(Vector3 originalPos, Vector3 gridSize)
    {
        // Round the original position to the nearest multiple of the gridSize vector
        return new Vector3(
            Mathf.Round(originalPos.x / (gridSize.x)) * gridSize.x,
            Mathf.Round(originalPos.y / (gridSize.y)) * gridSize.y,
            Mathf.Round(originalPos.z / (gridSize.z)) * gridSize.z
        );
    }
}
