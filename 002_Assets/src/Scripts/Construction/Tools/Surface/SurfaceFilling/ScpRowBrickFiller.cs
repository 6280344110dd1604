using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;

/**
 * <summary>Manages the brick row filling of surfaces.</summary>
 */
public class ScpRowBrickFiller : ScpSurfaceFiller
{
    /**
     * <summary>Gets the tiles of the given surface to fill.</summary>
     * <param name="surface">The surface to get the tiles from.</param>
     * <param name="fillingParam">The hierarchical params of the filling that helps create the tiles.</param>
     * <param name="textureScaleModifier">The texture scale of the parent texturedSurface.</param>
     * <returns>The list of the tiled surfaces.</returns>
     */
    public override List<MeshTile> DivideSurfaceIntoTiles(ScpSurface surface,
                                                          ScpSurfaceFillingParam fillingParam,
                                                          float textureScaleModifier){ return new List<MeshTile>(); }

    /**
     * <summary>Fills the tiles of a tileMeshSurface with bricks.</summary>
     * <param name="tileMeshSurface">The tileMeshSurface to add bricks to.</param>
     * <param name="fillingParam">The filling param of the brick that helps create the bricks.</param>
     */
    public override void FillTileMeshSurfaceWithSurfaceBricks(TileMeshSurface tileMeshSurface, 
                                                              ScpSurfaceFillingParam fillingParam)
    {
        // A param of the wrong type is logged and no brick or tile is created.
        ScpRowBrickFillingParam rowBrickFillingParam = fillingParam as ScpRowBrickFillingParam;
        if(rowBrickFillingParam == null)
        {
            Debug.LogError("The filling param is not a ScpRowBrickFillingParam");
            return;
        }

        FillTileMeshSurfaceWithRowBricks(tileMeshSurface, rowBrickFillingParam);
    }
    
    /**
     * <summary>Fills the given surface with tile mesh that represent row bricks.</summary>
     * <param name="tileMeshSurface">The tileMeshSurface to create the bricks onto.</param>
     * <param name="rowBrickFillingParam">The filling param of the brick that helps create the bricks.</param>
     */
    private void FillTileMeshSurfaceWithRowBricks(TileMeshSurface tileMeshSurface,
                                                                    ScpRowBrickFillingParam rowBrickFillingParam)
    {
        ScpSurface outerSurface = tileMeshSurface.GetOuterSurface();
        
        ScpMBEntity parentMbEntity = outerSurface.GetSurfaceParentEntity();
        // The first border point is used as the top-left corner that the rows start from, so the
        // border must have at least one point.
        Vector3 rowsTopLeftOrigin = outerSurface.GetBorderPoints()[0].GetWorldPosition();
        Vector3 horizontalDir = outerSurface.GetSurfaceHorizontalWorldDirection();
        Vector3 verticalDir = outerSurface.GetSurfaceVerticalWorldDirection();
        Vector3 worldSurfaceNormal = outerSurface.GetWorldSurfaceNormal();
        
        Vector2 rectSize = outerSurface.GetRectSurfaceSize();
        float rowLength = rectSize.x;
        // The heights sum to the rect height, so stacking them down verticalDir spans the whole
        // surface.
        List<float> rowHeights = ComputeRowHeights(rowBrickFillingParam, rectSize.y);
        
        Vector3 currentOrigin = rowsTopLeftOrigin;
        int alternatePatternTotal = rowBrickFillingParam.GetAlternatePatternCount();
        int currentAlternatePatternIndex = 0;
        for(int i = 0; i < rowHeights.Count; i++)
        {
            float rowHeight = rowHeights[i];
            FillRowWithBricks(tileMeshSurface,
                              currentOrigin,
                              rowHeight, 
                              rowLength,
                              rowBrickFillingParam, 
                              horizontalDir,
                              verticalDir,
                              worldSurfaceNormal,
                              parentMbEntity,
                              currentAlternatePatternIndex,
                              alternatePatternTotal);
            // The pattern index cycles from 0 to total - 1, giving 0, 1, 2, 0, ... for a total of
            // 3. The total must be at least 1, because an int modulo by 0 throws.
            currentAlternatePatternIndex = (currentAlternatePatternIndex + 1) % alternatePatternTotal;
            currentOrigin = currentOrigin + verticalDir * rowHeight;
        }
    }
    
