/*
 * Serializable snapshot of a surface object: its border points' key infos, a surface filling param
 * ID, a generation seed, double-sidedness and texture rotation. Rescaling and entity ID
 * redirection pass down to each border point. CreateEntityInstance rebuilds the entity through
 * ScpSurfaceObjectFactory and reuses a matching existing surface object when FindExistingEntity
 * finds one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ScpSurfaceObjectKeyInfos : ScpEntityKeyInfos
{
    [SerializeField] protected ScpWorldPointKeyInfos[] borderPoints;
    /// <summary>
    /// -1 is the default for this ID and for the seed when the constructor does not set them.
    /// </summary>
    [SerializeField] protected int surfaceFillingParamID = -1;
    [SerializeField] protected int generationSeed = -1;
    [SerializeField] protected bool isDoubleSided;
    [SerializeField] protected float textureRotation;

    public ScpWorldPointKeyInfos[] GetBorderPoints() { return borderPoints; }
    public int GetSurfaceFillingParamID() { return surfaceFillingParamID; }
    public int GetGenerationSeed() { return generationSeed; }
    public bool IsDoubleSided() {  return isDoubleSided; }
    public float GetTextureRotation() { return textureRotation; }

    /// <summary>
    /// Forwards to every border point; a null border point array throws here, as it does in
    /// SetRescaleFactor and the ID methods.
    /// </summary>
    public void Rescale(Vector3 rescaleFactor)
    {
        foreach (ScpWorldPointKeyInfos borderPoint in borderPoints)
        {
            borderPoint.Rescale(rescaleFactor);
        }
    }
    public void SetRescaleFactor(Vector3 rescaleFactor)
    {
        foreach (ScpWorldPointKeyInfos borderPoint in borderPoints)
        {
            borderPoint.SetRescaleFactor(rescaleFactor);
        }
    }

    #region Create
    public static ScpSurfaceObjectKeyInfos Create(int entityID, ScpWorldPointKeyInfos[] borderPoints, int surfaceFillingParamID, int generationSeed,
        bool isDoubleSided, float textureRotation, int parentEntityID)
    {
        return new ScpSurfaceObjectKeyInfos(entityID, borderPoints, surfaceFillingParamID, generationSeed, isDoubleSided, textureRotation, parentEntityID);
    }

    public ScpSurfaceObjectKeyInfos(int entityID, ScpWorldPointKeyInfos[] borderPoints, int surfaceFillingParamID, int generationSeed,
        bool isDoubleSided, float textureRotation, int parentEntityID) : base(entityID, parentEntityID)
    {
        this.borderPoints = borderPoints;
        this.surfaceFillingParamID = surfaceFillingParamID;
        this.generationSeed = generationSeed;
        this.isDoubleSided = isDoubleSided;
        this.textureRotation = textureRotation;
    }
    #endregion

    #region EntityID Redirectors
    /// <summary>
    /// Own ID comes first, then each border point's IDs in array order, so a surface with three
    /// points that each report one ID gives four entries.
    /// </summary>
    public override List<int> GetAllEntityIDs()
    {
        List<int> entityIDs = new();
        entityIDs.Add(GetEntityID());

        foreach (ScpWorldPointKeyInfos borderPoint in borderPoints)
            entityIDs.AddRange(borderPoint.GetAllEntityIDs());

        return entityIDs;
    }

    /// <summary>
    /// The base redirects this entity's own ID; the loop then redirects each border point in place.
    /// </summary>
    public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        base.ApplyEntityIDRedirector(entityIDRedirectors);

        for (int i = 0; i < borderPoints.Length; i++)
            borderPoints[i].ApplyEntityIDRedirector(entityIDRedirectors);
    }
    #endregion

    #region Create Entity
    /// <summary>
    /// A non-surface existingEntity becomes null through the as cast before the lookup.
    /// </summary>
    public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        // Try to get existing entities to reuse them if existing
        ScpSurfaceObject existingSurfaceObject = FindExistingEntity((existingEntity as ScpSurfaceObject));

        return new ScpSurfaceObjectFactory(new ScpSurfaceObjectFactoryParams(this, existingSurfaceObject)).CreateEntity();
    }
    #endregion
}
