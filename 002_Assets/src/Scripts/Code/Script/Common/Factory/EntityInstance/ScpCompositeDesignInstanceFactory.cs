/*
 * Builds a composite design instance through the base entity factory steps: parameter checks come
 * first, then the composite design, default local size and generation seed are copied from the
 * params onto the created entity.
 */
using System;
using UnityEngine;

public class ScpCompositeDesignInstanceFactory : ScpMBEntityFactory<ScpCompositeDesignInstance, ScpCompositeDesignInstanceFactoryParams, ScpCompositeDesignKeyInfos>
{
    public ScpCompositeDesignInstanceFactory(ScpCompositeDesignInstanceFactoryParams factoryParams) : base(factoryParams)
    {
    }

    /// <summary>
    /// The base check runs first, and its false is returned unchanged, but a missing composite
    /// design throws instead of returning false.
    /// </summary>
    protected override bool AreFactoryParamsValid()
    {
        if (!base.AreFactoryParamsValid())
            return false;

        if (factoryParams.GetCompositeDesign() == null)
            throw new ArgumentException("CompositeDesign cannot be null");

        return true;
    }

    protected override void SetupEntityProperties()
    {
        base.SetupEntityProperties();

        createdEntity.SetCompositeDesign(factoryParams.GetCompositeDesign());
        createdEntity.SetDefaultLocalSize(factoryParams.GetDefaultLocalSize());
        createdEntity.SetGenerationSeed(factoryParams.GetGenerationSeed());
    }

    protected override void CleanExistingEntity()
    {
        base.CleanExistingEntity();
    }
}