    /**
     * <summary>Computes randomly the height each row of the surface should have.</summary>
     * <param name="rowBrickFillingParam">The hierarchical params of the row brick filling that helps create the
     * rows.</param>
     * <param name="surfaceHeight">The surface height to separate into rows.</param>
     * <returns>The height of each row, from top to bottom.</returns>
     */
    private List<float> ComputeRowHeights(ScpRowBrickFillingParam rowBrickFillingParam,
                                          float surfaceHeight)
    {
        float minRowHeight = rowBrickFillingParam.GetRowMinHeight();
        float maxRowHeight = rowBrickFillingParam.GetRowMaxHeight();
        List<float> rowHeights = new List<float>();
        
        // Randomly attribute a height to every row of the surface
        float remainingHeight = surfaceHeight;
        // Rows are added while more than one minimum row height remains. Each row is random
        // between min and max, capped by what is left.
        while(remainingHeight > minRowHeight)
        {
            // For example, height 10 with min 2 and max 4 might draw 3.5, 3 and 2.5, leaving 1,
            // which is not above 2.
            float rowHeight = Mathf.Min(UnityEngine.Random.Range(minRowHeight, maxRowHeight), remainingHeight);
            rowHeights.Add(rowHeight);
            remainingHeight -= rowHeight;
        }
        
        // Divide the remaining height by adding a little bit to every row
        if(remainingHeight > 0)
        {
            float remainingHeightPerRow = remainingHeight / rowHeights.Count;
            for(int i = 0; i < rowHeights.Count; i++)
            {
                rowHeights[i] += remainingHeightPerRow;
            }
        }

        return rowHeights;
    }
    
    /**
     * <summary>Fills a row of the surface with bricks.</summary>
     * <param name="tileMeshSurface">The tileMeshSurface to create the bricks onto.</param>
     * <param name="rowOrigin">The origin of the row to fill.</param>
     * <param name="rowHeight">The height of the row to fill.</param>
     * <param name="rowLength">The length of the row to fill.</param>
     * <param name="rowBrickFillingParam">The parameters of the row brick filling that helps create the
     * rows.</param>
     * <param name="surfaceHorizontalWorldDirection">The world direction of the surface in the horizontal axis.</param>
     * <param name="surfaceVerticalWorldDirection">The world direction of the surface in the vertical axis.</param>
     * <param name="surfaceWorldNormal">The world normal of the surface.</param>
     * <param name="parentMbEntity">The parent entity of the row.</param>
     * <param name="alternatePatternValue">The value of the alternate pattern to fill the row with. It helps
     * lengthen or shorten the possible bricks in the row dependingo on this value compared to the alternate
     * pattern total.</param>
     * <param name="alternatePatternTotal">The total of alternate patterns, using the alternatePatternValue.</param>
     */
    private void FillRowWithBricks(TileMeshSurface tileMeshSurface,
                                   Vector3 rowOrigin,
                                   float rowHeight,
                                   float rowLength, 
                                   ScpRowBrickFillingParam rowBrickFillingParam,
                                   Vector3 surfaceHorizontalWorldDirection,
                                   Vector3 surfaceVerticalWorldDirection,
                                   Vector3 surfaceWorldNormal,
                                   ScpMBEntity parentMbEntity,
                                   int alternatePatternValue,
                                   int alternatePatternTotal)
    {
        // Pre compute the first values to see how many bricks can be fit in the row
        // Find min and max size possible for the first brick, to create an alternate pattern
        var (minPossibleBrickLength, maxPossibleBrickLength) = GetPossibleBrickLengths(rowBrickFillingParam.GetPossibleBricks());
        // The overall length range is split into alternatePatternTotal equal bands, and the row's
        // pattern index picks the band for its first brick. This staggers the joints between rows.
        // For example, lengths 2 to 5 with total 3 give bands of 1, so row index 1 starts with a
        // brick in [3, 4].
        float scaleOfBrickLengthDifference = (maxPossibleBrickLength - minPossibleBrickLength) / alternatePatternTotal;
        float minPossibleBrickLengthPhase = minPossibleBrickLength + scaleOfBrickLengthDifference * alternatePatternValue;
        float maxPossibleBrickLengthPhase = minPossibleBrickLengthPhase + scaleOfBrickLengthDifference;

        float startingBrickLength =
             UnityEngine.Random.Range(minPossibleBrickLengthPhase, maxPossibleBrickLengthPhase);

        float remainingRowLength = rowLength;
        List<ScpRowSurfaceFillingBrick> pickedBricks = new List<ScpRowSurfaceFillingBrick>();
        List<float> neededBrickLengths = new List<float>();
        
        // Pick new bricks and check if they can fit in the row
        // First brick is special and needs a custom size
        bool isFirstBrick = true;
        // The loop stops once the leftover is at or below the shortest length any brick allows.
        while(remainingRowLength > minPossibleBrickLength)
        {
            // First brick is special and needs a custom size
            float customRemainingLength = isFirstBrick ? startingBrickLength : remainingRowLength;
            ScpRowSurfaceFillingBrick pickedBrick = PickRandomPossibleBrick(rowBrickFillingParam.GetPossibleBricks(), 
                                                                            customRemainingLength);
            
            // No brick that fits the remaining space, we stop. This is an acceptable solution that will not fill the 
            // entire surface (tile filling handles it), it's only the prototype.
            if(pickedBrick == null)
            {
                Debug.LogWarning("No brick found for the length " + remainingRowLength);
                break;
            }

            // First brick is special and needs a custom size
            float currentBrickLength = isFirstBrick ? startingBrickLength : PickNewBrickLength(pickedBrick, remainingRowLength);
            remainingRowLength -= currentBrickLength;
            
            pickedBricks.Add(pickedBrick);
            neededBrickLengths.Add(currentBrickLength);
            isFirstBrick = false;
        }

        // The leftover is shared equally by all bricks, including the first, so the last brick
        // ends at the row's end. If no brick was picked, the loop below never runs.
        float remaining = remainingRowLength / neededBrickLengths.Count;
        // Create the bricks, with their required tiles.
        // Begins from the left, going to the right
        for(int i = 0; i < pickedBricks.Count; i++)
        {
            float brickLength = neededBrickLengths[i] + remaining;
            ScpRowSurfaceFillingBrick pickedBrick = pickedBricks[i];
            CreateBrick(tileMeshSurface, 
                        pickedBrick, 
                        rowOrigin, 
                        brickLength,
                        rowHeight,
                        surfaceHorizontalWorldDirection, 
                        surfaceVerticalWorldDirection, 
                        surfaceWorldNormal, 
                        parentMbEntity);
            // The next brick starts where this one ends, moving left to right.
            rowOrigin += surfaceHorizontalWorldDirection * brickLength;
        }
    }
    
