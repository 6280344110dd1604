/*
 * Builds link entities from a parameter object. The params carry the ports, the link type, the
 * undo/redo flag and the creation args, and the factory's setup step copies them onto the created
 * link. The params' setters are public but their getters are private, so values are read back only
 * through the Get methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ScpEntityLink2FactoryParams<TLinkType> : ScpEntityFactoryParams<TLinkType, ScpEntityLink2KeyInfos>
    where TLinkType : ScpEntityLink2
{
    /// <summary>
    /// Defaults to an empty list, so SetPorts receives a valid list even when the caller sets no
    /// ports.
    /// </summary>
    public List<ScpEntityLinkPort> ports { private get; set; } = new List<ScpEntityLinkPort>();
    public EEntityLinkType entityLinkType { private get; set; } = EEntityLinkType.NONE;
    public bool supportsUndoRedo { private get; set; } = true;
    public string[] linkCreationArgs { private get; set; } = new string[0];

    public ScpEntityLink2FactoryParams() : base()
    {
        // Turns off the base factory's port creation for links.
        shouldCreateEntityLinkPorts = false;
    }

    public virtual List<ScpEntityLinkPort> GetPorts() { return ports; }
    public EEntityLinkType GetEntityLinkType() { return entityLinkType; }
    public bool GetSupportsUndoRedo() { return supportsUndoRedo; }
    public string[] GetLinkCreationArgs() { return linkCreationArgs; }
    public override void AssertCompareToEntity(TLinkType entity)
    {
        base.AssertCompareToEntity(entity);
        for (int i = 0; i < ports.Count; i++)
        {
        }
    }
}

/// <summary>
/// Factory class to create link instances
/// </summary>
/// <typeparam name="TLinkType"></typeparam>
/// <typeparam name="TFactoryParamsType"></typeparam>
public class ScpEntityLink2Factory<TLinkType, TFactoryParamsType> : ScpEntityFactory<TLinkType, TFactoryParamsType, ScpEntityLink2KeyInfos>
    where TLinkType : ScpEntityLink2
    where TFactoryParamsType : ScpEntityLink2FactoryParams<TLinkType>
{

    public ScpEntityLink2Factory(TFactoryParamsType factoryParams) : base(factoryParams)
    {
    }

    protected override bool AreFactoryParamsValid()
    {
        if (!base.AreFactoryParamsValid())
            return false;
        return true;
    }
    /// <summary>
    /// SetPorts throws once the entity is initialized, so this setup has to run before
    /// initialization. The link type is assigned after the ports, so any removal check inside
    /// SetPorts uses the type the link held before.
    /// </summary>
    protected override void SetupEntityProperties()
    {
        base.SetupEntityProperties();
        createdEntity.SetPorts(factoryParams.GetPorts());
        createdEntity.SetEntityLinkType(factoryParams.GetEntityLinkType());
        createdEntity.SetShouldSupportUndoRedo(factoryParams.GetSupportsUndoRedo());
    }

    protected override void CleanExistingEntity()
    {
        base.CleanExistingEntity();
    }

}
