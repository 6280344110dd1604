using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;
using Object = System.Object;

/**
 * <summary>Manages the dry stone filling of surfaces.</summary>
 */
public class ScpDryStoneFiller : ScpTileSurfaceFiller
{
    /**
     * <summary>Fills the tiles of a tileMeshSurface with bricks.</summary>
     */
    public override void FillTileMeshSurfaceWithSurfaceBricks(TileMeshSurface tileMeshSurface, 
                                                              ScpSurfaceFillingParam fillingParam)
    {
        // Runs the base tile-filler step before the dry stone passes below.
        base.FillTileMeshSurfaceWithSurfaceBricks(tileMeshSurface, fillingParam);
        var tileSurfaceFillingParam = fillingParam as ScpTileSurfaceFillingParam;
        // A param of the wrong type is logged and the method returns before any dry stone brick is
        // placed.
        if(tileSurfaceFillingParam == null)
        {
            Log.Error("The filling param is not a ScpTileSurfaceFillingParam");
            return;
        }
        List<SurfaceFillingBrick> possibleBricks = tileSurfaceFillingParam.GetAllPossibleBricks();
        Vector2 maxBrickSize = tileSurfaceFillingParam.GetMaxBrickSize();
        Vector2 gridSize = tileMeshSurface.GetMeshTileGridSize();
        int linePrefillSeparation = (fillingParam as DryStoneFillingParam).GetLinePrefillSeparation();
        int maxDownOffset = (fillingParam as DryStoneFillingParam).GetMaxDownOffset();
        // Prefilling must come before the final sweep. The sweep only touches tiles that are still
        // unfilled, so bricks seeded along the prefill lines and columns are kept, and the sweep
        // fills only the gaps between them.
        PrefillGrid(linePrefillSeparation, maxDownOffset, possibleBricks, maxBrickSize, tileMeshSurface, gridSize);
        FillRemainingSpaceInGrid(possibleBricks, maxBrickSize, tileMeshSurface, gridSize);
    }

    /**
     * <summary>Fills the rest of the space left in the grid with the possible bricks.</summary>
     * <param name="possibleBricks">The possible bricks to fill the surface with.</param>
     * <param name="maxBrickSize">The maximum size of a brick in tiles.</param>
     * <param name="tileMeshSurface">The tile mesh surface to fill.</param>
     * <param name="gridSize">The size of the grid that holds the tiles.</param>
     */
    private void FillRemainingSpaceInGrid(List<SurfaceFillingBrick> possibleBricks, 
                                          Vector2 maxBrickSize,
                                          TileMeshSurface tileMeshSurface, 
                                          Vector2 gridSize)
    {
        // Visits every tile in row-major order, top line first, left to right.
        for(int line = 0; line < (int)gridSize.y; line++)
        {
            for(int column = 0; column < (int)gridSize.x; column++)
            {
                int index = column + line * (int)gridSize.x;
                // A brick placed earlier in this sweep can already cover tiles further along the
                // line or on the next lines, so those tiles are skipped.
                if(!tileMeshSurface.GetMeshTiles()[index].GetIsFilled())
                {
                    // This may place nothing if no brick fits. The tile then stays unfilled and
                    // the sweep moves on.
                    TryFillSpace(column, line, possibleBricks, maxBrickSize, tileMeshSurface, gridSize);
                }
            }
        }
    }

