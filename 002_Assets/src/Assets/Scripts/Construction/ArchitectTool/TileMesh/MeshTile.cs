/*
 * Describes one cell of the grid a surface is divided into: its grid index, the surface it covers,
 * its facing direction and whether a brick fills it. One constructor wraps an existing surface.
 * The other builds a rectangle from an origin point, two world directions and a size, then flips
 * its winding so its normal agrees with the requested one. A TileMeshBrick sets itself as the
 * parent brick of each tile it is built from, while the filled flag is set separately.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One cell of the grid a tile mesh surface is divided into. Once a brick covers it, the tile is filled.
/// </summary>
public class MeshTile
{
    //-------------- PROPERTIES --------------
    private int tileID;
    /// <summary>
    /// Column in x and row in y. TileMeshSurface.GetMeshTileGridSize derives the grid size as the
    /// largest index plus one.
    /// </summary>
    private Vector2 indexOnSurface;
    private int faceDirection;
    private ScpSurface tileSurface;
    /// <summary>
    /// Independent of parentBrickElement: setting one never changes the other.
    /// </summary>
    private bool isFilled = false;
    private TileMeshBrick parentBrickElement = null;

    //-------------- GETTERS/SETTERS --------------
    public Vector2 GetIndexOnSurface()
    {
        return indexOnSurface;
    }

    public ScpSurface GetTileSurface()
    {
        return tileSurface;
    }

    public bool GetIsFilled()
    {
        return isFilled;
    }

    public void SetIsFilled(bool newIsFilled)
    {
        isFilled = newIsFilled;
    }

    public TileMeshBrick GetParentBrickElement()
    {
        return parentBrickElement;
    }

    public void SetParentBrickElement(TileMeshBrick newParentBrickElement)
    {
        parentBrickElement = newParentBrickElement;
    }

    //-------------- FUNCTIONS --------------
    // A tile covering a whole surface
    public MeshTile(int tileID, Vector2 indexOnSurface, ScpSurface tileSurface, int faceDirection)
    {
        this.tileID = tileID;
        this.indexOnSurface = indexOnSurface;
        this.tileSurface = tileSurface;
        this.faceDirection = faceDirection;
    }

    // A rect tile from its bottom left corner, its size along the surface directions, facing the surface normal
    public MeshTile(int tileID, Vector2 indexOnSurface, int faceDirection, ScpWorldPoint originWorldPoint, ScpMBEntity parentEntity,
        Vector3 horizontalWorldDirection, Vector3 verticalWorldDirection, Vector2 tileSize, Vector3 worldSurfaceNormal)
    {
        this.tileID = tileID;
        this.indexOnSurface = indexOnSurface;
        this.faceDirection = faceDirection;

        Vector3 origin = originWorldPoint.GetWorldPosition();
        // The sides are the world directions scaled by the tile size. For example, size (0.5,
        // 0.25) with right and up directions gives corners at (0,0), (0.5,0), (0.5,0.25) and
        // (0,0.25) from the origin.
        Vector3 horizontalSide = horizontalWorldDirection * tileSize.x;
        Vector3 verticalSide = verticalWorldDirection * tileSize.y;

        // The corners go around the rectangle in order, and the surface's normal and winding
        // follow from this order.
        List<ScpWorldPoint> tileBorderPoints = new List<ScpWorldPoint>
        {
            originWorldPoint,
            ScpWorldPoint.CreateWorld(origin + horizontalSide, parentEntity, parentEntity, -1, false),
            ScpWorldPoint.CreateWorld(origin + horizontalSide + verticalSide, parentEntity, parentEntity, -1, false),
            ScpWorldPoint.CreateWorld(origin + verticalSide, parentEntity, parentEntity, -1, false)
        };

        tileSurface = new ScpSurface(tileBorderPoints, parentEntity, horizontalWorldDirection, verticalWorldDirection);

        // A negative dot product means the built surface faces away from the requested normal, so
        // its border points are reversed. A perpendicular result (dot of 0) is left as built.
        if (Vector3.Dot(tileSurface.GetWorldSurfaceNormal(), worldSurfaceNormal) < 0)
        {
            tileSurface.ReverseBorderPoints();
        }
    }
}
