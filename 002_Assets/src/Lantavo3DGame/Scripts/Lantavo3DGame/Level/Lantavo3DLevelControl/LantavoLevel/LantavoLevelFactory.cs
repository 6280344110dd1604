using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LantavoLevelFactoryParams : LantavoMBEntityFactoryParams<LantavoLevel, LantavoLevelKeyInfos>
{

    public List<LantavoBuildingFloor> GetBuildingFloors() { return buildingFloors; }
    public string GetLevelName() { return levelName; }
    public List<LantavoEntityLink2KeyInfos> GetEntityLink2KeyInfos() { return entityLink2KeyInfos; }

    public List<LantavoBuildingFloor> buildingFloors { private get; set; } = new List<LantavoBuildingFloor>();
    public string levelName { private get; set; } = "DefaultLevelName";
    public List<LantavoEntityLink2KeyInfos> entityLink2KeyInfos { private get; set; } = new List<LantavoEntityLink2KeyInfos>();

    public LantavoLevelFactoryParams()
    {
        shouldRegisterEntity = true;

        shouldCreateEntityLinkPorts = false;
    }
    public LantavoLevelFactoryParams(LantavoLevelKeyInfos keyInfos, LantavoLevel existingLevel) : base(keyInfos, existingLevel)
    {
        shouldCreateEntityLinkPorts = false;

        for (int i = 0; i < keyInfos.GetBuildingFloorsKeyInfos().Length; i++)
        {
            var existingFloor = existingLevel?.GetBuildingFloor(i);
            var buildingFloorFactoryParams = new LantavoBuildingFloorFactoryParams(keyInfos.GetBuildingFloorsKeyInfos()[i], existingFloor);
            var buildingFloorFactory = new LantavoBuildingFloorFactory(buildingFloorFactoryParams);
            buildingFloors.Add(buildingFloorFactory.CreateEntity());
        }

        levelName = keyInfos.GetLevelName();

        for (int i = 0; i < keyInfos.GetEntityLink2KeyInfos().Length; i++)
        {
            entityLink2KeyInfos.Add(keyInfos.GetEntityLink2KeyInfos()[i]);
        }
    }

    public override void AssertCompareToEntity(LantavoLevel entity)
    {
        base.AssertCompareToEntity(entity);
    }
}
public class LantavoLevelFactory : LantavoMBEntityFactory<LantavoLevel, LantavoLevelFactoryParams, LantavoLevelKeyInfos>
{
    //-------------- FUNCTIONS --------------
    public LantavoLevelFactory(LantavoLevelFactoryParams factoryParams) : base(factoryParams) { }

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

        CreateEntityLinks();
    }

    void CreateEntityLinks()
    {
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
