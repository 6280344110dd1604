/*
 * Specializes the generic entity factory for MonoBehaviour entities. Each instance is created by
 * adding the entity component to a new GameObject. When the parameters name a MonoBehaviour
 * parent, the new Transform is parented to it with an identity local pose. The matching parameter
 * class hands key infos and an existing entity to its base. ScpCompositeAnchorCoords records, for
 * each axis, whether a relative coordinate equals 1.
 */
using System;
using UnityEngine;

[Serializable]
public class ScpMBEntityFactoryParams<TMBEntityType, TEntityKeyInfosType> : ScpEntityFactoryParams<TMBEntityType, TEntityKeyInfosType> 
    where TMBEntityType : ScpMBEntity 
    where TEntityKeyInfosType : ScpEntityKeyInfos
{


    public ScpMBEntityFactoryParams() : base()
    {

    }

    public ScpMBEntityFactoryParams(TEntityKeyInfosType keyInfos, TMBEntityType existingEntity) : base(keyInfos, existingEntity)
    {
    }

    public override void AssertCompareToEntity(TMBEntityType entity)
    {
        base.AssertCompareToEntity(entity);

        Transform parentTransform = (GetParentEntity() as ScpMBEntity)?.transform;
    }
}

public class ScpMBEntityFactory<TMBEntityType, TScpFactoryParamsType, TEntityKeyInfosType> : ScpEntityFactory<TMBEntityType, TScpFactoryParamsType, TEntityKeyInfosType> 
    where TMBEntityType : ScpMBEntity 
    where TScpFactoryParamsType : ScpEntityFactoryParams<TMBEntityType, TEntityKeyInfosType> 
    where TEntityKeyInfosType : ScpEntityKeyInfos
{
    public ScpMBEntityFactory(TScpFactoryParamsType factoryParams) : base(factoryParams)
    {
    }

    protected override TMBEntityType CreateEntityInstance()
    {
        // The GameObject starts out named MBEntity until SetEntityName renames it.
        GameObject gameObject = new GameObject("MBEntity");
        return gameObject.AddComponent<TMBEntityType>();
    }

    protected override void SetupParentEntity()
    {
        base.SetupParentEntity();

        // SetParent keeps the world pose by default, so the local pose is reset afterwards to
        // place the entity at the parent's origin with matching orientation and unit scale.
        if (factoryParams.GetParentEntity() is ScpMBEntity parentEntity)
        {
            Transform newTransform = createdEntity.transform;
            newTransform.SetParent(parentEntity.transform);
            newTransform.localPosition = Vector3.zero;
            newTransform.localRotation = Quaternion.identity;
            newTransform.localScale = Vector3.one;
        }
    }
}

public class ScpCompositeAnchorCoords
{
    public bool x;
    public bool y;
    public bool z;

    /// <summary>
    /// Indices 0, 1 and 2 map to x, y and z; any other index yields false.
    /// </summary>
    public bool GetValueFromAxisIndex(int axisIndex)
    {
        switch (axisIndex)
        {
            case 0:
                return x;
            case 1:
                return y;
            case 2:
                return z;
            default:
                return false;
        }
    }

    public ScpCompositeAnchorCoords(Vector3 relativeCoord)
    {
        // An axis is set when its value is within 0.0001 of 1, e.g. (1, 0.99995, 0.5) gives x
        // true, y true and z false.
        x = UnityExtensions.AlmostEqual(relativeCoord.x, 1f, 0.0001f);
        y = UnityExtensions.AlmostEqual(relativeCoord.y, 1f, 0.0001f);
        z = UnityExtensions.AlmostEqual(relativeCoord.z, 1f, 0.0001f);
    }

    public ScpCompositeAnchorCoords(bool x, bool y, bool z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }
}
