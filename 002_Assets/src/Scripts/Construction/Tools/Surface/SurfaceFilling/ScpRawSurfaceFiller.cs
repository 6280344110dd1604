using System.Collections.Generic;
using UnityEngine;

/**
 * <summary>Manages the raw filling of surfaces, with a single brick representing the textureID and raw surface of all 
 * surfaces.</summary>
 */
public class ScpRawSurfaceFiller : ScpSurfaceFiller
{
    /**
     * <summary>Gets the tiles of the given surface to fill.</summary>
     * <param name="surface">The surface to get the tiles from.</param>
     * <param name="fillingParam">The hierarchical params of the filling that helps create the tiles.</param>
     * <param name="textureSizeModifier">The texture size modifier.</param>
     * <returns>The list of the tiled surfaces.</returns>
     */
    public override List<MeshTile> DivideSurfaceIntoTiles(ScpSurface surface, 
                                                          ScpSurfaceFillingParam fillingParam, 
                                                          float textureSizeModifier)
    {
        // For raw, we don't want to divide the surface into tiles
        List<MeshTile> tiledSurfaces = new List<MeshTile>();
        // The whole surface becomes a single tile. The filling param and texture size modifier are
        // not read.
        tiledSurfaces.Add(new MeshTile(0,
                                        Vector2.zero,
                                        surface,
                                        1));
        return tiledSurfaces;
    }

    /**
     * <summary>Fills the tiles of a tileMeshSurface with bricks.</summary>
     * <param name="tileMeshSurface">The tileMeshSurface to add bricks to.</param>
     * <param name="fillingParam">The filling param of the brick that helps create the bricks.</param>
     */
    public override void FillTileMeshSurfaceWithSurfaceBricks(TileMeshSurface tileMeshSurface, 
                                                              ScpSurfaceFillingParam fillingParam)
    {
        var rawSurfaceFillingParam = fillingParam as ScpRawSurfaceFillingParam;
        // A param of the wrong type is logged and no brick is added.
        if(rawSurfaceFillingParam == null)
        {
            Debug.LogError("The filling param is not a ScpRawSurfaceFillingParam");
            return;
        }
        
        // With raw surface filling, we just allocate all the surface to a single brick
        foreach(var tileMeshSurfaceMeshTile in tileMeshSurface.GetMeshTiles())
        {
            ScpSurface tileSurface = tileMeshSurfaceMeshTile.GetTileSurface();
            List<MeshTile> meshTiles = new List<MeshTile>();
            meshTiles.Add(tileMeshSurfaceMeshTile);
            // Each tile becomes one brick with its own surface, size (1, 1), rotation 0 and no
            // mirroring. With tiles from DivideSurfaceIntoTiles this gives one brick for the whole
            // surface.
            TileMeshBrick brickElement = new TileMeshBrick(meshTiles, 
                                                           rawSurfaceFillingParam.GetTextureID(), 
                                                           tileSurface, 
                                                           Vector2.one,
                                                           0,
                                                           false,
                                                           false,
                                                           false);
            tileMeshSurface.AddMeshBrick(brickElement);
        }
    }
}
