/*
 * Door parameters and factory. A new parameter set starts at the default door height, and one
 * rebuilt from key infos takes everything from the base surface-opening parameters. The factory
 * overrides only call the base.
 */
using UnityEngine;

[System.Serializable]
public class ScpDoorFactoryParams : ScpSurfaceOpeningFactoryParams<ScpDoor, ScpSurfaceOpeningKeyInfos>
{
    public ScpDoorFactoryParams()
    {
        // Only this constructor sets a height here; the key-infos constructor gets it from the key
        // infos through the base.
        openingHeight = ScpSurfaceOpening.DEFAULT_DOOR_HEIGHT;
    }

    public ScpDoorFactoryParams(ScpSurfaceOpeningKeyInfos keyInfos, ScpDoor existingDoor): base(keyInfos, existingDoor)
    {

    }
}

public class ScpDoorFactory : ScpSurfaceOpeningFactory<ScpDoor, ScpDoorFactoryParams, ScpSurfaceOpeningKeyInfos>
{
    public ScpDoorFactory(ScpDoorFactoryParams factoryParams) : base(factoryParams) { }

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