    /**
     * <summary>Attempts to fill the surface at the given position with the possible bricks.</summary>
     * <param name="x">The x position of the surface to fill.</param>
     * <param name="y">The y position of the surface to fill.</param>
     * <param name="possibleBricks">The possible bricks to fill the surface with.</param>
     * <param name="maxBrickSize">The maximum size of a brick in tiles.</param>
     * <param name="tileMeshSurface">The tile mesh surface to fill.</param>
     * <param name="gridSize">The size of the grid that holds the tiles.</param>
     */
    private void TryFillSpace(int x, 
                              int y,
                              List<SurfaceFillingBrick> possibleBricks,
                              Vector2 maxBrickSize, 
                              TileMeshSurface tileMeshSurface, 
                              Vector2 gridSize)
    {
        // The origin tile is expected to be unfilled. Both callers check this before calling, and
        // GetMaxAvailableSurface starts from a 1x1 area without checking it again.
        Vector2 origin = new Vector2(x, y);
        
        // Compute max available surface at current position
        Vector2 maxAvailableSurface = GetMaxAvailableSurface(tileMeshSurface.GetMeshTiles(), 
                                                             gridSize, 
                                                             new Vector2(x, y), 
                                                             maxBrickSize);
        
        // Pick a brick fitting the available surface, with the possible bricks and their respective sizes and 
        // probabilities
        (Vector2 chosenBrickSize, 
         SurfaceFillingBrick pickedBrick) = PickBrickFittingSurface(possibleBricks, 
                                                                    maxAvailableSurface,
                                                                    tileMeshSurface.GetMeshTiles(),
                                                                    origin,
                                                                    gridSize);
        
        // A null brick comes back when no size of any brick fits the free rectangle, or from the
        // picker's fallback.
        if(pickedBrick == null)
        {
            // No brick fits the available surface, we surrender
            return;
        }
        
        // Create a new brick with the new picked brick
        CreateBrick(tileMeshSurface, gridSize, new Vector2(x, y), chosenBrickSize, pickedBrick);
    }

    /**
     * <summary>Gets all the possible brick sizes in tiles for a given brick.</summary>
     * <param name="brick">The brick for which retrieve all possible brick sizes in tiles.</param>
     * <param name="maxAvailableSurface">The maximum available surface.</param>
     * <returns>The possible brick sizes in tiles.</returns>
     */
    private List<Vector2> GetPossibleBrickSizeInAvailableSurface(SurfaceFillingBrick brick,
                                                                 Vector2 maxAvailableSurface)
    {
        Vector2 minBrickSize = brick.GetMinSizeInTiles();
        Vector2 maxBrickSize = brick.GetMaxSizeInTiles();
        
        // The ratio comes from the minimum size, so preserved-ratio sizes are multiples of it. For
        // example, min (2, 1) gives ratio 2, which allows (2, 1), (4, 2), (6, 3).
        float ratio = minBrickSize.x / minBrickSize.y;
        List<Vector2> possibleBrickSizes = new List<Vector2>();
        // The limits are the smaller of the brick's own maximum and the free space. If the free
        // space is smaller than the brick's minimum on either axis, a loop never runs and the list
        // is empty.
        int maxY = Mathf.Min((int)maxBrickSize.y, (int)maxAvailableSurface.y);
        int maxX = Mathf.Min((int)maxBrickSize.x, (int)maxAvailableSurface.x);
        // Every whole-tile size from the minimum to the clamped maximum is listed, with both ends
        // included. For example, min (2, 1), max (6, 3) and free (5, 2) give x in 2..5 and y in
        // 1..2: 8 sizes, or only (2, 1) and (4, 2) when the ratio is preserved.
        for(int y = (int)minBrickSize.y; y <= maxY; y++)
        {
            for(int x = (int)minBrickSize.x; x <= maxX; x++)
            {
                if(brick.GetShouldPreserveRatio())
                {
                    // x / y is a float division, so it is compared with AlmostEqual instead of ==.
                    if(((float)x / y).AlmostEqual(ratio))
                    {
                        possibleBrickSizes.Add(new Vector2(x, y));
                    }
                }
                else
                {
                    possibleBrickSizes.Add(new Vector2(x, y));
                }
            }
        }
        
        return possibleBrickSizes;
    }

