/*
 * Builds a level entity from its saved key infos. The params constructor first walks the floor key
 * infos in order. For each index it reuses the existing level's floor when there is one, and
 * builds the floor through its own factory before the level is set up. It also copies the level
 * name and the link key infos. ScpLevelFactory then gives the floors and name to the created level
 * in SetupEntityProperties. Only in InitializeEntity, after base initialization, does it
 * instantiate each stored link.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ScpLevelFactoryParams : ScpMBEntityFactoryParams<ScpLevel, ScpLevelKeyInfos>
{

    public List<ScpBuildingFloor> GetBuildingFloors() { return buildingFloors; }
    public string GetLevelName() { return levelName; }
    public List<ScpEntityLink2KeyInfos> GetEntityLink2KeyInfos() { return entityLink2KeyInfos; }

    public List<ScpBuildingFloor> buildingFloors { private get; set; } = new List<ScpBuildingFloor>();
    public string levelName { private get; set; } = "DefaultLevelName";
    public List<ScpEntityLink2KeyInfos> entityLink2KeyInfos { private get; set; } = new List<ScpEntityLink2KeyInfos>();

    /// <summary>
    /// The parameterless form keeps empty floor and link lists and the default name, turns entity
    /// registration on and turns link port creation off.
    /// </summary>
    public ScpLevelFactoryParams()
    {
        shouldRegisterEntity = true;

        shouldCreateEntityLinkPorts = false;
    }
    /// <summary>
    /// Floors are built here, at parameter time, so the factory only attaches finished floor
    /// entities to the level later.
    /// </summary>
    public ScpLevelFactoryParams(ScpLevelKeyInfos keyInfos, ScpLevel existingLevel) : base(keyInfos, existingLevel)
    {
        shouldCreateEntityLinkPorts = false;

        for (int i = 0; i < keyInfos.GetBuildingFloorsKeyInfos().Length; i++)
        {
            // GetBuildingFloor returns null for an index past the existing level's floor count,
            // and the ?. gives null when there is no existing level. Either way that floor is
            // built new; a level with 2 floors loaded from 3 key infos reuses floors 0 and 1 and
            // creates floor 2.
            var existingFloor = existingLevel?.GetBuildingFloor(i);
            var buildingFloorFactoryParams = new ScpBuildingFloorFactoryParams(keyInfos.GetBuildingFloorsKeyInfos()[i], existingFloor);
            var buildingFloorFactory = new ScpBuildingFloorFactory(buildingFloorFactoryParams);
            buildingFloors.Add(buildingFloorFactory.CreateEntity());
        }

        levelName = keyInfos.GetLevelName();

        // The array items are stored as they are, not copied, and turn into entities only in
        // CreateEntityLinks.
        for (int i = 0; i < keyInfos.GetEntityLink2KeyInfos().Length; i++)
        {
            entityLink2KeyInfos.Add(keyInfos.GetEntityLink2KeyInfos()[i]);
        }
    }

    public override void AssertCompareToEntity(ScpLevel entity)
    {
        base.AssertCompareToEntity(entity);
    }
}
public class ScpLevelFactory : ScpMBEntityFactory<ScpLevel, ScpLevelFactoryParams, ScpLevelKeyInfos>
{
    //-------------- FUNCTIONS --------------
    public ScpLevelFactory(ScpLevelFactoryParams factoryParams) : base(factoryParams) { }

    protected override bool AreFactoryParamsValid()
    {
        if (!base.AreFactoryParamsValid()) return false;

        return true;
    }

    protected override void SetupEntityProperties()
    {
        base.SetupEntityProperties();

        createdEntity.SetBuildingFloors(factoryParams.GetBuildingFloors());
        createdEntity.SetLevelName(factoryParams.GetLevelName());
    }
    protected override void InitializeEntity()
    {
        base.InitializeEntity();

        // Links are instantiated only after base initialization of the level has finished.
        CreateEntityLinks();
    }

    void CreateEntityLinks()
    {
        // CreateEntityInstance is called on each link key info in list order, and its return value
        // is discarded.
        for (int i = 0; i < factoryParams.GetEntityLink2KeyInfos().Count; i++)
        {
            factoryParams.GetEntityLink2KeyInfos()[i].CreateEntityInstance();
        }
    }

    protected override void CleanExistingEntity()
    {
        base.CleanExistingEntity();
    }
}