    /**
     * <summary>Gets the min and max possible brick lengths of all the possible bricks.</summary>
     * <param name="possibleBricks">The possible bricks to check the lengths of.</param>
     * <returns>The min and max possible brick lengths.</returns>
     */
    private (float min, float max) GetPossibleBrickLengths(List<ScpRowSurfaceFillingBrick> possibleBricks)
    {
        // With an empty list the pair stays (float.MaxValue, float.MinValue).
        float minPossibleBrickLength = float.MaxValue;
        float maxPossibleBrickLength = float.MinValue;
        foreach(ScpRowSurfaceFillingBrick brick in possibleBricks)
        {
            minPossibleBrickLength = Mathf.Min(minPossibleBrickLength, brick.GetMinBrickLength());
            maxPossibleBrickLength = Mathf.Max(maxPossibleBrickLength, brick.GetMaxBrickLength());
        }
        return (minPossibleBrickLength, maxPossibleBrickLength);
    }
    
    /**
     * <summary>Picks a new random brick between the possible bricks given the possible sizes.</summary>
     * <param name="possibleBricks">The possible bricks to pick from.</param>
     * <param name="remaingLength">The remaining length left to fill the row.</param>
     * <returns>The picked brick.</returns>
     */
    private ScpRowSurfaceFillingBrick PickRandomPossibleBrick(List<ScpRowSurfaceFillingBrick> possibleBricks,
                                                              float remaingLength)
    {
        List<ScpRowSurfaceFillingBrick> possibleBricksRemaining = new List<ScpRowSurfaceFillingBrick>();
        float totalRemainingProbabilities = 0;
        foreach(ScpRowSurfaceFillingBrick brick in possibleBricks)
        {
            float minBrickLength = brick.GetMinBrickLength();
            // Only the minimum length is checked, because the chosen length is capped at the
            // remaining length afterwards.
            if(remaingLength >= minBrickLength)
            {
                possibleBricksRemaining.Add(brick);
                totalRemainingProbabilities += brick.GetProbability();
            }
        }

        if(possibleBricksRemaining.Count == 0)
        {
            return null;
        }
        
        // This is a weighted pick over the bricks whose minimum fits. The float Random.Range
        // includes both ends, and <= lets a roll equal to the total select the last brick.
        float randomProbability = UnityEngine.Random.Range(0, totalRemainingProbabilities);
        float currentProbability = 0;
        foreach(ScpRowSurfaceFillingBrick brick in possibleBricksRemaining)
        {
            currentProbability += brick.GetProbability();
            if(randomProbability <= currentProbability)
            {
                return brick;
            }
        }
        // Uses the same result as the no-fit case, so the row stops here.
        return null;
    }
    