    /**
     * <summary>Gets the max brick size for a given brick and max available surface.</summary>
     * <param name="brick">The brick for which computes the max brick size.</param>
     * <param name="maxAvailableSurface">The maximum available surface.</param>
     * <returns>The max brick size.</returns>
     */
    private Vector2 GetMaxBrickSizeInAvailableSurface(SurfaceFillingBrick brick,
                                                      Vector2 maxAvailableSurface)
    {
        Vector2 minBrickSize = brick.GetMinSizeInTiles();
        Vector2 maxBrickSize = brick.GetMaxSizeInTiles();
        float ratio = minBrickSize.x / minBrickSize.y;
        if(maxBrickSize.x <= maxAvailableSurface.x && maxBrickSize.y <= maxAvailableSurface.y)
        {
            return maxBrickSize;
        }

        if(brick.GetShouldPreserveRatio())
        {
            if(maxBrickSize.x > maxBrickSize.y)
            {
                for(int x = (int)maxAvailableSurface.x - 1; x >= (int)minBrickSize.x; x--)
                {
                    float y = x / ratio;
                    if(y - Mathf.Ceil(y) == 0)
                    {
                        return new Vector2(x, y);
                    }
                }
            }
            else
            {
                for(int y = (int)maxAvailableSurface.y - 1; y >= (int)minBrickSize.y; y--)
                {
                    float x = y * ratio;
                    if(x - Mathf.Ceil(x) == 0)
                    {
                        return new Vector2(x, y);
                    }
                }
            }
        }

        if(maxBrickSize.x > maxAvailableSurface.x)
        {
            maxBrickSize.x = maxAvailableSurface.x;
        }
        if(maxBrickSize.y > maxAvailableSurface.y)
        {
            maxBrickSize.y = maxAvailableSurface.y;
        }
        return maxBrickSize;
    }

    /**
     * <summary>Computes the list of neighbouring meshTiles of a given rect composed of many meshTiles.</summary>
     * <param name="meshTiles">The meshTiles grid.</param>
     * <param name="origin">The origin of the rect.</param>
     * <param name="size">The size of the rect.</param>
     * <param name="includeCorners">Whether to include corners in the neighbouring meshTiles.</param>
     * <param name="gridSize">The size of the grid that holds the meshTiles.</param>
     * <returns>The list of neighbouring meshTiles (without diagonals).</returns>
     */
    private List<MeshTile> GetNeighbouringMeshTiles(List<MeshTile> meshTiles, 
                                                    Vector2 origin, 
                                                    Vector2 size, 
                                                    bool includeCorners,
                                                    Vector2 gridSize)
    {
        List<MeshTile> neighbouringMeshTiles = new List<MeshTile>();
        // Walks a ring one tile wider than the rect on every side, from -1 to size, with both ends
        // included.
        for(int y = -1; y <= (int)size.y; y++)
        {
            for(int x = -1; x <= (int)size.x; x++)
            {
                // True for cells outside the rect, meaning the ring around it. Cells inside the
                // rect are skipped.
                bool isLimitY = x < 0 || x >= size.x || y < 0 || y >= size.y;
                // These are the four diagonal cells of the ring. For a (2, 1) rect the ring has 10
                // cells, and 6 remain once these corners are dropped.
                bool isCorner = (x == -1 && y == -1) || (x == -1 && y == size.y) || (x == size.x && y == -1) || (x == size.x && y == size.y);
                if(!isLimitY || (!includeCorners && isCorner))
                {
                    continue;
                }
                
                int index = (int)origin.x + x + ((int)origin.y + y) * (int)gridSize.x;
                // A flattened index before the start or past the end of the list is dropped, which
                // covers the ring above the first line and below the last line.
                if(index >= meshTiles.Count || index < 0)
                {
                    continue;
                }
                neighbouringMeshTiles.Add(meshTiles[index]);
            }
        }
        return neighbouringMeshTiles;
    }

