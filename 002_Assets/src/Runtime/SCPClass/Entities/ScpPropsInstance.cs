/*
 * Holds the data for placing a props instance and the factory that applies it. The creation-params
 * class is a serializable record of anchor point, design item, directions, size and rotation. The
 * factory params either start from defaults (size one, up Vector3.up, forward Vector3.forward,
 * zero rotation) or are rebuilt from key infos, looking the design item up by ID in the design
 * item library. SetupEntityProperties then copies each value onto the created entity.
 */
using UnityEngine;

[System.Serializable]
public class ScpPropsInstanceCreationParams
{

    [SerializeField]
    public ScpWorldPoint anchorPoint;
    [SerializeField]
    public ScpDesignItem designItem;

    [SerializeField]
    public Vector3 upLocalDirection;

    [SerializeField]
    public Vector3 forwardLocalDirection;

    [SerializeField]
    public Vector3 localSize;

    [SerializeField]
    public Vector3 relativeRotation;

    public ScpPropsInstanceCreationParams(ScpWorldPoint anchorPoint, ScpDesignItem designItem, Vector3 upLocalDirection, Vector3 forwardLocalDirection, Vector3 localSize, Vector3 relativeRotation)
    {
        this.anchorPoint = anchorPoint;
        this.designItem = designItem;
        this.upLocalDirection = upLocalDirection;
        this.forwardLocalDirection = forwardLocalDirection;
        this.localSize = localSize;
        this.relativeRotation = relativeRotation;
    }

    /// <summary>
    /// This shorter constructor leaves size and rotation at zero, unlike the factory params, whose
    /// size defaults to one.
    /// </summary>
    public ScpPropsInstanceCreationParams(ScpWorldPoint anchorPoint, ScpDesignItem designItem, Vector3 upLocalDirection, Vector3 forwardLocalDirection)
    {
        this.anchorPoint = anchorPoint;
        this.designItem = designItem;
        this.upLocalDirection = upLocalDirection;
        this.forwardLocalDirection = forwardLocalDirection;
        this.relativeRotation = Vector3.zero;
        this.localSize = Vector3.zero;
    }

}

[System.Serializable]
public class ScpPropsInstanceFactoryParams : ScpMBEntityFactoryParams<ScpPropsInstance, ScpPropsInstanceKeyInfos>
{

    /// <summary>
    /// GetAnchorPoint reads the worldPoint inside this wrapper; by default the wrapper is built
    /// with no arguments.
    /// </summary>
    public ScpOptionalWorldPoint anchorPoint { get; set; } = new ScpOptionalWorldPoint();

    public ScpDesignItem designItem { get; set; }

    public Vector3 localSize { get; set; } = Vector3.one;

    public Vector3 upLocalDirection { get; set; } = Vector3.up;

    public Vector3 forwardLocalDirection { get; set; } = Vector3.forward;

    public Vector3 relativeRotation { get; set; } = Vector3.zero;

    public ScpWorldPoint GetAnchorPoint() => anchorPoint.worldPoint;

    public ScpDesignItem GetDesignItem() => designItem;

    public Vector3 GetLocalSize() => localSize;

    public Vector3 GetUpLocalDirection() => upLocalDirection;

    public Vector3 GetForwardLocalDirection() => forwardLocalDirection;

    public Vector3 GetRelativeRotation() => relativeRotation;

    /// <summary>
    /// A fresh creation registers the entity, creates link ports and allows the tool owner to be
    /// overridden.
    /// </summary>
    public ScpPropsInstanceFactoryParams() : base()
    {
        shouldRegisterEntity = true;
        shouldCreateEntityLinkPorts = true;
        allowToolOwnerOverride = true;
    }

    /// <summary>
    /// When rebuilding from key infos, shouldRegisterEntity is not set here and keeps the value
    /// assigned by the base constructor.
    /// </summary>
    public ScpPropsInstanceFactoryParams(ScpPropsInstanceKeyInfos keyInfos, ScpPropsInstance existingPropsInstance) : base(keyInfos, existingPropsInstance)
    {
        shouldCreateEntityLinkPorts = true;
        allowToolOwnerOverride = true;

        // The existing instance's anchor point, or null when there is none, is passed along with
        // the anchor key infos.
        ScpWorldPoint anchorPoint = existingPropsInstance != null ? existingPropsInstance.GetAnchorPoint() : null;
        this.anchorPoint = new ScpOptionalWorldPoint(keyInfos.GetAnchorPointKeyInfos(), anchorPoint, true);

        ScpDesignItemLib itemLib = ScpLibManager.GetLibOfType<ScpDesignItemLib>();
        // The design item is looked up by ID in the library; the as-cast yields null when the
        // element found is not a ScpDesignItem.
        designItem = itemLib.GetLibElementByID(keyInfos.GetDesignItemID()) as ScpDesignItem;

        localSize = keyInfos.GetLocalSize();
        upLocalDirection = keyInfos.GetUpLocalDirection();
        forwardLocalDirection = keyInfos.GetForwardLocalDirection();
        relativeRotation = keyInfos.GetRelativeRotation();
    }
    
    public override void AssertCompareToEntity(ScpPropsInstance entity)
    {
        base.AssertCompareToEntity(entity);
    }
    
}

public class ScpPropsInstanceFactory : ScpMBEntityFactory<ScpPropsInstance, ScpPropsInstanceFactoryParams, ScpPropsInstanceKeyInfos>
{
    public ScpPropsInstanceFactory(ScpPropsInstanceFactoryParams factoryParams) : base(factoryParams) { }

    protected override bool AreFactoryParamsValid()
    {
        if (!base.AreFactoryParamsValid())
        {
            return false;
        }

        return true;
    }

    protected override void SetupEntityProperties()
    {
        base.SetupEntityProperties();

        // Values are applied in order: anchor, item, size, up, forward (with an extra true flag),
        // and rotation, so forward is set after up.
        createdEntity.SetAnchorPoint(factoryParams.GetAnchorPoint());
        createdEntity.SetDesignItem(factoryParams.GetDesignItem());
        createdEntity.SetLocalSize(factoryParams.GetLocalSize());
        createdEntity.SetUpLocalDirection(factoryParams.GetUpLocalDirection());
        createdEntity.SetForwardLocalDirection(factoryParams.GetForwardLocalDirection(), true);
        createdEntity.SetRelativeRotation(factoryParams.GetRelativeRotation());

    }

    protected override void CleanExistingEntity()
    {
        base.CleanExistingEntity();
    }

}
