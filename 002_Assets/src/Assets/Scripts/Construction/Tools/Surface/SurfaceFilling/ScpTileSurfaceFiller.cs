/*
 * Splits a rectangular surface into a grid of equal mesh tiles, and provides the shared brick step
 * that applies a joint offset. DivideSurfaceIntoTiles first resizes the base tile so that a whole
 * number of tiles spans each side. It then walks the grid row by row from the surface's first
 * border point, along the surface's horizontal and vertical directions. As a result, the list
 * index and the tile ID both equal x + y * columns. FillTileMeshSurfaceWithSurfaceBricks sets the
 * offset only if the joint param ID resolves in the library.
 */
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;

public class ScpTileSurfaceFiller : ScpSurfaceFiller
{
    public override List<MeshTile> DivideSurfaceIntoTiles(ScpSurface surface, ScpSurfaceFillingParam fillingParam, float textureScaleModifier)
    {
        ScpTileSurfaceFillingParam tileSurfaceFillingParam = fillingParam as ScpTileSurfaceFillingParam;
        
        if (tileSurfaceFillingParam == null)
        {
            Log.Error("The filling param is not a ScpTileSurfaceFillingParam");
            return null;
        }
        
        ScpSurface fillSurface = surface;
        ScpWorldPoint surfaceStartPosition = fillSurface.GetBorderPoints()[0].Clone(false); 

        Vector3 horizontalWorldDirection = fillSurface.GetSurfaceHorizontalWorldDirection();
        Vector3 verticalWorldDirection = fillSurface.GetSurfaceVerticalWorldDirection();
        Vector2 surfaceSize = fillSurface.GetRectSurfaceSize();

        // textureScaleModifier scales the base size before adaptation. For example, 0.1 x 0.1 with
        // a modifier of 2 becomes 0.2 x 0.2.
        Vector2 tileBaseSize = tileSurfaceFillingParam.GetTileBaseSize() * textureScaleModifier;
        float tileMaxSizeFactor = tileSurfaceFillingParam.GetTileMaxSizeFactor();
        float tileMinSizeFactor = tileSurfaceFillingParam.GetTileMinSizeFactor();
        
        Vector2 adaptedTileSize = GetAdaptedTileSize(surfaceSize, tileBaseSize, tileMaxSizeFactor, tileMinSizeFactor);
        // adaptedTileSize is the surface size divided by a whole count, so dividing back and
        // rounding recovers that count without float drift such as 3.9999.
        Vector2 tileCountInSurface = new Vector2(
            Mathf.Round(surfaceSize.x / adaptedTileSize.x),
            Mathf.Round(surfaceSize.y / adaptedTileSize.y));
        
        List<MeshTile> meshTiles = new List<MeshTile>();

        for (int surfaceY = 0; surfaceY < tileCountInSurface.y; surfaceY++)
        {
            for (int surfaceX = 0; surfaceX < tileCountInSurface.x; surfaceX++)
            {
                Vector3 newWorldPosition = surfaceStartPosition.GetWorldPosition()
                                           + horizontalWorldDirection * adaptedTileSize.x * surfaceX
                                           + verticalWorldDirection * adaptedTileSize.y * surfaceY;

                ScpMBEntity parent = surfaceStartPosition.GetTransformOriginMBEntity();
                ScpWorldPoint newTilePoint = ScpWorldPoint.CreateWorld(newWorldPosition, parent, parent, -1, false);
                
                // The ID is the tile's position in the list, which matches the row-major index x +
                // y * columns that the brick fillers use.
                int newTileID = meshTiles.Count;
                Vector2 indexOnSurface = new Vector2(surfaceX, surfaceY);

                MeshTile meshTile = new MeshTile(newTileID, indexOnSurface, 1, newTilePoint, parent,
                    horizontalWorldDirection, verticalWorldDirection, adaptedTileSize, fillSurface.GetWorldSurfaceNormal());

                meshTiles.Add(meshTile);
            }
        }

        return meshTiles;
    }
    
    /// <summary>
    /// Rounds the tile count up so each tile is no larger than the base size. For example, a
    /// surface 1.0 wide with base 0.3 needs ceil(3.33) = 4 tiles of 0.25. If a size still exceeds
    /// the base times tileMaxSizeFactor, one more tile is added on that axis.
    /// </summary>
    private Vector2 GetAdaptedTileSize(Vector2 surfaceSize, Vector2 tileBaseSize, float tileMaxSizeFactor, float tileMinSizeFactor)
    {
        Vector2 potentialTileCount = new Vector2(Mathf.Ceil(surfaceSize.x / tileBaseSize.x), Mathf.Ceil(surfaceSize.y / tileBaseSize.y));
        Vector2 potentialTileSize = new Vector2(surfaceSize.x / potentialTileCount.x, surfaceSize.y / potentialTileCount.y);
        
        if (potentialTileSize.x > tileBaseSize.x * tileMaxSizeFactor)
        {
            potentialTileCount.x++;
            potentialTileSize.x = surfaceSize.x / potentialTileCount.x;
        }
        
        if (potentialTileSize.y > tileBaseSize.y * tileMaxSizeFactor)
        {
            potentialTileCount.y++;
            potentialTileSize.y = surfaceSize.y / potentialTileCount.y;
        }
        
        return potentialTileSize;
    }

    public override void FillTileMeshSurfaceWithSurfaceBricks(TileMeshSurface tileMeshSurface, ScpSurfaceFillingParam fillingParam)
    {
        ScpTileSurfaceFillingParam tileSurfaceFillingParam = fillingParam as ScpTileSurfaceFillingParam;
        if (tileSurfaceFillingParam == null)
        {
            Log.Error("The filling param is not a ScpTileSurfaceFillingParam");
            return;
        }
        
        int filterJointFillingParamID = tileSurfaceFillingParam.GetJointFillingParamID();
        // The null-conditional makes a missing library behave like an unknown ID: a warning is
        // logged and the bricks are left unchanged.
        ScpSurfaceFillingParam filterJointFillingParam = ScpLibManager.GetSurfaceFillingParamLib()?.GetSurfaceFillingParamByID(filterJointFillingParamID);
        if (filterJointFillingParam == null)
        {
            Log.Warning("The joint filling param is not found (id:" + filterJointFillingParamID + ")");
            return;
        }

        float filterJointNormalSurfaceOffset = tileSurfaceFillingParam.GetJointFillingParamOffset();
        // Only the bricks already added to the surface at this point receive the offset.
        foreach(TileMeshBrick meshBrick in tileMeshSurface.GetMeshBricks())
        {
            meshBrick.SetNormalSurfaceOffset(filterJointNormalSurfaceOffset);
        }
    }
}