    /**
     * <summary>Gets the sizes of all the neighbouring tiles of a given rect composed of many meshTiles.</summary>
     * <param name="meshTiles">The meshTiles grid.</param>
     * <param name="origin">The origin of the rect.</param>
     * <param name="size">The size of the rect.</param>
     * <param name="includeCorners">Whether to include corners in the neighbouring meshTiles.</param>
     * <param name="gridSize">The size of the grid that holds the meshTiles.</param>
     * <returns>The list of neighbouring meshTiles sizes.</returns>
     */
    private List<Vector2> GetNeighbouringTilesSizes(List<MeshTile> meshTiles, 
                                                    Vector2 origin, 
                                                    Vector2 size, 
                                                    bool includeCorners,
                                                    Vector2 gridSize)
    {
        List<MeshTile> neighbouringMeshTiles = GetNeighbouringMeshTiles(meshTiles, 
                                                                        origin, 
                                                                        size, 
                                                                        includeCorners, 
                                                                        gridSize);
        List<Vector2> neighbouringTilesSizes = new List<Vector2>();
        
        foreach(var neighbouringMeshTile in neighbouringMeshTiles)
        {
            TileMeshBrick parentBrickElement = neighbouringMeshTile.GetParentBrickElement();
            // Tiles not yet owned by a brick add no size. A neighbouring brick adds its size once
            // for every tile it has in the ring, so a brick touching along two tiles counts twice.
            if(parentBrickElement != null)
            {
                var brickSize = parentBrickElement.GetBrickSize();
                neighbouringTilesSizes.Add(brickSize);
            }
        }
        
        return neighbouringTilesSizes;
    }
    
    /**
     * <summary>Picks a brick fitting the surface with their respective sizes and probability.</summary>
     * <param name="possibleBricks">The possible bricks to pick from.</param>
     * <param name="maxAvailableSurface">The maximum available surface.</param>
     * <returns>The picked brick.</returns>
     */
    private (Vector2 brickSize, SurfaceFillingBrick brick) PickBrickFittingSurface(List<SurfaceFillingBrick> possibleBricks, 
                                                                                   Vector2 maxAvailableSurface,
                                                                                   List<MeshTile> meshTiles,
                                                                                   Vector2 originPos,
                                                                                   Vector2 gridSize)
    {
        List<BrickSizeAndProbability> possibleBricksAndSizes = new List<BrickSizeAndProbability>();
        float totalAvailableProbabilities = 0;
        foreach(SurfaceFillingBrick brick in possibleBricks)
        {
            // Sizes are limited by both the brick's size range and the free rectangle. A brick
            // with no fitting size is left out of the draw.
            List<Vector2> possibleBrickSizes = GetPossibleBrickSizeInAvailableSurface(brick, maxAvailableSurface);
            if(possibleBrickSizes.Count == 0)
            {
                continue;
            }

            foreach(Vector2 possibleBrickSize in possibleBrickSizes)
            {
                var newBrickAndSize = new BrickSizeAndProbability();
                newBrickAndSize.brick = brick;
                newBrickAndSize.size = possibleBrickSize;
                // Each fitting size gets the brick's full probability, so a brick with more
                // fitting sizes has more total weight in the draw.
                newBrickAndSize.probability = brick.GetProbability();
                
                var neighbouringTilesSizes = GetNeighbouringTilesSizes(meshTiles, 
                                                                       originPos,
                                                                       possibleBrickSize,
                                                                       false,
                                                                       gridSize);
                
                // Lower probability of picking a brick if a neighbour has the same size
                foreach(var neighbourSize in neighbouringTilesSizes)
                {
                    // Sizes are floats, so they count as equal when both axes differ by at most
                    // 0.1.
                    bool isSameSize = neighbourSize - possibleBrickSize is { x: >= -0.1f and <= 0.1f, y: >= -0.1f and <= 0.1f};
                    if(isSameSize)
                    {
                        // The division is applied once per matching neighbour tile. For example,
                        // probability 1 with factor 2 and two matching tiles ends at 0.25.
                        newBrickAndSize.probability /= brick.GetRepulseSameSizeFactor();
                    }
                }
                
                possibleBricksAndSizes.Add(newBrickAndSize);
                totalAvailableProbabilities += newBrickAndSize.probability;
            }
        }

        // An empty list means nothing fits here. The caller gets a null brick and leaves the tile
        // unfilled.
        if(possibleBricksAndSizes.Count == 0)
        {
            Log.Warning("No brick fitting the max available surface " + 
                                              maxAvailableSurface + " / " + possibleBricks.Count + " / " + 
                                              maxAvailableSurface);
            return (Vector2.zero, null);
        }
        
        // Choose a brick fitting the current position
        float randomProbability = UnityEngine.Random.Range(0, totalAvailableProbabilities);
        float currentProbability = 0;
        foreach(var brickAndSize in possibleBricksAndSizes)
        {
            currentProbability += brickAndSize.probability;
            // <= lets a roll equal to the total still select the last entry.
            if(randomProbability <= currentProbability)
            {
                return (brickAndSize.size, brickAndSize.brick);
            }
        }
        // Uses the same shape as the no-fit result, so the caller treats it as no brick placed.
        return (Vector2.zero, null);
    }

