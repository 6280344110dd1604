/*
 * Holds the inputs for building a wall mesh: a base segment, two thickness values, a height and
 * the filling parameters for the forward, backward and side surfaces. The first constructor takes
 * every value and passes the generation seed to the base class. The other two build a fresh base
 * segment, use 0.15 for each thickness and ScpWall.DEFAULT_WALL_HEIGHT for the height, and leave
 * all three fillings null.
 */
using UnityEngine;

public class ScpWallParams : ScpMultiSurfaceMeshParams
{
    public Scp3DSegment baseSegment;
    /// <summary>
    /// Kept apart from wallNegativeThickness, so the wall can extend by a different amount on each
    /// side of the segment.
    /// </summary>
    public float wallPositiveThickness;
    public float wallNegativeThickness;
    public float wallHeight;

    public ScpSurfaceFillingParam forwardSurfaceFillingParam;
    public ScpSurfaceFillingParam backwardSurfaceFillingParam;
    public ScpSurfaceFillingParam sideSurfaceFillingParam;

    public ScpWallParams(int newGenerationSeed, Scp3DSegment baseSegment, float wallPositiveThickness, float wallNegativeThickness, float wallHeight,
        ScpSurfaceFillingParam forwardSurfaceFillingParam,
        ScpSurfaceFillingParam backwardSurfaceFillingParam,
        ScpSurfaceFillingParam sideSurfaceFillingParam) : base(newGenerationSeed)
    {
        this.baseSegment = baseSegment;
        this.wallPositiveThickness = wallPositiveThickness;
        this.wallNegativeThickness = wallNegativeThickness;
        this.wallHeight = wallHeight;
        this.forwardSurfaceFillingParam = forwardSurfaceFillingParam;
        this.backwardSurfaceFillingParam = backwardSurfaceFillingParam;
        this.sideSurfaceFillingParam = sideSurfaceFillingParam;
    }
    public ScpWallParams(ScpMBEntity worldPointsOriginEntity, Vector3 startWorldPos, Vector3 endWorldPos)
    {
        // The segment starts empty and is tied to the origin entity; its two points are then
        // placed at the given world positions.
        baseSegment = Scp3DSegment.CreateEmpty(null, worldPointsOriginEntity);
        baseSegment.GetPointA().SetWorldPosition(startWorldPos);
        baseSegment.GetPointB().SetWorldPosition(endWorldPos);
        wallPositiveThickness = 0.15f;
        wallNegativeThickness = 0.15f;
        wallHeight = ScpWall.DEFAULT_WALL_HEIGHT;
        // All three fillings stay null here. ScpWallTool uses the full constructor and looks its
        // fillings up from the library instead.
        forwardSurfaceFillingParam = null;
        backwardSurfaceFillingParam = null;
        sideSurfaceFillingParam = null;
    }
    public ScpWallParams(ScpMBEntity worldPointsOriginEntity = null)
    {
        baseSegment = Scp3DSegment.CreateEmpty(null, worldPointsOriginEntity);
        wallPositiveThickness = 0.15f;
        wallNegativeThickness = 0.15f;
        wallHeight = ScpWall.DEFAULT_WALL_HEIGHT;
        forwardSurfaceFillingParam = null;
        backwardSurfaceFillingParam = null;
        sideSurfaceFillingParam = null;
    }
}
