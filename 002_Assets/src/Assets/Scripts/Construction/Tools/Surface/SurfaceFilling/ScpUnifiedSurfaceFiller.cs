/*
 * Fills a surface with a single texture. DivideSurfaceIntoTiles returns one mesh tile, with ID 0
 * and index (0,0), built from the whole surface. It ignores both the param and
 * textureSizeModifier. The brick step then turns every tile into one brick that uses the param's
 * texture.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScpUnifiedSurfaceFiller : ScpSurfaceFiller
{
    public override List<MeshTile> DivideSurfaceIntoTiles(ScpSurface surface, ScpSurfaceFillingParam fillingParam, float textureSizeModifier)
    {   
        MeshTile meshTile = new MeshTile(0, Vector2.zero, surface, 1);
        List<MeshTile> result = new List<MeshTile>();
        result.Add(meshTile);
        
        return result;
    }
    
    /// <summary>
    /// Each brick covers one tile at size Vector2.one, with no rotation and no mirroring. A param
    /// of any other type logs an error and adds nothing.
    /// </summary>
    public override void FillTileMeshSurfaceWithSurfaceBricks(TileMeshSurface tileMeshSurface, ScpSurfaceFillingParam fillingParam)
    {
        ScpUnifiedSurfaceFillingParam unifiedFillingParam = fillingParam as ScpUnifiedSurfaceFillingParam;
        
        if (unifiedFillingParam == null)
        {
            Debug.LogError("The filling param is not a ScpUnifiedSurfaceFillingParam");
            return;
        }
        
        foreach (MeshTile meshTile in tileMeshSurface.GetMeshTiles())
        {
            ScpSurface meshTileSurface = meshTile.GetTileSurface();
            
            List<MeshTile> filledTiles = new List<MeshTile>();
            filledTiles.Add(meshTile);
            float vertexRotation = 0;
            bool mirrorY = false;
            bool mirrorX = false;
            
            TileMeshBrick tileMeshBrick = new TileMeshBrick(filledTiles, unifiedFillingParam.GetTextureID(), meshTileSurface, Vector2.one, vertexRotation, mirrorX, mirrorY, true);
            tileMeshSurface.AddMeshBrick(tileMeshBrick);
        }
    }
}
