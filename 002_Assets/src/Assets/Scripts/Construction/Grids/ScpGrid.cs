/*
 * A grid of cells laid out from an origin point along three direction vectors, scaled per axis by
 * cellSize, which converts integer cell coordinates to world positions and back. Directions are
 * either given as vectors or derived from three direction points. UpdateDirection recomputes them
 * from any non-null points before each conversion, so a grid built from points follows those
 * points as they move. A zero direction turns off that axis when a world position is mapped back
 * to cells.
 */
using UnityEngine;

public class ScpGrid
{
    private string gridName;
    private ScpWorldPoint origin;

    private Vector3 xDirection;
    private ScpWorldPoint xDirectionPoint;

    private Vector3 yDirection;
    private ScpWorldPoint yDirectionPoint;

    private Vector3 zDirection;
    private ScpWorldPoint zDirectionPoint;

    private Vector3 cellSize;

    public string GetGridName() { return gridName; }
    public void SetGridName(string newGridName) { gridName = newGridName; }

    public ScpWorldPoint GetOriginPoint() { return origin; }
    public Vector3 GetOrigin() { return origin.GetWorldPosition(); }
    /// <summary>
    /// Changes the position held by the existing origin point object instead of replacing it.
    /// </summary>
    public void SetOrigin(Vector3 newOrigin) { origin.SetWorldPosition(newOrigin); }

    public Vector3 GetXDirection() { return xDirection; }
    /// <summary>
    /// A direction set here is overwritten on the next conversion if a matching direction point
    /// exists.
    /// </summary>
    public void SetXDirection(Vector3 newXDirection) { xDirection = newXDirection; }

    public Vector3 GetYDirection() { return yDirection; }
    public void SetYDirection(Vector3 newYDirection) { yDirection = newYDirection; }

    public Vector3 GetZDirection() { return zDirection; }
    public void SetZDirection(Vector3 newZDirection) { zDirection = newZDirection; }

    public Vector3 GetCellSize() { return cellSize; }
    public void SetCellSize(Vector3 newCellSize) { cellSize = newCellSize; }

    public static ScpGrid Create(string newGridName, ScpWorldPoint newOrigin, Vector3 newXDirection, Vector3 newYDirection, Vector3 newZDirection, Vector3 newCellSize)
    {
        return new ScpGrid(newGridName, newOrigin, newXDirection, newYDirection, newZDirection, newCellSize);
    }

    public static ScpGrid Create(string newGridName, ScpWorldPoint newOrigin, ScpWorldPoint newXDirectionPoint, ScpWorldPoint newYDirectionPoint, ScpWorldPoint newZDirectionPoint, Vector3 newCellSize)
    {
        return new ScpGrid(newGridName, newOrigin, newXDirectionPoint, newYDirectionPoint, newZDirectionPoint, newCellSize);
    }

    public ScpGrid(string newGridName, ScpWorldPoint newOrigin, Vector3 newXDirection, Vector3 newYDirection, Vector3 newZDirection, Vector3 newCellSize)
    {
        gridName = newGridName;
        origin = newOrigin;
        xDirection = newXDirection;
        yDirection = newYDirection;
        zDirection = newZDirection;
        cellSize = newCellSize;
    }

    /// <summary>
    /// The direction vectors stay at zero until UpdateDirection derives them from the points.
    /// </summary>
    public ScpGrid(string newGridName, ScpWorldPoint newOrigin, ScpWorldPoint newXDirectionPoint, ScpWorldPoint newYDirectionPoint, ScpWorldPoint newZDirectionPoint, Vector3 newCellSize)
    {
        gridName = newGridName;
        origin = newOrigin;
        xDirectionPoint = newXDirectionPoint;
        yDirectionPoint = newYDirectionPoint;
        zDirectionPoint = newZDirectionPoint;
        cellSize = newCellSize;
    }

    public void UpdateDirection()
    {
        if (xDirectionPoint != null)
        {
            // Only the unit direction from the origin is kept; spacing comes from cellSize alone,
            // so the point's distance does not matter. A point on the origin gives a zero vector.
            xDirection = (xDirectionPoint.GetWorldPosition() - origin.GetWorldPosition()).normalized;
        }

        if (yDirectionPoint != null)
        {
            yDirection = (yDirectionPoint.GetWorldPosition() - origin.GetWorldPosition()).normalized;
        }

        if (zDirectionPoint != null)
        {
            zDirection = (zDirectionPoint.GetWorldPosition() - origin.GetWorldPosition()).normalized;
        }
    }

    public virtual Vector3 GetCellRealPosition(int x, int y, int z)
    {
        UpdateDirection();

        // For example, with origin (1,0,0), x direction right and cellSize (2,1,1), cell (3,0,0)
        // gives 1 + 3*2 = (7,0,0).
        return origin.GetWorldPosition() + x * xDirection * cellSize.x + y * yDirection * cellSize.y + z * zDirection * cellSize.z;
    }

    public virtual Vector3 GetCellRealPosition(Vector3Int gridCoordinates)
    {
        return GetCellRealPosition(gridCoordinates.x, gridCoordinates.y, gridCoordinates.z);
    }

    public virtual Vector3Int GetCellGridCoordinates(Vector3 realPos)
    {
        UpdateDirection();

        Vector3Int gridCoordinates = Vector3Int.zero;
        Vector3 relativePos = realPos - origin.GetWorldPosition();
        // Projects the offset on each direction and divides by that axis's cell size, rounding to
        // the nearest cell. With the grid above, world (6.2,0,0) gives 5.2/2 = 2.6, which rounds
        // to 3.
        gridCoordinates.x = Mathf.RoundToInt(Vector3.Dot(relativePos, xDirection) / cellSize.x);

        // A zero direction leaves that coordinate at 0; the global grids have a zero y direction,
        // so their y is always 0.
        if (yDirection != Vector3.zero)
        {
            gridCoordinates.y = Mathf.RoundToInt(Vector3.Dot(relativePos, yDirection) / cellSize.y);
        }

        if (zDirection != Vector3.zero)
        {
            gridCoordinates.z = Mathf.RoundToInt(Vector3.Dot(relativePos, zDirection) / cellSize.z);
        }

        return gridCoordinates;
    }
}
