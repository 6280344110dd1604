/*
 * Builds ScpWorldPoint instances from parameters that carry an ScpPosition, meaning a local
 * position plus an optional origin entity. The parameters come from ScpWorldPoint's Create methods
 * or are rebuilt from serialized key infos, in which case the origin ID is resolved through
 * ScpEntityManager. The factory starts from an empty point and then applies the origin before the
 * local position.
 */
using UnityEngine;

[System.Serializable]
public class ScpWorldPointFactoryParams : ScpEntityFactoryParams<ScpWorldPoint, ScpWorldPointKeyInfos>
{
    public virtual Vector3 GetLocalPosition()
    {
        return position.GetLocalPosition();
    }

    public virtual Vector3 GetWorldPosition()
    {
        return position.GetWorldPosition();
    }
    
    public virtual ScpMBEntity GetTransformOriginMBEntity()
    {
        return position.GetTransformOriginMBEntity();
    }
    
    /// <summary>
    /// The getter is private, so the three Get methods above are the only way to read it.
    /// </summary>
    public ScpPosition position { private get; set; } = new ScpPosition();

    public ScpWorldPointFactoryParams()
    {
        
    }
    
    public ScpWorldPointFactoryParams(ScpWorldPointKeyInfos keyInfos, ScpWorldPoint existingWorldPoint) 
        : base(keyInfos, existingWorldPoint)
    {
        Vector3 localPosition = keyInfos.GetLocalPosition();
        
        // The "as" cast yields null when the found entity is not an ScpMBEntity, which leaves the
        // point in world space.
        ScpMBEntity newTransformOriginMBEntity = ScpEntityManager
            .GetEntity(keyInfos.GetOriginTransformEntityID()) as ScpMBEntity;
        position = new ScpPosition(localPosition, keyInfos.GetRescaleFactor(), newTransformOriginMBEntity);
    }

    public override void AssertCompareToEntity(ScpWorldPoint entity)
    {
        base.AssertCompareToEntity(entity);
    }
}

public class ScpWorldPointFactory : ScpEntityFactory<ScpWorldPoint, ScpWorldPointFactoryParams, ScpWorldPointKeyInfos>
{
    #region Logic

    public ScpWorldPointFactory(ScpWorldPointFactoryParams worldPointFactoryParams) : base(worldPointFactoryParams)
    {
        
    }

    protected override ScpWorldPoint CreateEntityInstance()
    {
        return new ScpWorldPoint();
    }

    protected override void SetupParentEntity()
    {
        base.SetupParentEntity();
    }

    protected override void SetupEntityProperties()
    {
        ScpProfiler.StartMeasurement("ScpWorldPointFactory.SetupEntityProperties");
        ScpProfiler.StartMeasurement("base setup properties");
        
        base.SetupEntityProperties();
        
        ScpProfiler.EndCurrentMeasurement();
        ScpProfiler.StartMeasurement("set transform origin entity");
        
        // Applied first, because SetTransformOriginMBEntity rewrites localPosition to keep the
        // world position; the next call then overwrites that with the intended value, read in the
        // new origin's space.
        createdEntity.SetTransformOriginMBEntity(
            factoryParams.GetTransformOriginMBEntity());
        
        ScpProfiler.EndCurrentMeasurement();
        ScpProfiler.StartMeasurement("set local position");
        
        // Goes through SetLocalPosition, so the change flag is set and onPositionChanged fires
        // unless the value almost equals the current one.
        createdEntity.SetLocalPosition(factoryParams.GetLocalPosition());
        
        ScpProfiler.EndCurrentMeasurement();
        ScpProfiler.EndCurrentMeasurement();
    }
    #endregion Logic
}
