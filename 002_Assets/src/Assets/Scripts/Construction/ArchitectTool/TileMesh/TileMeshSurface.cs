using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One face of a tile mesh: the surface to fill, the grid of mesh tiles it is divided into and the bricks made of these tiles.
/// </summary>
public class TileMeshSurface
{
    //-------------- PROPERTIES --------------
    private ScpSurface outerSurface;
    private int faceDirection;
    private List<MeshTile> meshTiles = new List<MeshTile>();
    private List<TileMeshBrick> meshBricks = new List<TileMeshBrick>();

    //-------------- GETTERS/SETTERS --------------
    public ScpSurface GetOuterSurface()
    {
        return outerSurface;
    }

    public int GetFaceDirection()
    {
        return faceDirection;
    }

    public List<MeshTile> GetMeshTiles()
    {
        return meshTiles;
    }

    public void SetMeshTiles(List<MeshTile> newMeshTiles)
    {
        meshTiles = newMeshTiles;
    }

    public void AddMeshTile(MeshTile meshTile)
    {
        meshTiles.Add(meshTile);
    }

    public List<TileMeshBrick> GetMeshBricks()
    {
        return meshBricks;
    }

    public void SetMeshBricks(List<TileMeshBrick> newMeshBricks)
    {
        meshBricks = newMeshBricks;
    }

    public void AddMeshBrick(TileMeshBrick meshBrick)
    {
        meshBricks.Add(meshBrick);
    }

    // Columns and rows of the tile grid (tiles are stored row after row)
    public Vector2 GetMeshTileGridSize()
    {
        Vector2 gridSize = Vector2.zero;
        foreach (MeshTile meshTile in meshTiles)
        {
            Vector2 indexOnSurface = meshTile.GetIndexOnSurface();
            gridSize.x = Mathf.Max(gridSize.x, indexOnSurface.x + 1);
            gridSize.y = Mathf.Max(gridSize.y, indexOnSurface.y + 1);
        }

        return gridSize;
    }

    //-------------- FUNCTIONS --------------
    public TileMeshSurface(ScpSurface outerSurface, int faceDirection = 1)
    {
        this.outerSurface = outerSurface;
        this.faceDirection = faceDirection;
    }

    // Divides the surface into mesh tiles with the filler of the filling param, and fills them with bricks if asked
    public void GenerateMeshTiles(ScpSurfaceFillingParam fillingParam, bool shouldFillWithBricks, float textureScaleModifier, bool bDebug)
    {
        meshTiles.Clear();
        meshBricks.Clear();

        TileMeshBuilder tileMeshBuilder = TileMeshBuilder.GetRef();
        if (tileMeshBuilder == null)
        {
            return;
        }

        List<MeshTile> dividedMeshTiles = tileMeshBuilder.DivideSurfaceIntoTiles(outerSurface, fillingParam, textureScaleModifier);
        if (dividedMeshTiles != null)
        {
            meshTiles.AddRange(dividedMeshTiles);
        }

        if (bDebug)
        {
            foreach (MeshTile meshTile in meshTiles)
            {
                meshTile.GetTileSurface().DebugBorders(10f, Color.green);
            }
        }

        if (shouldFillWithBricks)
        {
            tileMeshBuilder.FillTileMeshSurfaceWithSurfaceBricks(this, fillingParam);
        }
    }

    // Bricks entirely inside a truncating surface are hidden, bricks crossing one are cut by it when meshed
    public void TruncateWith(List<ScpSurface> surfacesToTruncateWith, bool bDebug)
    {
        foreach (TileMeshBrick meshBrick in meshBricks)
        {
            ScpSurface brickSurface = meshBrick.GetAssociatedSurface();
            if (brickSurface == null)
            {
                continue;
            }

            SphereArea brickSphereArea = brickSurface.GetSphereArea(ESphereAreaContainingMode.CONTAINS_SHAPE);
            foreach (ScpSurface surfaceToTruncateWith in surfacesToTruncateWith)
            {
                if (surfaceToTruncateWith.GetSphereArea(ESphereAreaContainingMode.CONTAINED_IN_SHAPE).IsOtherSphereFullyInside(brickSphereArea))
                {
                    meshBrick.SetIsVisible(false);
                    break;
                }

                if (brickSphereArea.IntersectWith(surfaceToTruncateWith.GetSphereArea(ESphereAreaContainingMode.CONTAINS_SHAPE)))
                {
                    meshBrick.AddSurfaceToTruncateWith(surfaceToTruncateWith);
                }
            }

            if (bDebug && meshBrick.GetIsVisible() && meshBrick.GetSurfacesToTruncateWith().Count > 0)
            {
                brickSurface.DebugBorders(10f, Color.red);
            }
        }
    }
}
