/*
 * Factory parameters and factory for design item spawners. The params hold an optional design
 * item, which is set directly by ScpDesignItemSpawner.Create or rebuilt from saved key infos
 * through their design item ID. After the base setup, the factory passes the item to
 * SetDesignItem, which only stores it if the entity has not yet been initialized.
 */
using System;
using UnityEngine;

[Serializable]
public class ScpDesignItemSpawnerFactoryParams : ScpDesignSpawnerFactoryParams<ScpDesignItemSpawner>
{
    /// <summary>
    /// The getter is private, so callers read the item through GetDesignItem; the property defaults
    /// to an empty optional.
    /// </summary>
    public ScpOptionalDesignItem designItem { private get; set; } = new ();
    public ScpDesignItem GetDesignItem()
    {
        return designItem.GetLibElement();
    }

    public ScpDesignItemSpawnerFactoryParams()
    {}
    
    public ScpDesignItemSpawnerFactoryParams(ScpDesignSpawnerKeyInfos keyInfos,
        ScpDesignItemSpawner existingDesignItemSpawner) : base(keyInfos,
        existingDesignItemSpawner)
    {
        // Built from the saved design item ID rather than from an item object.
        this.designItem = new ScpOptionalDesignItem(keyInfos.GetDesignItemID());
    }

    public override void AssertCompareToEntity(ScpDesignItemSpawner entity)
    {
        base.AssertCompareToEntity(entity);
    }
}

public class ScpDesignItemSpawnerFactory : ScpDesignSpawnerFactory<ScpDesignItemSpawner,
    ScpDesignItemSpawnerFactoryParams>
{
    public ScpDesignItemSpawnerFactory(ScpDesignItemSpawnerFactoryParams factoryParams) : base(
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
        // Applied after the base setup has run.
        createdEntity.SetDesignItem(factoryParams.GetDesignItem());
    }

    protected override void CleanExistingEntity()
    {
        base.CleanExistingEntity();
    }
}
