/*
 * Lays bricks across a tile grid, row by row, so that the joints shift from one row to the next.
 * The tile step in the base class runs first. The grid is then scanned row-major using index x + y
 * * width, and tiles that are already filled are skipped. A free tile starts a brick
 * brickSubdivisionCount tiles long. The first brick of each row is the exception: its length
 * cycles through 1..N from row to row. Bricks are clipped at the right edge. PickBrick chooses a
 * weighted candidate, and CreateBrick merges the covered tiles into a single brick.
 */
using System;
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;

public class ScpStandardBrickFiller : ScpTileSurfaceFiller
{
    public override void FillTileMeshSurfaceWithSurfaceBricks(TileMeshSurface tileMeshSurface, ScpSurfaceFillingParam fillingParam)
    {
        base.FillTileMeshSurfaceWithSurfaceBricks(tileMeshSurface, fillingParam);

        StandardBrickFillingParam standardBrickFillingParam = fillingParam as StandardBrickFillingParam;

        if (standardBrickFillingParam == null)
        {
            Log.Error("The filling param is not a StandardBrickFillingParam");
            return;
        }
        
        List<SurfaceFillingBrick> possibleBricks = standardBrickFillingParam.GetPossibleBricks();
        int brickSubdivisionCount = standardBrickFillingParam.GetBrickSubdivisionCount();
        Vector2 gridSize = tileMeshSurface.GetMeshTileGridSize();
        // The integer form of Random.Range excludes its upper bound, so this yields a value from 1
        // to brickSubdivisionCount.
        int firstBrickLength = UnityEngine.Random.Range(1, brickSubdivisionCount + 1);
        
        for(int y = 0; y < (int) gridSize.y; y++)
        {
            for (int x = 0; x < (int) gridSize.x; x++)
            {
                int index = x + y * (int) gridSize.x;
                // CreateBrick does not change x, so this filled check is what carries the scan
                // past the remaining tiles of the brick just laid.
                if (tileMeshSurface.GetMeshTiles()[index].GetIsFilled())
                {
                    continue;
                }

                int brickLength = brickSubdivisionCount;
                
                // Example with count 3, width 7 and first length 2: bricks cover tiles 0-1, then
                // 2-4, then 5-6, where the last is clipped from 3 to 2. The next row starts with a
                // length of 3, and the row after with 1.
                if (x == 0)
                {
                    brickLength = firstBrickLength;
                }
                
                if (x + brickLength > gridSize.x)
                {
                    brickLength = (int) gridSize.x - x;
                }
                
                SurfaceFillingBrick brick = PickBrick(possibleBricks, brickLength);
                
                // The tile stays unfilled, and the next x tries a full-length brick starting from
                // there.
                if (brick == null)
                {
                    Log.Warning("No brick found for the length " + brickLength);
                    continue;
                }
                
                CreateBrick(tileMeshSurface, brick, brickLength, ref x, y, gridSize);
            }
            
            firstBrickLength = NextBrickLength(firstBrickLength, brickSubdivisionCount);
        }
    }

    /// <summary>
    /// Keeps the bricks whose minimum and maximum width in tiles include brickLength, then makes a
    /// weighted draw over them. Example: weights 10 and 30 give a total of 40. A draw of 25 exceeds
    /// the running sum of 10 but not 40, so the second brick is chosen. Returns null when no brick
    /// fits.
    /// </summary>
    private SurfaceFillingBrick PickBrick(List<SurfaceFillingBrick> possibleBricks, int brickLength)
    {
        List<SurfaceFillingBrick> filteredBricks = new List<SurfaceFillingBrick>();
        float totalProbability = 0;
        
        foreach(SurfaceFillingBrick brick in possibleBricks)
        {
            Vector2 minSize = brick.GetMinSizeInTiles();
            Vector2 maxSize = brick.GetMaxSizeInTiles();
            
            if(brickLength >= minSize.x && brickLength <= maxSize.x)
            {
                filteredBricks.Add(brick);
                totalProbability += brick.GetProbability();
            }
        }
        
        if(filteredBricks.Count == 0) return null;
        
        float random = UnityEngine.Random.Range(0, totalProbability);
        float cumulativeProbability = 0;
        
        foreach(SurfaceFillingBrick brick in filteredBricks)
        {
            cumulativeProbability += brick.GetProbability();
            if(random <= cumulativeProbability)
            {
                return brick;
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// Steps 1, 2, ..., subdivisionCount and then wraps back to 1.
    /// </summary>
    private int NextBrickLength(int current, int subdivisionCount)
    {
        current++;
        if (current > subdivisionCount)
        {
            current = 1;
        }

        return current;
    }
    
    /// <summary>
    /// Takes brickLength tiles of row startY starting at startX, skipping any index past the end of
    /// the list. The first tile's surface is cloned and each later tile's surface is merged into
    /// that clone. Every taken tile is marked filled. A brick of brickLength by 1 tiles is then
    /// added, with a random rotation and mirroring.
    /// </summary>
    private void CreateBrick(TileMeshSurface tileMeshSurface, SurfaceFillingBrick fillingBrick, int brickLength, ref int startX, int startY, Vector2 gridSize)
    {
        List<MeshTile> meshTiles = tileMeshSurface.GetMeshTiles();
        List<MeshTile> filledMeshTiles = new List<MeshTile>();
        ScpSurface brickSurface = null;
                
        for (int currentBrickIndex = startX; currentBrickIndex < startX + brickLength; currentBrickIndex++)
        {
            int brickSourceIndex = currentBrickIndex + startY * (int) gridSize.x;
            if (brickSourceIndex < meshTiles.Count)
            { 
                MeshTile foundFilledMeshTile = meshTiles[brickSourceIndex];
                filledMeshTiles.Add(foundFilledMeshTile);
                if (brickSurface == null)
                {
                    brickSurface = foundFilledMeshTile.GetTileSurface().Clone();
                }
                else
                {
                    brickSurface.MergeInto(foundFilledMeshTile.GetTileSurface(), true);
                }
                        
                foundFilledMeshTile.SetIsFilled(true);
            }    
        }
                
        float vertexRotation = fillingBrick.GetRandomVerticesRotation();
        bool mirrorX = fillingBrick.GetRandomMirrorX();
        bool mirrorY = fillingBrick.GetRandomMirrorY();
             
        Vector2 brickSizeInTiles = new Vector2(brickLength, 1);
        TileMeshBrick tileMeshBrick = new TileMeshBrick(filledMeshTiles, fillingBrick.GetTextureID(), brickSurface,
            brickSizeInTiles, vertexRotation, mirrorX, mirrorY, false);
        tileMeshSurface.AddMeshBrick(tileMeshBrick);
    }
    
    private void AddRandomnessInMeshTilesLength(TileMeshSurface tileMeshSurface, float totalLength, float maxDeltaFactor)
    {
    }
}
