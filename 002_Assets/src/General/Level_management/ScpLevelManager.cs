/*
 * Keeps the one open level and its active building floor as static state, and drives opening,
 * closing, creating, saving and exporting levels around them. Opening a level asks ScpSaveManager
 * for stored key infos and closes whatever is open. It then builds the level, and its first floor
 * when the save lists floors, through factories, restarts the tools and selects the floor at
 * height 0. Changing the active floor clears selections by default, moves the two global grids to
 * that floor and the one above, and refreshes gizmos and the level map. Floors are addressed by
 * height in steps of FLOOR_HEIGHT, so moving one floor adds or subtracts 2.5.
 */
using UnityEngine;
using ByteCobra.Logging;

public static class ScpLevelManager
{
    /// <summary>
    /// The level every static call works on; null while nothing is open, and set back to null by
    /// Reset and by closing it.
    /// </summary>
    private static ScpLevel currentLevel = null;

    /// <summary>
    /// Active floor within currentLevel; cleared together with it, and filled lazily by
    /// GetCurrentBuildingFloor when null.
    /// </summary>
    private static ScpBuildingFloor currentBuildingFloor = null;


    //*
    // --- Level management ---
    //*

    private const string LEVEL_DEFAULT_NAME = "New Level";
    /// <summary>
    /// Vertical distance between consecutive floors, used both to step between floors and to place
    /// the upper grid.
    /// </summary>
    private const float FLOOR_HEIGHT = 2.5f;

    public const float GRID_CLIPPING_OFFSET = -0.01f;

    /** @brief Folder where exports are saved */
    private const string DEFAULT_EXPORT_PATH = "SoftwareData/Export";

    /// <summary>
    /// Deletes the open level if any and drops both references, without the state change and
    /// manager resets that CloseLevel performs.
    /// </summary>
    public static void Reset()
    {
        currentLevel?.Delete();
        currentLevel = null;
        currentBuildingFloor = null;
    }

    public static string GetCurrentLevelName()
    {
        if (currentLevel == null)
        {
            // Placeholder name returned while no level is open.
            return "NONE";
        }
        return currentLevel.GetLevelName();
    }

    /// <summary>
    /// Returns null outside the PLAYING state. With no level open, test mode gets a fresh empty
    /// "Test Level" and other modes get null. A level that has been destroyed is replaced by
    /// reopening the last saved level, except in test mode.
    /// </summary>
    public static ScpLevel GetCurrentLevel()
    {
        if (ScpStateManager.GetGameState() != EGameState.PLAYING)
        {
            return null;
        }

        if (currentLevel == null)
        {
            if (ScpStateManager.IsInTestMode())
            {
                currentLevel = ScpLevel.CreateEmpty("Test Level");
            }
            return currentLevel;
        }

        if (currentLevel == null || (currentLevel.GetHasBeenDestroyed() && !ScpStateManager.IsInTestMode()))
        {
			OpenLastSavedLevel();
        }

        return currentLevel;
    }

    /// <summary>
    /// Delegates the height lookup to the open level; returns null when no level is open.
    /// </summary>
    public static ScpBuildingFloor GetBuildingFloorAtHeight(float height)
    {
        if (currentLevel == null)
        {
            return null;
        }

        return currentLevel.GetBuildingFloorAtHeight(height);
    }

    /// <summary>
    /// Turns a floor offset into a height relative to the active floor, e.g. active floor at 2.5
    /// with offset -1 looks up height 0. Because it calls GetCurrentBuildingFloor, it can select a
    /// default floor as a side effect.
    /// </summary>
    public static ScpBuildingFloor GetBuildingFloorFromCurrentAndOffset(int floorOffset)
    {
        if (currentLevel == null)
        {
            return null;
        }

        var targetFloor = GetBuildingFloorAtHeight(GetCurrentBuildingFloor().GetFloorHeight() + floorOffset * FLOOR_HEIGHT);

        return targetFloor;
    }