    /**
     * <summary>Gets the maximum available surface at the given position.</summary>
     * <param name="meshTiles">The grid of meshTiles.</param>
     * <param name="gridSize">The size of the grid that holds the meshTiles in tiles.</param>
     * <param name="origin">The position in the grid to get the maximum available surface at in tiles.</param>
     * <param name="maxSize">The maximum size of the surface to get in tiles.</param>
     * <returns>The size of maximum available surface in tiles.</returns>
     */
    private Vector2 GetMaxAvailableSurface(List<MeshTile> meshTiles, 
                                           Vector2 gridSize, 
                                           Vector2 origin,
                                           Vector2 maxSize)
    {
        // Starts from the origin tile alone, which the callers have already checked is unfilled.
        Vector2 maxAvailableSurface = new Vector2(1, 1);
        
        // Prioritizing the diagonal expansion first, if it's possible, apply it until it's not possible anymore..
        Vector2 diagonalSize = new Vector2(1, 1);
        // Grows a square first. The single-axis growth below then starts from that square.
        while(IsSurfaceExpansionPossible(meshTiles, gridSize, origin, maxAvailableSurface, diagonalSize, maxSize))
        {
            // For example, a free area 3 wide and 5 tall with maxSize (4, 4) grows to 3x3 here. X
            // growth stays 3x3, Y growth reaches 3x4, and 3x4 is returned.
            maxAvailableSurface += diagonalSize;
        }
        
        // ... Then compute the surface by applying the x axis expansion ...
        Vector2 maxAvailableSurfaceX = maxAvailableSurface;
        Vector2 directionXSize = new Vector2(1, 0);
        while(IsSurfaceExpansionPossible(meshTiles, gridSize, origin, maxAvailableSurfaceX, directionXSize, maxSize))
        {
            maxAvailableSurfaceX += directionXSize;
        }
        
        // ... And the y axis expansion.
        Vector2 maxAvailableSurfaceY = maxAvailableSurface;
        Vector2 directionYSize = new Vector2(0, 1);
        while(IsSurfaceExpansionPossible(meshTiles, gridSize, origin, maxAvailableSurfaceY, directionYSize, maxSize))
        {
            maxAvailableSurfaceY += directionYSize;
        }
        
        // Return the biggest surface possible.
        if(maxAvailableSurfaceX.x * maxAvailableSurfaceX.y > maxAvailableSurfaceY.x * maxAvailableSurfaceY.y)
        {
            return maxAvailableSurfaceX;
        }
        return maxAvailableSurfaceY;
    }
    
