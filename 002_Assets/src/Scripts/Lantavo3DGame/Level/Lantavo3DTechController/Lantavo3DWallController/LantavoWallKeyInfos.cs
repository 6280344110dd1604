using System;
using UnityEngine;

[Serializable]
public class LantavoWallKeyInfos : LantavoMultiSurfaceMeshKeyInfos
{
    //-------------- PROPERTIES --------------
    [SerializeField]
    protected float height;
    [SerializeField]
    protected float positiveThickness;
    [SerializeField]
    protected float negativeThickness;
    [SerializeField]
    protected int forwardSurfaceFillingParamID = -1;
    [SerializeField]
    protected int backwardSurfaceFillingParamID = -1;
    [SerializeField]
    protected int sideSurfaceFillingParamID = -1;

    [SerializeField]
    protected Lantavo3DSegmentKeyInfos segmentKeyInfos;


    //-------------- GETTERS/SETTERS --------------
    public float GetHeight() { return height; }
    public float GetPositiveThickness() { return positiveThickness; }
    public float GetNegativeThickness() { return negativeThickness; }
    public int GetForwardSurfaceFillingParamID() { return forwardSurfaceFillingParamID; }
    public int GetBackwardSurfaceFillingParamID() { return backwardSurfaceFillingParamID; }
    public int GetSideSurfaceFillingParamID() { return sideSurfaceFillingParamID; }
    public Lantavo3DSegmentKeyInfos GetSegmentKeyInfos() { return segmentKeyInfos; }

    //-------------- ENTITY INTERFACE METHODS --------------
    public override string GetDescription()
    {
        return "WALL[" + GetEntityID().ToString() + "] (" + segmentKeyInfos.GetDescription() + ")";
    }

    //-------------- STATIC METHODS --------------
    public static LantavoWallKeyInfos Create(int entityID, int parentEntityID,
        int generationSeed,
        float height, float positiveThickness, float negativeThickness,
        int forwardSurfaceFillingParamID, int backwardSurfaceFillingParamID, int sideSurfaceFillingParamID,
        Lantavo3DSegmentKeyInfos segmentKeyInfos)
    {
        return new LantavoWallKeyInfos(entityID, parentEntityID,
            generationSeed,
            height, positiveThickness, negativeThickness,
            forwardSurfaceFillingParamID, backwardSurfaceFillingParamID, sideSurfaceFillingParamID,
            segmentKeyInfos);
    }

    //-------------- FUNCTIONS --------------
    public LantavoWallKeyInfos(int entityID, int parentEntityID,
        int generationSeed,
        float height, float positiveThickness, float negativeThickness,
        int forwardSurfaceFillingParamID, int backwardSurfaceFillingParamID, int sideSurfaceFillingParamID,
        Lantavo3DSegmentKeyInfos segmentKeyInfos) : base(entityID, parentEntityID, generationSeed)
    {
        this.height = height;
        this.positiveThickness = positiveThickness;
        this.negativeThickness = negativeThickness;
        this.forwardSurfaceFillingParamID = forwardSurfaceFillingParamID;
        this.backwardSurfaceFillingParamID = backwardSurfaceFillingParamID;
        this.sideSurfaceFillingParamID = sideSurfaceFillingParamID;
        this.segmentKeyInfos = segmentKeyInfos;
    }
    public override System.Collections.Generic.List<int> GetAllEntityIDs()
    {
        System.Collections.Generic.List<int> ids = new System.Collections.Generic.List<int>();
        ids.AddRange(segmentKeyInfos.GetAllEntityIDs());

        ids.AddRange(base.GetAllEntityIDs());

        return ids;
    }
    public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        segmentKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);

        base.ApplyEntityIDRedirector(entityIDRedirectors);
    }

    public override ILantavoEntity CreateEntityInstance(ILantavoEntity existingEntity = null)
    {
        LantavoWall existingWall = FindExistingEntity<ILantavoEntity>(existingEntity) as LantavoWall;

        LantavoWallFactoryParams wallFactoryParams = new LantavoWallFactoryParams(this, existingWall);
        LantavoWallFactory wallFactory = new LantavoWallFactory(wallFactoryParams);
        LantavoWall wall = (LantavoWall)wallFactory.CreateEntity();

        return wall;
    }
}