    /// <summary>
    /// Returns null outside PLAYING unless in test mode, when no level is open, or when the stored
    /// floor has been destroyed, which is then not replaced. When no floor is set, it picks the
    /// level's first floor or falls back to the floor at height 0. It selects that floor through
    /// SetCurrentBuildingFloor, which also clears selections and refreshes grids and tools.
    /// </summary>
    public static ScpBuildingFloor GetCurrentBuildingFloor()
    {
        if (ScpStateManager.GetGameState() != EGameState.PLAYING && !ScpStateManager.IsInTestMode())
        {
            return null;
        }

        if (currentLevel == null)
        {
            return null;
        }

        if (currentBuildingFloor != null && currentBuildingFloor.GetHasBeenDestroyed())
        {
            return null;
        }

        if (currentBuildingFloor == null)
        {
            ScpBuildingFloor newFloor = null;
            if (currentLevel != null && currentLevel.GetBuildingFloors().Count > 0)
            {
                newFloor = currentLevel.GetBuildingFloors()[0];
            }
            else
            {
                // Reached only when the level has no floors; if GetCurrentLevel gives null
                // (outside PLAYING in test mode), a detached empty floor at height 0 is made
                // instead.
                newFloor = GetCurrentLevel() != null ? GetCurrentLevel().GetBuildingFloorAtHeight(0) : ScpBuildingFloor.CreateEmpty(null, "", 0);
            }

            SetCurrentBuildingFloor(newFloor);
        }

        return currentBuildingFloor;
    }

    /// <summary>
    /// Returns early when the floor is already active, so repeated calls neither clear selections
    /// nor cancel creation. A missing level is replaced by an empty "test level" before the floor
    /// is stored.
    /// </summary>
    public static void SetCurrentBuildingFloor(ScpBuildingFloor buildingFloor, bool shouldClearSelection = true)
    {
        if (currentBuildingFloor == buildingFloor)
        {
            return;
        }

        if (currentLevel == null)
        {
            currentLevel = ScpLevel.CreateEmpty("test level");
        }

        if (shouldClearSelection)
        {
            ScpEntitySelector.ClearSelections();
        }

        // Must be assigned before the grid and visibility updates below, which read
        // currentBuildingFloor.
        currentBuildingFloor = buildingFloor;

        UpdateGlobalGrids();
        UpdateBuildingFloorVisibility();

        var toolManager = ScpToolManager.GetRef();
        // Gizmo modes are refreshed and any entity being created is cancelled, so no creation
        // carries over to the new floor.
        toolManager?.RefreshAllGizmosModes();
        toolManager?.CancelAllEntityCreation();

        ScpUIManager.GetRef()?.RefreshUIOfType(EUIDisplayerType.LEVEL_MAP);
    }

    /// <summary>
    /// The level resolves the floor from the height; whatever it returns, including null, becomes
    /// the active floor.
    /// </summary>
    public static void SetCurrentBuildingFloorToHeight(float floorHeight, bool shouldClearSelection = true)
    {
        if (currentLevel == null)
        {
            return;
        }
        SetCurrentBuildingFloor(currentLevel.GetBuildingFloorAtHeight(floorHeight), shouldClearSelection);
    }

    public static void MoveUpBuildingFloor()
    {
        if (currentLevel == null)
        {
            return;
        }

        // Steps one FLOOR_HEIGHT up from the active floor, e.g. from 2.5 it selects the floor at
        // 5.0, with the default of clearing selections.
        SetCurrentBuildingFloorToHeight(GetCurrentBuildingFloor().GetFloorHeight() + FLOOR_HEIGHT);
    }

    public static void MoveDownBuildingFloor()
    {
        if (currentLevel == null)
        {
            return;
        }
        // Same as moving up but subtracting, e.g. from 2.5 it selects the floor at 0.
        SetCurrentBuildingFloorToHeight(GetCurrentBuildingFloor().GetFloorHeight() - FLOOR_HEIGHT);
    }

    /// <summary>
    /// Places the "Global" grid origin at the active floor's height and "GlobalAbove" one
    /// FLOOR_HEIGHT higher, e.g. 5.0 and 7.5 for a floor at 5.0, then redraws every grid displayer.
    /// Skipped when there is no active floor or either grid can't be obtained.
    /// </summary>
    public static void UpdateGlobalGrids()
    {
        if (currentBuildingFloor == null)
        {
            return;
        }

        var currentGrid = ScpGridManager.GetOrCreateGrid("Global");
        var gridAbove = ScpGridManager.GetOrCreateGrid("GlobalAbove");

        if (currentGrid == null || gridAbove == null)
        {
            return;
        }

        currentGrid.GetOriginPoint().SetWorldPosition(Vector3.up * currentBuildingFloor.GetFloorHeight());
        gridAbove.GetOriginPoint().SetWorldPosition(Vector3.up * (currentBuildingFloor.GetFloorHeight() + FLOOR_HEIGHT));

        ScpGridDisplayer.UpdateAllGridsDisplayers();
    }
    