    /**
     * <summary>Checks if the surface expansion in the given direction should be possible.</summary>
     * <param name="meshTiles">The meshTiles grid.</param>
     * <param name="gridSize">The size of the grid that holds the meshTiles in tiles.</param>
     * <param name="surfaceOrigin">The origin of the surface to is currently being expanded.</param>
     * <param name="currentSize">The current size of the surface in tiles.</param>
     * <param name="expansionDirection">The direction of the expansion in tiles.</param>
     * <param name="maxSize">The maximum size of the surface to get in tiles.</param>
     * <returns>True if the expansion is possible, false otherwise.</returns>
     */
    private bool IsSurfaceExpansionPossible(List<MeshTile> meshTiles,
                                            Vector2 gridSize,
                                            Vector2 surfaceOrigin,
                                            Vector2 currentSize,
                                            Vector2 expansionDirection,
                                            Vector2 maxSize)
    {
        // We check if the surface is within bounds
        if(surfaceOrigin.x + currentSize.x + expansionDirection.x > gridSize.x ||
           surfaceOrigin.y + currentSize.y + expansionDirection.y > gridSize.y)
        {
            return false;
        }

        // Keeps the surface within the maximum brick size, so later size listing never needs more
        // than this.
        if(currentSize.x + expansionDirection.x > maxSize.x || currentSize.y + expansionDirection.y > maxSize.y)
        {
            return false;
        }
        
        // We go through the tiles that are contained in the expansion line
        // At x axis
        if(expansionDirection.x != 0)
        {
            // The new column is the first one past the current rect. Its height includes the y
            // growth, so a diagonal step also checks the corner tile.
            int tileX = (int)(surfaceOrigin.x + currentSize.x);
            Vector2 lineSurfaceOrigin = new Vector2(tileX, surfaceOrigin.y);
            Vector2 lineSurfaceSize = new Vector2(1, currentSize.y + expansionDirection.y);
            if(!IsSurfaceAvailable(meshTiles, gridSize, lineSurfaceOrigin, lineSurfaceSize))
            {
                return false;
            }
        }
        
        // At y axis
        if(expansionDirection.y != 0)
        {
            int tileY = (int)(surfaceOrigin.y + currentSize.y);
            Vector2 lineSurfaceOrigin = new Vector2(surfaceOrigin.x, tileY);
            // The new row's width includes the x growth. In a diagonal step the corner tile is
            // checked by both tests.
            Vector2 lineSurfaceSize = new Vector2(currentSize.x + expansionDirection.x, 1);
            if(!IsSurfaceAvailable(meshTiles, gridSize, lineSurfaceOrigin, lineSurfaceSize))
            {
                return false;
            }
        }
        
        return true;
    }

    /**
     * <summary>Checks if a surface is available to be filled.</summary>
     * <param name="meshTiles">The grid of meshTiles.</param>
     * <param name="gridSize">The grid size.</param>
     * <param name="surfaceOrigin">The origin of the surface to check, in tiles.</param>
     * <param name="surfaceSize">The size of the surface to check in tiles.</param>
     * <returns>True if the surface is available, false otherwise.</returns>
     */
    private bool IsSurfaceAvailable(List<MeshTile> meshTiles, 
                                    Vector2 gridSize, 
                                    Vector2 surfaceOrigin,
                                    Vector2 surfaceSize)
    {
        // There is no bounds check here. Callers must keep the rect inside the grid, as
        // IsSurfaceExpansionPossible does before calling.
        for(int y = (int) surfaceOrigin.y; y < (int)(surfaceOrigin.y + surfaceSize.y); y++)
        {
            for(int x = (int) surfaceOrigin.x; x < (int)(surfaceOrigin.x + surfaceSize.x); x++)
            {
                int index = x + y * (int)gridSize.x;
                if(meshTiles[index].GetIsFilled())
                {
                    return false;
                }
            }
        }
        return true;
    }
    
