/*
 * Carries a segment's two endpoints and ownership flag into Scp3DSegmentFactory. The params are
 * set either directly by Scp3DSegment.Create or rebuilt from saved key infos, where points are
 * reused from an existing segment or looked up by ID. The factory rejects params missing either
 * point, builds a bare Scp3DSegment, and assigns both points before applying the ownership flag.
 */
using ByteCobra.Logging;
using System;
using UnityEngine;

[Serializable]
public class Scp3DSegmentFactoryParams : ScpEntityFactoryParams<Scp3DSegment, Scp3DSegmentKeyInfos>
{
    /// <summary>
    /// Getters are private, so readers use the virtual Get methods below.
    /// </summary>
    public bool hasControlOverPoints { private get; set; } = false;

    public ScpOptionalWorldPoint pointA { private get; set; } = new ScpOptionalWorldPoint();
    public ScpOptionalWorldPoint pointB { private get; set; } = new ScpOptionalWorldPoint();

    public virtual bool GetHasControlOverPoints()
    {
        return hasControlOverPoints;
    }
    public virtual ScpWorldPoint GetPointA()
    {
        return pointA.worldPoint;
    }
    public virtual ScpWorldPoint GetPointB()
    {
        return pointB.worldPoint;
    }

    public Scp3DSegmentFactoryParams() { }

    public Scp3DSegmentFactoryParams(Scp3DSegmentKeyInfos keyInfos, Scp3DSegment existingSegment) : base(keyInfos, existingSegment)
    {
        // Prefers the existing segment's point. If there is none, or that point is null, it looks
        // up the registered entity by the saved point ID, giving null if it is absent or not a
        // ScpWorldPoint.
        ScpWorldPoint createdPointA = existingSegment?.GetPointA() ?? ScpEntityManager.GetEntity(keyInfos.GetPointAKeyInfos().GetEntityID()) as ScpWorldPoint;
        ScpWorldPoint createdPointB = existingSegment?.GetPointB() ?? ScpEntityManager.GetEntity(keyInfos.GetPointBKeyInfos().GetEntityID()) as ScpWorldPoint;

        hasControlOverPoints = keyInfos.HasControlOverPoints();
        pointA = new ScpOptionalWorldPoint(keyInfos.GetPointAKeyInfos(), createdPointA, hasControlOverPoints);
        pointB = new ScpOptionalWorldPoint(keyInfos.GetPointBKeyInfos(), createdPointB, hasControlOverPoints);
    }
    public override void AssertCompareToEntity(Scp3DSegment entity)
    {
        base.AssertCompareToEntity(entity);
    }
}

public class Scp3DSegmentFactory : ScpEntityFactory<Scp3DSegment, Scp3DSegmentFactoryParams, Scp3DSegmentKeyInfos>
{
    public Scp3DSegmentFactory(Scp3DSegmentFactoryParams factoryParams) : base(factoryParams) { }

    protected override bool AreFactoryParamsValid()
    {
        bool baseResult = base.AreFactoryParamsValid();
        if(!baseResult)
        {
            return false;
        }

        // Rejects params missing either endpoint, since the segment dereferences both during
        // setup.
        if(factoryParams.GetPointA() == null || factoryParams.GetPointB() == null)
        {
            return false;
        }
        return true;
    }

    protected override Scp3DSegment CreateEntityInstance()
    {
        return new Scp3DSegment();
    }

    protected override void SetupEntityProperties()
    {
        base.SetupEntityProperties();

        // Points are assigned first because SetHasControlOverPoints(true) reparents both and would
        // fail on null points.
        createdEntity.SetPointA(factoryParams.GetPointA());
        createdEntity.SetPointB(factoryParams.GetPointB());
        createdEntity.SetHasControlOverPoints(factoryParams.GetHasControlOverPoints());
    }

    protected override void CleanExistingEntity()
    {
        base.CleanExistingEntity();
    }
}
