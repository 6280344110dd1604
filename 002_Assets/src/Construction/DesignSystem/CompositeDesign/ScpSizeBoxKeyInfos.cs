/*
 * Holds the serializable record of a size box: its id, its parent's id, its local size and its
 * centre's offset from the origin anchor. `CreateEntityInstance` rebuilds the box from this
 * record, or updates the box already there, through `ScpSizeBox.Create` with registration on.
 */
using System;
using UnityEngine;

[Serializable]
public class ScpSizeBoxKeyInfos : ScpEntityKeyInfos
{
    //-------------- PROPERTIES --------------
    [SerializeField]
    protected Vector3 boxSize = Vector3.one;
    [SerializeField]
    protected Vector3 originRelativeCoords = Vector3.zero;

    //-------------- GETTERS/SETTERS --------------
    public Vector3 GetBoxSize() { return boxSize; }
    public Vector3 GetOriginRelativeCoords() { return originRelativeCoords; }

    //-------------- ENTITY INTERFACE METHODS --------------
    public override string GetDescription()
    {
        return "SIZEBOX[" + GetEntityID().ToString() + "] (size:" + boxSize.ToString() + ")";
    }

    //-------------- STATIC METHODS --------------
    public static ScpSizeBoxKeyInfos Create(int entityID, int parentEntityID, Vector3 boxSize, Vector3 originRelativeCoords)
    {
        return new ScpSizeBoxKeyInfos(entityID, parentEntityID, boxSize, originRelativeCoords);
    }

    //-------------- FUNCTIONS --------------
    public ScpSizeBoxKeyInfos(int entityID, int parentEntityID, Vector3 boxSize, Vector3 originRelativeCoords) : base(entityID, parentEntityID, false)
    {
        this.boxSize = boxSize;
        this.originRelativeCoords = originRelativeCoords;
    }

    public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        ScpSizeBox existingSizeBox = FindExistingEntity<ScpSizeBox>(existingEntity as ScpSizeBox);
        // The `as` cast gives null when the found entity is not an `ScpMBEntity`, and the box is
        // then created without a parent.
        ScpMBEntity parentEntity = ScpEntityManager.GetEntity(parentEntityID) as ScpMBEntity;

        // The box keeps its place, a new one is centred on its parent
        Vector3 worldCenter = Vector3.zero;
        if (existingSizeBox != null)
        {
            worldCenter = existingSizeBox.GetBoxWorldCenter();
        }
        else if (parentEntity != null)
        {
            worldCenter = parentEntity.transform.position;
        }

        // Passing this record lets the overload read the origin coords and the entity id from it;
        // the saved size is passed as the local size.
        return ScpSizeBox.Create(existingSizeBox, parentEntity, worldCenter, boxSize, this, true);
    }
}
