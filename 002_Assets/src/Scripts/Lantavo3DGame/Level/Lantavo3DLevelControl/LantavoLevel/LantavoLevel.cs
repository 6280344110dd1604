/*
 * Keeps a level as a scene component that owns an ordered list of building floors. Floors are
 * matched by height: two heights within 0.0001 count as the same floor in both lookup and
 * registration. Create either builds a new GameObject or reuses the level it is given, sets the
 * name and floors, then registers and initializes the level, which sets each floor's parent to
 * this level. GetKeyInfos records the ID, name, the key infos of every floor, every ScpEntityLink2
 * known to the entity manager and the last export path. Open makes sure there is at least one
 * floor, and Close deletes the floors and then the level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScpLevel : ScpMBEntity, IExportable
{
    //-------------- PROPERTIES --------------
    private string levelName = "DefaultLevelName";
    /// <summary>
    /// Only read by GetKeyInfos and the export path accessors; it is saved with the level's key
    /// infos.
    /// </summary>
    private string _lastExportPath = "";
    /// <summary>
    /// May stay null until it is set. GetBuildingFloorAtHeight and RegisterBuildingFloor create an
    /// empty list in that case, while GetBuildingFloor, Initialize, UnregisterBuildingFloor and
    /// GetModificationDependantEntities return early or skip.
    /// </summary>
    private List<ScpBuildingFloor> buildingFloors;


    //-------------- GETTERS/SETTERS --------------
    public string GetLevelName() { return levelName; }
    public void SetLevelName(string newLevelName) { levelName = newLevelName; }
    public List<ScpBuildingFloor> GetBuildingFloors() { return buildingFloors; }
    public void SetBuildingFloors(List<ScpBuildingFloor> newBuildingFloors) { buildingFloors = newBuildingFloors; }
    /// <summary>
    /// Returns null rather than throwing for a null list or an out-of-range index; the level
    /// factory relies on this when there are more saved floors than existing ones.
    /// </summary>
    public ScpBuildingFloor GetBuildingFloor(int index)
    {
        if (buildingFloors == null || index < 0 || index >= buildingFloors.Count)
        {
            return null;
        }

        return buildingFloors[index];
    }
    /// <summary>
    /// Finds the first floor whose height is within 0.0001, or creates one. With floors at 0 and 3,
    /// a height of 3.00005 returns the floor at 3, while 3.5 creates and registers a new floor
    /// named "Building Floor 3.5".
    /// </summary>
    public ScpBuildingFloor GetBuildingFloorAtHeight(float height)
    {
        if (buildingFloors == null) buildingFloors = new List<ScpBuildingFloor>();

        float THRESHOLD = 0.0001f;
        foreach (var item in buildingFloors)
        {
            if (UnityExtensions.AlmostEqual(item.GetFloorHeight(), height, THRESHOLD))
            {
                return item;
            }
        }

        return CreateBuildingFloor("Building Floor " + height.ToString(), height);
    }

    public string GetLastExportPath()
    {
        return _lastExportPath;
    }
    public void SetLastExportPath(string newLastExportPath)
    {
        _lastExportPath = newLastExportPath;
    }

    //-------------- STATIC METHODS --------------
    public static ScpLevel CreateEmpty(string levelName)
    {
        return Create(null, levelName, new List<ScpBuildingFloor>());
    }
    /// <summary>
    /// Passing null builds a new GameObject that carries a new ScpLevel. Otherwise the given level
    /// is renamed and refilled in place.
    /// </summary>
    public static ScpLevel Create(ScpLevel existingLevel, string newLevelName, List<ScpBuildingFloor> newBuildingFloors)
    {
        if (existingLevel == null)
        {
            GameObject newLevelGO = new GameObject(newLevelName);
            existingLevel = newLevelGO.AddComponent<ScpLevel>();
        }

        existingLevel.name = newLevelName;

        existingLevel.SetProperties(newLevelName, newBuildingFloors);

        // Registration is switched on before Initialize so the level is registered on every Create
        // path.
        existingLevel.SetShouldRegisterEntity(true);
        existingLevel.Initialize();

        return existingLevel;
    }

    public void SetProperties(string newLevelName, List<ScpBuildingFloor> newBuildingFloors)
    {
        // The three-argument overload runs first with a null first and third argument; the level's
        // own fields are set afterwards.
        SetProperties(null, newLevelName, null);

        levelName = newLevelName;
        buildingFloors = newBuildingFloors;
    }

    /// <summary>
    /// Sets this level as the parent of each floor; this is skipped when no list has been set.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        if (buildingFloors == null) return;
        foreach (var item in buildingFloors)
        {
            item.SetParentEntity(this);
        }
    }

    /// <summary>
    /// Each floor is deleted before the list is cleared and the level itself is deleted.
    /// </summary>
    public override void Delete()
    {
        foreach (var item in buildingFloors)
        {
            item.Delete();
        }
        buildingFloors.Clear();

        base.Delete();
    }
    public void Open()
    {
        if (buildingFloors == null || buildingFloors.Count == 0)
        {
            CreateBuildingFloor("Floor 0", 0.0f);
        }

        // Reports the action to ScpUndoRedoManager after any default floor has been created.
        ScpUndoRedoManager.ActionDone(true);
    }
    public void Close()
    {
        Delete();
    }

    /// <summary>
    /// Registering the new floor may replace and delete an existing floor at the same height. The
    /// hierarchy UI is refreshed only if a UI manager reference exists.
    /// </summary>
    public ScpBuildingFloor CreateBuildingFloor(string buildingFloorName, float height)
    {
        ScpBuildingFloor newBuildingFloor = ScpBuildingFloor.CreateEmpty(this, buildingFloorName, height);
        RegisterBuildingFloor(newBuildingFloor);

        ScpUIManager.GetRef()?.RefreshUIOfType(EUIDisplayerType.HIERARCHY);

        return newBuildingFloor;
    }
    /// <summary>
    /// A floor within 0.0001 of an existing floor's height takes that floor's index, and the old
    /// floor is deleted. With heights [0, 3], registering 3.00002 deletes index 1 and puts the new
    /// floor there, while registering 6 appends it. Only the append path sets the parent here.
    /// </summary>
    public void RegisterBuildingFloor(ScpBuildingFloor buildingFloor)
    {
        if (buildingFloors == null) buildingFloors = new List<ScpBuildingFloor>();

        float THRESHOLD = 0.0001f;
        for (int i = 0; i < buildingFloors.Count; i++)
        {
            if (UnityExtensions.AlmostEqual(buildingFloors[i].GetFloorHeight(), buildingFloor.GetFloorHeight(), THRESHOLD))
            {
                buildingFloors[i].Delete();

                buildingFloors[i] = buildingFloor;

                return;
            }
        }

        buildingFloors.Add(buildingFloor);

        buildingFloor.SetParentEntity(this);
    }
    public void UnregisterBuildingFloor(ScpBuildingFloor buildingFloor)
    {
        if (buildingFloors == null) return;
        // Removes the first matching entry only, and does not delete the floor.
        buildingFloors.Remove(buildingFloor);
    }

    public override ScpEntityKeyInfos GetKeyInfos()
    {
        ScpBuildingFloorKeyInfos[] buildingFloorsKeyInfos = GetBuildingFloorsKeyInfos();
        // The links come from every ScpEntityLink2 in the entity manager, not only links tied to
        // this level.
        ScpEntityLink2KeyInfos[] entityLink2KeyInfos = GetEntityLink2KeyInfos();

        return ScpLevelKeyInfos.Create(GetEntityID(), levelName, buildingFloorsKeyInfos, entityLink2KeyInfos, _lastExportPath);
    }
    private ScpBuildingFloorKeyInfos[] GetBuildingFloorsKeyInfos()
    {
        List<ScpBuildingFloorKeyInfos> buildingFloorsKeysInfos = new List<ScpBuildingFloorKeyInfos>();
        foreach (var item in buildingFloors)
        {
            buildingFloorsKeysInfos.Add(item.GetKeyInfos() as ScpBuildingFloorKeyInfos);
        }

        return buildingFloorsKeysInfos.ToArray();
    }

    public List<ScpEntityLink2> GetAllEntityLinks2()
    {
        return ScpEntityManager.GetEntitiesOfType<ScpEntityLink2>();
    }
    private ScpEntityLink2KeyInfos[] GetEntityLink2KeyInfos()
    {
        List<ScpEntityLink2> entityLink2s = GetAllEntityLinks2();

        List<ScpEntityLink2KeyInfos> entityLink2KeyInfos = new List<ScpEntityLink2KeyInfos>();
        foreach (var item in entityLink2s)
        {
            entityLink2KeyInfos.Add(item.GetKeyInfos() as ScpEntityLink2KeyInfos);
        }

        return entityLink2KeyInfos.ToArray();
    }

    public override string GetDefaultEntityName()
    {
        return levelName;
    }

    /// <summary>
    /// Adds the floors to the base list of dependants, so a change to the level also covers its
    /// floors.
    /// </summary>
    public override List<IScpEntity> GetModificationDependantEntities()
    {
        List<IScpEntity> dependantEntities = base.GetModificationDependantEntities();

        if(buildingFloors != null)
        {
            dependantEntities.AddRange(buildingFloors);
        }

        return dependantEntities;
    }


    //-------------- IExportable INTERFACE METHODS --------------
    public string GetName() { return levelName; }
    public Transform GetTransform() { return transform; }
    public List<IExportable> GetChildren() 
    {
        List<IExportable> exportableChildren = new List<IExportable>();

        exportableChildren.AddRange(GetBuildingFloors());

        return exportableChildren;
    }
    public void BeforeExport() { }
    public void AfterExport() { }
    /// <summary>
    /// Returns the plain mean of the floor positions; floors at (0,0,0) and (0,3,0) give (0,1.5,0).
    /// </summary>
    public Vector3 GetWorldPosition()
    {
        Vector3 averageFloorPosition = Vector3.zero;
        foreach (var item in buildingFloors)
        {
            averageFloorPosition += item.GetWorldPosition();
        }
        averageFloorPosition /= buildingFloors.Count;
        return averageFloorPosition;
    }
    /// <summary>
    /// Rotation is taken in world space, but scale is the transform's local scale.
    /// </summary>
    public Quaternion GetWorldRotation() { return transform.rotation; }
    public Vector3 GetWorldScale() { return transform.localScale; }
    public void ResetOrigin() { }
}