    /**
     * <summary>Creates a brick at the given position with the given size.</summary>
     * <param name="tileMeshSurface">The tile mesh surface to create the brick on.</param>
     * <param name="gridSize">The size of the grid that holds the meshTiles.</param>
     * <param name="brickOrigin">The location of the brick in tiles.</param>
     * <param name="brickSize">The size of the brick in tiles.</param>
     * <param name="pickedBrick">The brick to use as reference to create all details of the new brick.</param>
     */
    private void CreateBrick(TileMeshSurface tileMeshSurface, 
                             Vector2 gridSize,
                             Vector2 brickOrigin,
                             Vector2 brickSize,
                             SurfaceFillingBrick pickedBrick)
    {
        // Fill the meshTiles with the new brick and keep the meshTiles affected
        List<MeshTile> meshTiles = tileMeshSurface.GetMeshTiles();
        // These are the tiles the new brick owns, in row-major order.
        List<MeshTile> newlyFilledMeshTiles = new List<MeshTile>();
        
        // Extract neighbouring meshTiles and their surface to merge them
        List<ScpSurface> splitSurfacesForEachLine = new List<ScpSurface>();
        ScpSurface totalSurface = null;
        int startX = (int)brickOrigin.x;
        int endX = (int)(brickOrigin.x + brickSize.x);;
        for(int y = (int)brickOrigin.y; y < (int)(brickOrigin.y + brickSize.y); y++)
        {
            ScpSurface currentLineSurface = null;
            for(int x = startX; x < endX; x++)
            {
                int index = x + y * (int)gridSize.x;
                // A tile past the end of the list is logged and skipped. The brick is still
                // created with the tiles that exist.
                if(index >= meshTiles.Count)
                {
                    Log.Error("Index out of range " + index + " / " + meshTiles.Count);
                    continue;
                }

                newlyFilledMeshTiles.Add(meshTiles[index]);
                if(currentLineSurface == null)
                {
                    // The first tile's surface is cloned, and later tiles are merged into that
                    // clone, so the first tile's own surface object is never the merge target.
                    currentLineSurface = meshTiles[index].GetTileSurface().Clone();
                }
                else
                {
                    currentLineSurface.MergeInto(meshTiles[index].GetTileSurface(), true);
                }
                // Marking tiles filled here is what makes later expansions, prefill checks and the
                // sweep skip them.
                meshTiles[index].SetIsFilled(true);
            }
            
            // A row ends up null only when every tile in it was skipped as out of range.
            if(currentLineSurface == null)
            {
                Log.Error("currentLineSurface is null");
            }
            
            // Keep track of the total surface that will make the brick polygon
            splitSurfacesForEachLine.Add(currentLineSurface);
        }

        // The rows are merged in order, top to bottom, into the single surface that becomes the
        // brick's polygon.
        foreach(ScpSurface lineSurface in splitSurfacesForEachLine)
        {
            if(totalSurface == null)
            {
                totalSurface = lineSurface.Clone();
            }
            else
            {
                totalSurface.MergeInto(lineSurface, true);
            }
        }

        // Rotation and mirroring are drawn once per brick. Mirroring is always false unless the
        // brick allows it.
        float randomVerticesRotation = pickedBrick.GetRandomVerticesRotation();
        bool randomMirrorX = pickedBrick.GetRandomMirrorX();
        bool randomMirrorY = pickedBrick.GetRandomMirrorY();
        if(totalSurface == null)
        {
            Log.Error("totalSurface is null");
        }
        
        // The brick size stored here, in tiles, is what GetNeighbouringTilesSizes reads back to
        // lower the chance of a same-sized neighbour.
        TileMeshBrick newBrick = new TileMeshBrick(newlyFilledMeshTiles, 
                                                   pickedBrick.GetTextureID(), 
                                                   totalSurface,
                                                   brickSize, 
                                                   randomVerticesRotation, 
                                                   randomMirrorX, 
                                                   randomMirrorY, 
                                                   false);
        tileMeshSurface.AddMeshBrick(newBrick);
    }
    
