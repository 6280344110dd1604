/*
 * Builds design spawners from key infos. The parameter class collects main segment, origin anchor,
 * desired size, rotation and seed. When an existing spawner is given, its segment and anchor go
 * into the optional wrappers. The factory checks that exactly one of segment and anchor resolves,
 * then pushes every value onto the entity through its public setters. AssertCompareToEntity checks
 * that a built entity matches the parameters.
 */
using System;
using UnityEngine;

[Serializable]
public class ScpDesignSpawnerFactoryParams<TSpawnerType> : ScpMBEntityFactoryParams<TSpawnerType, ScpDesignSpawnerKeyInfos>
    where TSpawnerType : ScpDesignSpawner
{
    /// <summary>
    /// Setters are public and getters private, so values are read through the Get methods below.
    /// </summary>
    public ScpOptional3DSegment mainSegment { private get; set; } = new ScpOptional3DSegment(null);
    public ScpOptionalWorldPoint originAnchor { private get; set; } = new ScpOptionalWorldPoint((ScpWorldPoint)null);
    public Vector3 desiredLocalSize { private get; set; } = Vector3.one;
    public Quaternion desiredLocalRotation { private get; set; } = Quaternion.identity;
    public int generationSeed { private get; set; } = -1;

    public ScpDesignSpawnerFactoryParams() { }

    public ScpDesignSpawnerFactoryParams(
        ScpDesignSpawnerKeyInfos keyInfos,
        TSpawnerType existingDesignSpawner) : base(keyInfos, existingDesignSpawner)
    {
        // With no existing spawner, the wrappers get null and rely on the key infos alone.
        Scp3DSegment seg = existingDesignSpawner != null ? existingDesignSpawner.GetMainSegment() : null;
        mainSegment = new ScpOptional3DSegment(keyInfos.GetMainSegmentKeyInfos(),
            seg);

        ScpWorldPoint worldPoint = existingDesignSpawner != null ? existingDesignSpawner.GetOriginAnchor() : null;
        originAnchor = new ScpOptionalWorldPoint(keyInfos.GetOriginAnchorKeyInfos(),
            worldPoint);

        // Size, rotation and seed always come from the key infos, never from the existing spawner.
        desiredLocalSize = keyInfos.GetDesiredSize();
        desiredLocalRotation = keyInfos.GetDesiredRotation();
        generationSeed = keyInfos.GetGenerationSeed();
    }

    public Scp3DSegment GetMainSegment()
    {
        return mainSegment.segment;
    }

    public ScpWorldPoint GetOriginAnchor()
    {
        return originAnchor.worldPoint;
    }

    public Vector3 GetDesiredLocalSize()
    {
        return desiredLocalSize;
    }

    public Quaternion GetDesiredLocalRotation()
    {
        return desiredLocalRotation;
    }

    public int GetGenerationSeed()
    {
        return generationSeed;
    }

    public override void AssertCompareToEntity(TSpawnerType entity)
    {
        base.AssertCompareToEntity(entity);
        // Size and rotation are compared within 0.0001, with rotation compared as Euler angles.
        // The seed must match exactly.
        UnityExtensions.AssertAlmostEqual(GetDesiredLocalSize(), entity.GetDesiredLocalSize(), "Desired local size is not the same", 0.0001f);
        UnityExtensions.AssertAlmostEqual(GetDesiredLocalRotation().eulerAngles, entity.GetLocalDesiredRotation().eulerAngles, "Desired local rotation is not the same", 0.0001f);
        Debug.Assert(GetGenerationSeed() == entity.GetGenerationSeed());
    }
}

public class ScpDesignSpawnerFactory<TSpawnerType, TFactoryParamsType> : ScpMBEntityFactory<TSpawnerType, TFactoryParamsType, ScpDesignSpawnerKeyInfos>
    where TSpawnerType : ScpDesignSpawner
    where TFactoryParamsType : ScpDesignSpawnerFactoryParams<TSpawnerType>
{
    public ScpDesignSpawnerFactory(TFactoryParamsType factoryParams) : base(factoryParams) { }

    protected override bool AreFactoryParamsValid()
    {
        if (!base.AreFactoryParamsValid())
        {
            return false;
        }

        bool hasMainSegment = factoryParams.GetMainSegment() != null;
        bool hasOriginAnchor = factoryParams.GetOriginAnchor() != null;
        // Having both or neither throws ArgumentException instead of returning false.
        if ((hasMainSegment && hasOriginAnchor) || (!hasMainSegment && !hasOriginAnchor))
        {
            throw new ArgumentException("One and only one of the main segment and the origin anchor can be valid");
        }

        return true;
    }

    /// <summary>
    /// The setters' HasBeenInitialized guard controls whether each one refreshes the gizmo and
    /// schedules an update. Setting the segment and the anchor separately can briefly leave both
    /// assigned.
    /// </summary>
    protected override void SetupEntityProperties()
    {
        base.SetupEntityProperties();
        createdEntity.SetMainSegment(factoryParams.GetMainSegment());
        createdEntity.SetOriginAnchor(factoryParams.GetOriginAnchor());
        createdEntity.SetDesiredLocalSize(factoryParams.GetDesiredLocalSize());
        createdEntity.SetDesiredLocalRotation(factoryParams.GetDesiredLocalRotation());
        createdEntity.SetGenerationSeed(factoryParams.GetGenerationSeed());
    }

    protected override void CleanExistingEntity()
    {
        base.CleanExistingEntity();
    }
}
