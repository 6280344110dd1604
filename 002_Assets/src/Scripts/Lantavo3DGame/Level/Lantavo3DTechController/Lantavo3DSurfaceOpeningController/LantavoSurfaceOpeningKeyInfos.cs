using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class LantavoSurfaceOpeningKeyInfos : LantavoEntityKeyInfos
{
    //-------------- PROPERTIES --------------
    [SerializeField]
    protected float height;
    [SerializeField]
    protected float baseHeightOffset;
    [SerializeField]
    protected bool isWindow;
    [SerializeField]
    protected Lantavo3DSegmentKeyInfos segmentKeyInfos;
    [FormerlySerializedAs("insidePropsID")]
    [SerializeField]
    protected int frameCompositeDesignID = -1;
    [SerializeField]
    protected int insideCompositeDesignID = -1;


    //-------------- GETTERS/SETTERS --------------
    public float GetHeight() { return height; }
    public float GetBaseHeightOffset() { return baseHeightOffset; }
    public bool GetIsWindow() { return isWindow; }
    public Lantavo3DSegmentKeyInfos GetSegmentKeyInfos() { return segmentKeyInfos; }
    public int GetFrameCompositeDesignID() { return frameCompositeDesignID; }
    public int GetInsideCompositeDesignID() { return insideCompositeDesignID; }


    //-------------- ENTITY INTERFACE METHODS --------------
    public override int GetInstanciatingPriority()
    {
        return 6;
    }
    public override string GetDescription()
    {
        return "OPENING[" + GetEntityID().ToString() + "] (" + segmentKeyInfos.GetDescription() + ")";
    }

    //-------------- STATIC METHODS --------------
    public static LantavoSurfaceOpeningKeyInfos Create(int entityID, float height, float baseHeightOffset, bool isWindow, Lantavo3DSegmentKeyInfos segmentKeyInfos, int parentWallEntityID, int frameCompositeDesignID, int insideCompositeDesignID)
    {
        return new LantavoSurfaceOpeningKeyInfos(entityID, height, baseHeightOffset, isWindow, segmentKeyInfos, parentWallEntityID, frameCompositeDesignID, insideCompositeDesignID);
    }


    //-------------- FUNCTIONS --------------
    public LantavoSurfaceOpeningKeyInfos(int entityID, float height, float baseHeightOffset, bool isWindow, 
        Lantavo3DSegmentKeyInfos segmentKeyInfos, int parentWallEntityID, int frameCompositeDesignID, int insideCompositeDesignID) : base(entityID, parentWallEntityID, false)
    {
        this.height = height;
        this.baseHeightOffset = baseHeightOffset;
        this.isWindow = isWindow;
        this.segmentKeyInfos = segmentKeyInfos;
        this.frameCompositeDesignID = frameCompositeDesignID;
        this.insideCompositeDesignID = insideCompositeDesignID;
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
        LantavoSurfaceOpening existingSurfaceOpening = FindExistingEntity<LantavoSurfaceOpening>(existingEntity as LantavoSurfaceOpening);

        if(isWindow)
        {
            LantavoWindowFactoryParams windowFactoryParams = new LantavoWindowFactoryParams(this, existingSurfaceOpening as LantavoWindow);
            LantavoWindowFactory windowFactory = new LantavoWindowFactory(windowFactoryParams);
            LantavoWindow window = (LantavoWindow)windowFactory.CreateEntity();
            return window;
        }
        else
        {
            LantavoDoorFactoryParams doorFactoryParams = new LantavoDoorFactoryParams(this, existingSurfaceOpening as LantavoDoor);
            LantavoDoorFactory doorFactory = new LantavoDoorFactory(doorFactoryParams);
            LantavoDoor door = (LantavoDoor)doorFactory.CreateEntity();
            return door;
        }
    }
}
