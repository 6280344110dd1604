using System;
using UnityEngine;
[Serializable]
public class LantavoStairKeyInfos : LantavoEntityKeyInfos
{
    //-------------- PROPERTIES --------------
    [SerializeField]
    protected Lantavo3DSegmentKeyInfos mainSegmentKeyInfos;
    [SerializeField]
    protected float width;
    [SerializeField]
    protected int generationSeed;
    [SerializeField]
    protected int stairPresetID;
    [SerializeField]
    protected float stepHeight = 0.2f;
    [SerializeField]
    protected EStairSegmentAlignmentMode alignmentMode;

    //-------------- GETTERS/SETTERS --------------
    public Lantavo3DSegmentKeyInfos GetMainSegmentKeyInfos() { return mainSegmentKeyInfos; }
    public float GetWidth() { return width; }
    public int GetGenerationSeed() { return generationSeed; }
    public int GetStairPresetID() { return stairPresetID; }
    public float GetStepHeight() { return stepHeight; }
    public EStairSegmentAlignmentMode GetAlignmentMode() {  return alignmentMode; }

    //-------------- ENTITY INTERFACE METHODS --------------
    public override string GetDescription()
    {
        return "STAIR[" + GetEntityID().ToString() + "] (" + mainSegmentKeyInfos.GetDescription() + ")";
    }

    //-------------- STATIC METHODS --------------
    public static LantavoStairKeyInfos Create(int entityID, int parentEntityID, Lantavo3DSegmentKeyInfos mainSegmentKeyInfos, int generationSeed, int stairPresetID, float stepHeight, float width, EStairSegmentAlignmentMode alignmentMode)
    {
        return new LantavoStairKeyInfos(entityID, parentEntityID, mainSegmentKeyInfos, generationSeed, stairPresetID, stepHeight, width, alignmentMode);
    }

    //-------------- FUNCTIONS --------------
    public LantavoStairKeyInfos(int entityID, int parentEntityID, 
        Lantavo3DSegmentKeyInfos mainSegmentKeyInfos, int generationSeed,
        int stairPresetID, float stepHeight, float width, EStairSegmentAlignmentMode alignmentMode) : base(entityID, parentEntityID, false)
    {
        this.mainSegmentKeyInfos = mainSegmentKeyInfos;
        this.generationSeed = generationSeed;
        this.stairPresetID = stairPresetID;
        this.stepHeight = stepHeight;
        this.width = width;
        this.alignmentMode = alignmentMode;
    }
    public override System.Collections.Generic.List<int> GetAllEntityIDs()
    {
        System.Collections.Generic.List<int> ids = new System.Collections.Generic.List<int>();
        ids.AddRange(mainSegmentKeyInfos.GetAllEntityIDs());
        ids.AddRange(base.GetAllEntityIDs());

        return ids;
    }
    public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        mainSegmentKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);
        base.ApplyEntityIDRedirector(entityIDRedirectors);
    }
    public override ILantavoEntity CreateEntityInstance(ILantavoEntity existingEntity = null)
    {
        LantavoStair existingStair = FindExistingEntity<LantavoStair>(existingEntity as LantavoStair);
        LantavoStairFactoryParams stairFactoryParams = new LantavoStairFactoryParams(this, existingStair);
        LantavoStairFactory stairFactory = new LantavoStairFactory(stairFactoryParams);
        LantavoStair stair = (LantavoStair)stairFactory.CreateEntity();

        return stair;
    }
}
