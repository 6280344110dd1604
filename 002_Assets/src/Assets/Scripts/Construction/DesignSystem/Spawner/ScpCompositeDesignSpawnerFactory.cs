/*
 * Factory parameters and factory for composite design spawners, following the same pattern as the
 * design item factory. The params carry an optional composite design's key infos, which are set
 * directly by ScpCompositeDesignSpawner.Create or rebuilt from saved key infos through their
 * composite design ID. After the base setup, the factory passes the design to SetCompositeDesign,
 * which only deletes and respawns the instance once the entity is initialized.
 */
using System;
using UnityEngine;

[Serializable]
public class ScpCompositeDesignSpawnerFactoryParams : ScpDesignSpawnerFactoryParams<ScpCompositeDesignSpawner>
{
    /// <summary>
    /// The getter is private, so callers read the design through GetCompositeDesign; the property
    /// defaults to an empty optional.
    /// </summary>
    public ScpOptionalCompositeDesignKeyInfos compositeDesign { private get; set; } = new ();
    public ScpCompositeDesignKeyInfos GetCompositeDesign()
    {
        return compositeDesign.GetCompositeDesignKeyInfos();
    }

    public ScpCompositeDesignSpawnerFactoryParams()
    {}

    public ScpCompositeDesignSpawnerFactoryParams(ScpDesignSpawnerKeyInfos keyInfos,
        ScpCompositeDesignSpawner existingCompositeDesignSpawner) : base(keyInfos,
        existingCompositeDesignSpawner)
    {
        // Built from the saved composite design ID rather than from a key infos object.
        this.compositeDesign = new ScpOptionalCompositeDesignKeyInfos(keyInfos.GetCompositeDesignID());
    }

    public override void AssertCompareToEntity(ScpCompositeDesignSpawner entity)
    {
        base.AssertCompareToEntity(entity);
    }
}

public class ScpCompositeDesignSpawnerFactory : ScpDesignSpawnerFactory<ScpCompositeDesignSpawner,
    ScpCompositeDesignSpawnerFactoryParams>
{
    public ScpCompositeDesignSpawnerFactory(ScpCompositeDesignSpawnerFactoryParams factoryParams) : base(
        factoryParams)
    {
    }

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
        // Applied after the base setup, so the design is set last.
        createdEntity.SetCompositeDesign(factoryParams.GetCompositeDesign());
    }

    protected override void CleanExistingEntity()
    {
        base.CleanExistingEntity();
    }
}
