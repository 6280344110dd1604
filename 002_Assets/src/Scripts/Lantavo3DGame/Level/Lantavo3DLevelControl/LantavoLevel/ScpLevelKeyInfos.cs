using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

// The save format of a level: written to SoftwareData/Levels/<levelName>.json by ScpSaveManager
[Serializable]
public class ScpLevelKeyInfos : ScpEntityKeyInfos
{
    //-------------- PROPERTIES --------------
    [SerializeField]
    protected string levelName = "";
    [SerializeField]
    protected string lastSaveDate = "";
    [SerializeField]
    protected string lastExportPath = "";
    [SerializeField]
    protected ScpBuildingFloorKeyInfos[] buildingFloorsKeyInfos = new ScpBuildingFloorKeyInfos[0];
    [SerializeField]
    protected ScpEntityLink2KeyInfos[] entityLink2KeyInfos = new ScpEntityLink2KeyInfos[0];

    //-------------- GETTERS/SETTERS --------------
    public string GetLevelName() { return levelName; }
    public void SetLevelName(string newLevelName) { levelName = newLevelName; }
    // Round-trip date and time, read back with DateTime.Parse to find the last saved level
    public string GetLastSaveDate() { return lastSaveDate; }
    public string GetLastExportPath() { return lastExportPath; }
    public void SetLastExportPath(string newLastExportPath) { lastExportPath = newLastExportPath; }
    public ScpBuildingFloorKeyInfos[] GetBuildingFloorsKeyInfos() { return buildingFloorsKeyInfos; }
    public ScpEntityLink2KeyInfos[] GetEntityLink2KeyInfos() { return entityLink2KeyInfos; }

    //-------------- STATIC METHODS --------------
    public static ScpLevelKeyInfos Create(int entityID, string levelName)
    {
        // The shorter overloads fall back to no floors, no links and an empty export path.
        return Create(entityID, levelName, new ScpBuildingFloorKeyInfos[0], new ScpEntityLink2KeyInfos[0]);
    }
    public static ScpLevelKeyInfos Create(int entityID, string levelName, ScpBuildingFloorKeyInfos[] buildingFloorsKeyInfos, ScpEntityLink2KeyInfos[] entityLink2KeyInfos)
    {
        return Create(entityID, levelName, buildingFloorsKeyInfos, entityLink2KeyInfos, "");
    }
    public static ScpLevelKeyInfos Create(int entityID, string levelName, ScpBuildingFloorKeyInfos[] buildingFloorsKeyInfos, ScpEntityLink2KeyInfos[] entityLink2KeyInfos, string lastExportPath)
    {
        return new ScpLevelKeyInfos(entityID, levelName, buildingFloorsKeyInfos, entityLink2KeyInfos, lastExportPath);
    }

    //-------------- FUNCTIONS --------------
    // The key infos of a level are taken to be saved: they are stamped with the current date
    public ScpLevelKeyInfos(int entityID, string levelName, ScpBuildingFloorKeyInfos[] buildingFloorsKeyInfos, ScpEntityLink2KeyInfos[] entityLink2KeyInfos, string lastExportPath)
        : base(entityID, -1, false)
    {
        this.levelName = levelName;
        // The arrays are stored by reference, not copied, so later changes by the caller show up
        // in the saved level.
        this.buildingFloorsKeyInfos = buildingFloorsKeyInfos;
        this.entityLink2KeyInfos = entityLink2KeyInfos;
        this.lastExportPath = lastExportPath;
        // The invariant culture keeps the round-trip text the same on every machine, so
        // DateTime.Parse can read back what another locale wrote.
        this.lastSaveDate = DateTime.Now.ToString("o", CultureInfo.InvariantCulture);
    }

    public override List<int> GetAllEntityIDs()
    {
        // IDs are gathered as floors, then links, then the level's own; duplicates are kept, since
        // callers such as CreateEntityInstance only need the maximum.
        List<int> entityIDs = buildingFloorsKeyInfos.SelectMany(buildingFloorKeyInfos => buildingFloorKeyInfos.GetAllEntityIDs()).ToList();
        entityIDs.AddRange(entityLink2KeyInfos.SelectMany(entityLink2KeyInfo => entityLink2KeyInfo.GetAllEntityIDs()));
        entityIDs.AddRange(base.GetAllEntityIDs());
        return entityIDs;
    }

    public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        // The saved IDs are booked first: the surfaces, segments and points made while the level is rebuilt take none of them
        ScpEntityManager.UpdateMaxID(GetAllEntityIDs().Max());
        ScpLevel existingLevel = FindExistingEntity<ScpLevel>(existingEntity as ScpLevel);

        // An existing level found above is handed to the factory along with these key infos.
        ScpLevelFactoryParams levelFactoryParams = new ScpLevelFactoryParams(this, existingLevel);
        ScpLevelFactory levelFactory = new ScpLevelFactory(levelFactoryParams);
        return levelFactory.CreateEntity();
    }
}
