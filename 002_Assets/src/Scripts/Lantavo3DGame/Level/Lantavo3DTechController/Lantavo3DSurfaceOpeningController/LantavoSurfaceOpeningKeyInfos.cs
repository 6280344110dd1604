/*
 * Holds a wall opening as a serializable snapshot: height, base height offset, a window flag, its
 * segment, and frame and inside composite design IDs. The parent ID passed to the base is the ID
 * of the wall that holds the opening. ID listing and redirection go through the segment first and
 * then the base. CreateEntityInstance uses the window flag to choose between the window factory
 * and the door factory, so a single snapshot type rebuilds both kinds of opening.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class ScpSurfaceOpeningKeyInfos : ScpEntityKeyInfos
{
    //-------------- PROPERTIES --------------
    [SerializeField]
    protected float height;
    [SerializeField]
    protected float baseHeightOffset;
    [SerializeField]
    protected bool isWindow;
    [SerializeField]
    protected Scp3DSegmentKeyInfos segmentKeyInfos;
    /// <summary>
    /// Data saved under the old field name insidePropsID is loaded into frameCompositeDesignID.
    /// </summary>
    [FormerlySerializedAs("insidePropsID")]
    [SerializeField]
    protected int frameCompositeDesignID = -1;
    [SerializeField]
    protected int insideCompositeDesignID = -1;


    //-------------- GETTERS/SETTERS --------------
    public float GetHeight() { return height; }
    public float GetBaseHeightOffset() { return baseHeightOffset; }
    public bool GetIsWindow() { return isWindow; }
    public Scp3DSegmentKeyInfos GetSegmentKeyInfos() { return segmentKeyInfos; }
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
    public static ScpSurfaceOpeningKeyInfos Create(int entityID, float height, float baseHeightOffset, bool isWindow, Scp3DSegmentKeyInfos segmentKeyInfos, int parentWallEntityID, int frameCompositeDesignID, int insideCompositeDesignID)
    {
        return new ScpSurfaceOpeningKeyInfos(entityID, height, baseHeightOffset, isWindow, segmentKeyInfos, parentWallEntityID, frameCompositeDesignID, insideCompositeDesignID);
    }


    //-------------- FUNCTIONS --------------
    public ScpSurfaceOpeningKeyInfos(int entityID, float height, float baseHeightOffset, bool isWindow, 
        Scp3DSegmentKeyInfos segmentKeyInfos, int parentWallEntityID, int frameCompositeDesignID, int insideCompositeDesignID) : base(entityID, parentWallEntityID, false)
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
        // The segment's IDs come before the base IDs in the returned list.
        ids.AddRange(segmentKeyInfos.GetAllEntityIDs());

        ids.AddRange(base.GetAllEntityIDs());

        return ids;
    }
    public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        segmentKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);

        base.ApplyEntityIDRedirector(entityIDRedirectors);
    }
    public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        // The existing opening is found as a ScpSurfaceOpening and then cast to the kind chosen by
        // isWindow. For example, an existing door with isWindow set to true gives the window
        // factory a null existing window, so a new window is built.
        ScpSurfaceOpening existingSurfaceOpening = FindExistingEntity<ScpSurfaceOpening>(existingEntity as ScpSurfaceOpening);

        if(isWindow)
        {
            ScpWindowFactoryParams windowFactoryParams = new ScpWindowFactoryParams(this, existingSurfaceOpening as ScpWindow);
            ScpWindowFactory windowFactory = new ScpWindowFactory(windowFactoryParams);
            return windowFactory.CreateEntity();
        }
        else
        {
            ScpDoorFactoryParams doorFactoryParams = new ScpDoorFactoryParams(this, existingSurfaceOpening as ScpDoor);
            ScpDoorFactory doorFactory = new ScpDoorFactory(doorFactoryParams);
            return doorFactory.CreateEntity();
        }
    }
}