    /**
     * <summary>Prefills the grid with bricks, with a separation between lines and columns of bricks.</summary>
     * <param name="linePrefillSeparation">The separation between lines and columns of bricks to prefill.</param>
     * <param name="maxDownOffset">The maximum down offset of bricks per lines/ column.</param>
     * <param name="possibleBricks">The possible bricks to prefill with.</param>
     * <param name="maxBrickSize">The maximum size of a brick in tiles.</param>
     * <param name="tileMeshSurface">The tile mesh surface to prefill.</param>
     * <param name="gridSize">The size of the grid that holds the tiles.</param>
     */
    private void PrefillGrid(int linePrefillSeparation,
                             int maxDownOffset,
                             List<SurfaceFillingBrick> possibleBricks, 
                             Vector2 maxBrickSize,
                             TileMeshSurface tileMeshSurface, 
                             Vector2 gridSize)
    {
        // A separation of 0 turns prefilling off. It also avoids the modulo by zero below.
        if(linePrefillSeparation == 0)
        {
            return;
        }
        
        for(int lineY = 0; lineY < (int)gridSize.y; lineY++)
        {
            if(lineY % linePrefillSeparation != 0)
            {
                continue;
            }

            PrefillLineOrColumn(maxDownOffset, -1, lineY, possibleBricks, maxBrickSize, tileMeshSurface, gridSize);
        }

        // Columns are seeded after lines, so a column skips tiles already taken by line bricks.
        for(int columnX = 0; columnX < (int)gridSize.x; columnX++)
        {
            if(columnX % linePrefillSeparation != 0)
            {
                continue;
            }

            PrefillLineOrColumn(maxDownOffset, columnX, -1, possibleBricks, maxBrickSize, tileMeshSurface, gridSize);
        }
    }

    /**
     * <summary>Prefills a line or a column of tiles with bricks.</summary>
     * <param name="maxDownOffset">The maximum down offset of bricks per lines/column.</param>
     * <param name="columnX">The column to prefill. Use -1 to prefill lines.</param>
     * <param name="lineY">The line to prefill. Use -1 to priefill columns.</param>
     * <param name="possibleBricks">All the bricks possible to fill the surface.</param>
     * <param name="maxBrickSize">The maximum size allowed to create new bricks</param>
     * <param name="tileMeshSurface">The tileMeshSurface that holds meshTiles to fill.</param>
     * <param name="gridSize">The grid size of the tileMeshSurface.</param>
     */
    private void PrefillLineOrColumn(int maxDownOffset,
                                     int columnX,
                                     int lineY, 
                                     List<SurfaceFillingBrick> possibleBricks,
                                     Vector2 maxBrickSize,
                                     TileMeshSurface tileMeshSurface, 
                                     Vector2 gridSize)
    {
        var meshTiles = tileMeshSurface.GetMeshTiles();
        // A line (columnX == -1) has one slot per grid column, and a column has one slot per grid
        // row.
        int maxBrickCountInLineOrColumn = columnX == -1 ? (int)gridSize.x : (int)gridSize.y;
        for(int i = 0; i < maxBrickCountInLineOrColumn; i++)
        {
            int downOffset = Mathf.Min(columnX == -1 ? lineY : columnX, maxDownOffset);
            // The integer Random.Range excludes its upper bound, hence the + 1. The offset is
            // drawn again for each slot, so positions along one line vary independently.
            int currentDownOffset = Random.Range(0, downOffset + 1);
            // For columns the shift is toward lower x, and for lines toward lower y.
            int posX = columnX == -1 ? i : columnX - currentDownOffset;
            int posY = columnX == -1 ? lineY - currentDownOffset : i;
                    
            int index = posX + posY * (int)gridSize.x;
            // Occupied tiles are skipped, including those taken by an earlier shifted slot or by
            // the line pass.
            if(meshTiles[index].GetIsFilled())
            {
                continue;
            }

            TryFillSpace(posX, posY, possibleBricks, maxBrickSize, tileMeshSurface, gridSize);
        }
    }
}