    public static void UpdateBuildingFloorVisibility()
    {
    }

    /// <summary>
    /// Hands the entity to the tool that handles its type so that tool's gizmos include it;
    /// entities whose GetShouldRegisterEntity is false are skipped.
    /// </summary>
    public static void OnEntityAddedInBuildingFloor(IScpEntity addedEntity)
    {
        if (addedEntity == null || !addedEntity.GetShouldRegisterEntity())
        {
            return;
        }
        //register entity's gizmos
        ScpToolManager.GetRef()?.GetToolFromEntity(addedEntity)?.RegisterEntity(addedEntity);
    }

    //*
    // --- Save/Open/Close/Create levels ---
    //*

    public static void SaveCurrentLevel()
    {
        // With no level open, SaveLevel logs an error instead of saving.
        SaveLevel(currentLevel);
    }

    public static void SaveLevel(ScpLevel level)
    {
        if (level == null)
        {
            Log.Error("ScpLevelManager:SaveLevel: level is null", true);
            return;
        }

        // Only the level's key infos are written, cast to ScpLevelKeyInfos; ScpSaveManager stores
        // them in a file named after the level.
        ScpSaveManager.SaveLevel(level.GetKeyInfos() as ScpLevelKeyInfos);
    }

    /// <summary>
    /// Opens the most recent save. If none exists, ScpSaveManager.CreateNewLevel makes a level,
    /// which that call already opens, and the result is then opened here again.
    /// </summary>
    public static void OpenLastSavedLevel()
    {
        var lastSavedLevel = ScpSaveManager.GetLastSavedProject();
        if (lastSavedLevel == null)
        {
            lastSavedLevel = ScpSaveManager.CreateNewLevel();
        }
        OpenLevel(lastSavedLevel);
    }

    /// <summary>
    /// An empty name falls back to LEVEL_DEFAULT_NAME. A name with no stored project, or whose
    /// entry has an empty or null name, is created as a new level rather than opened.
    /// </summary>
    public static void OpenLevel(string levelName)
    {
        if (levelName == "")
        {
            levelName = LEVEL_DEFAULT_NAME;
        }

        var levelKeyInfos = ScpSaveManager.GetProjectByName(levelName);
        if (levelKeyInfos == null || levelKeyInfos.GetLevelName() == "" || levelKeyInfos.GetLevelName() == null)
        {
            CreateLevel(levelName);
            return;
        }
        OpenLevel(levelKeyInfos);
    }

    public static void CloseCurrentLevel()
    {
        CloseLevel(currentLevel);
    }

    /// <summary>
    /// Switches to FILE_MANAGER state and closes the level. The static references are cleared only
    /// if it is the current level, but gizmos, tools, undo/redo history and entities are reset in
    /// every case.
    /// </summary>
    public static void CloseLevel(ScpLevel level)
    {
        if (level == null)
        {
            return;
        }

        Log.Debug("CLOSING LEVEL " + level.GetLevelName());

        ScpStateManager.SetGameState(EGameState.FILE_MANAGER);

        level.Close();
        if (level == currentLevel)
        {
            currentBuildingFloor = null;
            currentLevel = null;
        }

        ScpGizmosManager.GetRef().Reset();
        ScpToolManager.GetRef().Reset();
        ScpUndoRedoManager.Reset();
        ScpEntityManager.Reset();
    }

