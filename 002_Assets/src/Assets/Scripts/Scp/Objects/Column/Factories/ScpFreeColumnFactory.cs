/*
 * Builds ScpFreeColumn entities through the shared simple-column factory base. Each override here
 * only calls the base implementation, so parameter validation, property setup and cleanup of an
 * existing column all behave exactly as the base defines them.
 */
using UnityEngine;

public class ScpFreeColumnFactory : ScpSimpleColumnFactory<
        ScpFreeColumn,
        ScpFreeColumnFactoryParams,
        ScpFreeColumnKeyInfos>
{
    public ScpFreeColumnFactory(ScpFreeColumnFactoryParams factoryParams) : base(factoryParams)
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
    }

    protected override void CleanExistingEntity()
    {
        base.CleanExistingEntity();
    }
}