    /**
     * <summary>Picks a new brick length between the possible brick sizes, if a brick doesn't fit the entire row.</summary>.
     * <param name="possibleBrick">The possible bricks to pick from.</param>
     * <param name="remainingLength">The remaining length left to fill the row.</param>
     * <returns>The new brick length.</returns>
     */
    private float PickNewBrickLength(ScpRowSurfaceFillingBrick possibleBrick,
                                     float remainingLength)
    {
        float minBrickLength = possibleBrick.GetMinBrickLength();
        float maxBrickLength = possibleBrick.GetMaxBrickLength();
        // Later bricks are only offered when their minimum fits the remaining length, so the
        // capped result stays at or above the brick's minimum.
        float newBrickLength = UnityEngine.Random.Range(minBrickLength, maxBrickLength);
        return Mathf.Min(newBrickLength, remainingLength);
    }
    
    /**
     * <summary>Creates a new row brick with the given parameters.</summary>
     * <param name="tileMeshSurface">The tileMeshSurface to create the brick onto.</param>
     * <param name="possibleBrick">The possible brick to create.</param>
     * <param name="brickOrigin">The origin of the brick to create.</param>
     * <param name="brickLength">The length of the brick to create.</param>
     * <param name="rowHeight">The height of the row to create.</param>
     * <param name="surfaceWorldHorizontalDirection">The world direction of the surface in the horizontal axis.</param>
     * <param name="surfaceWorldVerticalDirection">The world direction of the surface in the vertical axis.</param>
     * <param name="surfaceWorldNormal">The world normal of the surface.</param>
     * <param name="parentMbEntity">The parent entity of the brick.</param>
     */
    private void CreateBrick(TileMeshSurface tileMeshSurface,
                             ScpRowSurfaceFillingBrick possibleBrick,
                             Vector3 brickOrigin,
                             float brickLength,
                             float rowHeight,
                             Vector3 surfaceWorldHorizontalDirection,
                             Vector3 surfaceWorldVerticalDirection,
                             Vector3 surfaceWorldNormal,
                             ScpMBEntity parentMbEntity)
    {
        // Each row brick owns exactly one tile, sized to the brick's length and the row height.
        MeshTile createdTile = CreateMeshTile(brickOrigin, 
                                               brickLength,
                                               rowHeight,
                                               parentMbEntity, 
                                               surfaceWorldHorizontalDirection, 
                                               surfaceWorldVerticalDirection, 
                                               surfaceWorldNormal);
        // The tile is created already filled, because the brick covers it entirely.
        createdTile.SetIsFilled(true);
        tileMeshSurface.AddMeshTile(createdTile);
        
        bool randomMirrorX = possibleBrick.GetRandomMirrorX();
        bool randomMirrorY = possibleBrick.GetRandomMirrorY();
        List<MeshTile> createdTilesAsList = new List<MeshTile>();
        createdTilesAsList.Add(createdTile);
        // The size is in the surface's own length units, as taken from the rect size, not in tile
        // counts.
        Vector2 brickSize = new Vector2(brickLength, rowHeight);
        TileMeshBrick brickElement = new TileMeshBrick(createdTilesAsList, 
                                                               possibleBrick.GetTextureItemID(),
                                                               createdTile.GetTileSurface(),
                                                               brickSize,
                                                               0,
                                                               randomMirrorX, 
                                                               randomMirrorY,
                                                               false);
        tileMeshSurface.AddMeshBrick(brickElement);
    }
    
    /**
     * <summary>Creates a new mesh tile with the given parameters.</summary>
     * <param name="origin">The origin of the tile to create.</param>
     * <param name="length">The length of the tile to create.</param>
     * <param name="height">The height of the tile to create.</param>
     * <param name="parentMbEntity">The parent entity of the tile.</param>
     * <param name="surfaceWorldHorizontalDirection">The world direction of the surface in the horizontal axis.</param>
     * <param name="surfaceWorldVerticalDirection">The world direction of the surface in the vertical axis.</param>
     * <param name="surfaceWorldNormal">The world normal of the surface.</param>
     */
    private MeshTile CreateMeshTile(Vector3 origin, 
                                    float length, 
                                    float height,
                                    ScpMBEntity parentMbEntity,
                                    Vector3 surfaceWorldHorizontalDirection,
                                    Vector3 surfaceWorldVerticalDirection,
                                    Vector3 surfaceWorldNormal)
    {
        ScpWorldPoint bottomLeft = 
            ScpWorldPoint.CreateWorld(origin, 
                                      parentMbEntity, 
                                      parentMbEntity, 
                                      -1, 
                                      false);
        return new MeshTile(0, 
                            Vector2.zero, 
                            1,
                            bottomLeft, 
                            parentMbEntity, 
                            surfaceWorldHorizontalDirection, 
                            surfaceWorldVerticalDirection,
                            new Vector2(length, height), 
                            surfaceWorldNormal);
    }
}