    /// <summary>
    /// The previous level is closed first, which sets FILE_MANAGER, and the state is then set back
    /// to PLAYING before the new level is built. Returns null with an error if the key infos are
    /// null or instantiation does not yield an ScpLevel.
    /// </summary>
    public static ScpLevel OpenLevel(ScpLevelKeyInfos levelKeyInfos)
    {
        if (levelKeyInfos == null)
        {
            Log.Error("ScpLevelManager:OpenLevel: level is null", true);
            return null;
        }

        CloseCurrentLevel();
        ScpUndoRedoManager.Reset();

        ScpStateManager.SetGameState(EGameState.PLAYING);

        // The level entity is first built from the stored ID and name only; its content is filled
        // in by CreateEntityInstance below.
        currentLevel = new ScpLevelFactory(new ScpLevelFactoryParams
                                            {
                                                entityID = levelKeyInfos.GetEntityID(),
                                                levelName = levelKeyInfos.GetLevelName(),
                                                entityName = levelKeyInfos.GetLevelName()
                                            })
                                            .CreateEntity();
        
        // When the save lists floors, the first floor is pre-built with its stored ID and the new
        // level as parent; the inner length check repeats this condition, so the -1 branch is not
        // reached here.
        if (levelKeyInfos.GetBuildingFloorsKeyInfos()?.Length > 0)
        currentBuildingFloor = new ScpBuildingFloorFactory(new ScpBuildingFloorFactoryParams {
                                                entityID = levelKeyInfos.GetBuildingFloorsKeyInfos()?.Length > 0 ? levelKeyInfos.GetBuildingFloorsKeyInfos()[0].GetEntityID() : -1,
                                                parentEntity = currentLevel
                                            })
                                            .CreateEntity();

        // Rebuilds the level from its key infos on top of the entity made above; the result
        // replaces currentLevel.
        currentLevel = levelKeyInfos.CreateEntityInstance(currentLevel) as ScpLevel;
        if (currentLevel == null)
        {
            Log.Error("ScpLevelManager:OpenLevel: level is null", true);
            return null;
        }

        // Tools receive their parameters and are started before the level is opened.
        ScpToolManager.GetRef().RegisterToolParams();
        ScpToolManager.GetRef().StartAllTools();

        currentLevel.Open();

        // The active floor is then set to the one at height 0, clearing selections.
        SetCurrentBuildingFloorToHeight(0);

        UpdateGlobalGrids();

        // Test mode returns here, skipping the hierarchy, UI refresh and camera focus.
        if (ScpStateManager.IsInTestMode())
        {
            return currentLevel;
        }

        ScpHierarchyManager.GetRef()?.CreateHierarchyOfType(currentLevel, EHierarchyType.LEVEL);
        ScpUIManager.GetRef()?.RefreshUIOfTypes(new[] { EUIDisplayerType.HIERARCHY, EUIDisplayerType.FILE_MANAGER, EUIDisplayerType.LEVEL_MAP });

        // Indexes floor 0, so the level needs at least one floor at this point; the camera focuses
        // on the level only when that floor has walls.
        if (currentLevel.GetBuildingFloors()[0].GetWalls().Count > 0)
        {
            CameraController.GetRef(ECameraMode.PERSPECTIVE)?.FocusOnObject(currentLevel.gameObject, true);
        }

        return currentLevel;
    }

    /// <summary>
    /// Builds key infos with ID -1 and the given name, empty becoming LEVEL_DEFAULT_NAME, and opens
    /// them; nothing is written to disk here.
    /// </summary>
    public static ScpLevel CreateLevel(string levelName)
    {
        if (levelName == "")
        {
            levelName = LEVEL_DEFAULT_NAME;
        }

        Log.Debug("CREATING LEVEL " + levelName);
        var levelKeyInfos = ScpLevelKeyInfos.Create(-1, levelName);
        if (levelKeyInfos == null)
        {
            Log.Error("ScpLevelManager:CreateLevel: level is null", true);
            return null;
        }

        return OpenLevel(levelKeyInfos);
    }

    //*
    // --- Export ---
    //*

    public static void ExportCurrentLevel(string exportFolder)
    {
        if (currentLevel == null)
        {
            return;
        }

        // Tools are made inactive and selections cleared before exporting.
        ScpToolManager.GetRef()?.ChangeAllToolsStates(EToolState.INACTIVE);
        ScpEntitySelector.ClearSelections();

        // Writes the current level to "<level name>.usda" in the given folder, targeting the UNITY
        // platform.
        var exportParams = new ScpUSDExportParams(
            exportFolder,
            currentLevel.GetLevelName() + ".usda",
            currentLevel,
            ScpUSDExportParams.EExportTargetPlatform.UNITY);

        ScpUSDExporter exporter = new ScpUSDExporter();
        exporter.ExportObjToUSD(exportParams);
    }
}
