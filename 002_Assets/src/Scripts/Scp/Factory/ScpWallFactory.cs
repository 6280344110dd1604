/*
 * Collects the settings needed to build or rebuild a wall entity and applies them in the factory's
 * property setup. The default constructor keeps the field defaults and turns on entity
 * registration and link-port creation. The key-infos constructor copies the segment, thicknesses
 * and height from the key infos and looks up the three surface filling params by ID in the shared
 * library. SetupEntityProperties then reads every value back through the virtual getters and
 * pushes it onto the created wall.
 */
using UnityEngine;

[System.Serializable]
public class ScpWallFactoryParams : ScpMultiSurfaceMeshFactoryParams<ScpWall, ScpWallKeyInfos>
{
    /// <summary>
    /// The three filling params are set only by the key-infos constructor, so with the default
    /// constructor they stay null unless assigned from outside.
    /// </summary>
    public ScpSurfaceFillingParam forwardFillingParam { private get; set; }
    public ScpSurfaceFillingParam backwardFillingParam { private get; set; }
    public ScpSurfaceFillingParam sideFillingParam { private get; set; }

    /// <summary>
    /// The other fields keep their initializers: 0.15 on each thickness side and the wall class's
    /// default height.
    /// </summary>
    public ScpWallFactoryParams()
    {
        shouldCreateEntityLinkPorts = true;
        shouldRegisterEntity = true;
        allowToolOwnerOverride = true;
    }

    public ScpWallFactoryParams(ScpWallKeyInfos wallKeyInfos, ScpWall existingWall) : base(wallKeyInfos, existingWall)
    {
        allowToolOwnerOverride = true;

        Scp3DSegmentKeyInfos segmentKeyInfos = wallKeyInfos.GetSegmentKeyInfos();
        // For a new wall there is no segment to override, so null is passed on.
        Scp3DSegment segmentToOverride = existingWall != null ? existingWall.GetWallBaseSegment() : null;

        wallBaseSegment = new ScpOptional3DSegment(segmentKeyInfos, segmentToOverride);
        positiveThickness = wallKeyInfos.GetPositiveThickness();
        negativeThickness = wallKeyInfos.GetNegativeThickness();
        height = wallKeyInfos.GetHeight();

        ScpSurfaceFillingParamLib surfaceFillingParamLib = ScpLibManager.GetSurfaceFillingParamLib();
        forwardFillingParam = surfaceFillingParamLib.GetSurfaceFillingParamByID(wallKeyInfos.GetForwardSurfaceFillingParamID());
        backwardFillingParam = surfaceFillingParamLib.GetSurfaceFillingParamByID(wallKeyInfos.GetBackwardSurfaceFillingParamID());
        sideFillingParam = surfaceFillingParamLib.GetSurfaceFillingParamByID(wallKeyInfos.GetSideSurfaceFillingParamID());
    }

    public override void AssertCompareToEntity(ScpWall entity)
    {
        base.AssertCompareToEntity(entity);
    }

    /// <summary>
    /// The setters are public but the getters are private, so reads go through these virtual
    /// methods, which subclasses can override.
    /// </summary>
    public virtual Scp3DSegment GetWallBaseSegment() => wallBaseSegment.segment;
    public ScpOptional3DSegment wallBaseSegment { private get; set; } = new ScpOptional3DSegment();

    public virtual float GetPositiveThickness() => positiveThickness;
    public float positiveThickness { private get; set; } = 0.15f;

    public virtual float GetNegativeThickness() => negativeThickness;
    public float negativeThickness { private get; set; } = 0.15f;

    public virtual float GetHeight() => height;
    public float height { private get; set; } = ScpWall.DEFAULT_WALL_HEIGHT;

    public virtual ScpSurfaceFillingParam GetForwardFillingParam() => forwardFillingParam;

    public virtual ScpSurfaceFillingParam GetBackwardFillingParam() => backwardFillingParam;

    public virtual ScpSurfaceFillingParam GetSideFillingParam() => sideFillingParam;
}

public class ScpWallFactory : ScpMultiSurfaceMeshFactory<ScpWall, ScpWallFactoryParams, ScpWallKeyInfos>
{
    public ScpWallFactory(ScpWallFactoryParams factoryParams) : base(factoryParams)
    {

    }

    protected override void SetupEntityProperties()
    {
        // The base segment is assigned before the base setup runs. Thickness, height and filling
        // params are applied after it.
        createdEntity.SetWallBaseSegment(factoryParams.GetWallBaseSegment());

        base.SetupEntityProperties();

        // The first flag picks the side: true for the positive thickness, false for the negative
        // one.
        createdEntity.SetWallThickness(factoryParams.GetPositiveThickness(), true, false, true);
        createdEntity.SetWallThickness(factoryParams.GetNegativeThickness(), false, false, true);
        createdEntity.SetWallHeight(factoryParams.GetHeight(), false, true);

        createdEntity.SetForwardSurfaceFillingParam(factoryParams.GetForwardFillingParam());
        createdEntity.SetBackwardSurfaceFillingParam(factoryParams.GetBackwardFillingParam());
        createdEntity.SetSideSurfaceFillingParam(factoryParams.GetSideFillingParam());
    }
}
