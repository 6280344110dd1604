using System.Collections.Generic;

public static class ScpUndoRedoManager
{
    /** @brief Liste des états annulables. Permet d'inverser les actions précédentes. */
    private static List<ScpUndoRedoState> undoStates = new List<ScpUndoRedoState>();

    /** @brief Liste des états refaisables. */
    private static List<ScpUndoRedoState> redoStates = new List<ScpUndoRedoState>();

    /** @brief The entities that are changes and need to be updated*/
    private static List<int> editedEntities = new List<int>();

    /** @brief is loading an undo or redo state? */
    private static bool isLoadingUndoState = false;

    //*
    //  --- ACTION MANAGEMENT (EDITION)--
    //*

    public static void EntityEdited(int entityID)
    {
        if (isLoadingUndoState)
        {
            return;
        }

        if (!editedEntities.Contains(entityID))
        {
            editedEntities.Add(entityID);
        }
    }

    public static List<int> GetEditedEntites()
    {
        return editedEntities;
    }

    public static bool CanUndo()
    {
        return undoStates.Count > 1;
    }

    public static bool CanRedo()
    {
        return redoStates.Count > 0;
    }

    public static void ScpLateUpdate()
    {
        if (_isActionDoneThisFrame == true)
        {
            _isActionDoneThisFrame = false;
            ProcessActionDone(_bAllowEmptyStateThisFrame);
        }

        _bAllowEmptyStateThisFrame = false;
    }

    public static void Reset()
    {
        undoStates.Clear();
        redoStates.Clear();

        ScpEventHelpers.SubscribeToEvent(EEventType.LATE_UPDATE, ScpLateUpdate, typeof(ScpUndoRedoManager));
    }

    public static void ActionDone(bool allowEmptyState = false)
    {
        if (ScpStateManager.IsInTestMode())
        {
            ProcessActionDone(allowEmptyState);
            return;
        }

        _isActionDoneThisFrame = true; //not that this is processes in the LateUpdate, so we can have more than one action done in the same frame
        _bAllowEmptyStateThisFrame = allowEmptyState;
    }

    public static void ProcessActionDone(bool allowEmptyState = false)
    {
        ScpLog.Debug("ACTION DONE ================================================= ", LogCategories.UNDO);
        if (editedEntities.Count == 0 && !allowEmptyState)
        {
            return;
        }

        var changedState = ScpUndoRedoState.Create(editedEntities);

        ScpLog.Info("done action : " + changedState.GetDescription(), LogCategories.UNDO);

        undoStates.Add(changedState);
        redoStates.Clear();
        editedEntities.Clear();

        ScpUIManager.GetRef()?.RefreshUIOfType(EUIDisplayerType.UNDO_REDO);

        if (!ScpStateManager.IsInTestMode())
        {
            ScpLevelManager.SaveCurrentLevel();
        }
    }

    //*
    // --- UNDO AND REDO ---
    //*

    public static void Undo()
    {
        isLoadingUndoState = true;
        ScpLog.Debug("UNDO ================================================= ", LogCategories.UNDO);
        if (undoStates.Count > 1)
        {
            ScpUndoRedoState undo = undoStates[undoStates.Count - 1];
            undoStates.RemoveAt(undoStates.Count - 1);
            UndoState(undo);
            redoStates.Add(undo);

            ScpUIManager.GetRef()?.RefreshUIOfType(EUIDisplayerType.UNDO_REDO);
            if (!ScpStateManager.IsInTestMode()) ScpLevelManager.SaveCurrentLevel();
        }
        isLoadingUndoState = false;
    }

    public static void UndoState(ScpUndoRedoState state)
    {
        ScpLog.Debug("undo state : " + state.GetDescription(), LogCategories.UNDO);

        var newEntityKeyInfoList = new List<ScpEntityKeyInfos>();
        foreach (var entityID in state.GetAllEntititesIDs())
        {
            if (entityID == -1)
            {
                continue;
            }
            var entityKeyInfos = GetLastKnownEntityState(entityID);
            if (entityKeyInfos != null)
            {
                newEntityKeyInfoList.Add(entityKeyInfos);
            }
            else
            {
                var entity = ScpEntityManager.GetEntity(entityID);
                entity?.Delete();
            }
        }

        //sort the entities by their load priority
        newEntityKeyInfoList.Sort((x, y) => x.GetInstanciatingPriority().CompareTo(y.GetInstanciatingPriority()));

        List<IScpEntity> entitiesToModify = new List<IScpEntity>();
        foreach (var entityKeyInfos in newEntityKeyInfoList)
        {
            var oldEntity = ScpEntityManager.GetEntity(entityKeyInfos.GetEntityID());
            var instanciatedEntity = entityKeyInfos.CreateEntityInstance(oldEntity);
            if (instanciatedEntity is ScpEntityLink2)
            {
                var entityWithLink = instanciatedEntity as ScpEntityLink2;
                entityWithLink.SetShouldSupportUndoRedo(true);
            }
            if (instanciatedEntity != null)
            {
                entitiesToModify.Add(instanciatedEntity);
            }
        }

        foreach (var entity in entitiesToModify)
        {
            entity.InstantModify();
        }

        // load the last state of every entity in the undo state
        // delete the entities that were edited
        // or instanciate the entities that were deleted
    }

    public static ScpEntityKeyInfos GetLastKnownEntityState(int entityID)
    {
        for (int i = undoStates.Count - 1; i >= 0; i--)
        {
            var entityKeyInfos = undoStates[i].GetEntityKeyInfos(entityID);
            if (entityKeyInfos != null)
            {
                return entityKeyInfos;
            }
        }

        return null;
    }

    public static void Redo()
    {
        isLoadingUndoState = true;
        ScpLog.Debug("REDO ================================================= ", LogCategories.UNDO);
        if (redoStates.Count > 0)
        {
            ScpUndoRedoState redo = redoStates[redoStates.Count - 1];
            redoStates.RemoveAt(redoStates.Count - 1);
            RedoState(redo);
            undoStates.Add(redo);

            ScpUIManager.GetRef()?.RefreshUIOfType(EUIDisplayerType.UNDO_REDO);
            if (!ScpStateManager.IsInTestMode()) ScpLevelManager.SaveCurrentLevel();
        }
        isLoadingUndoState = false;
    }

    public static void RedoState(ScpUndoRedoState state)
    {
        ScpLog.Debug("redo state : " + state.GetDescription(), LogCategories.UNDO);

        List<IScpEntity> entitiesToModify = new List<IScpEntity>();
        foreach (var entityKeyInfos in state.GetChangedEntities())
        {
            var oldEntity = ScpEntityManager.GetEntity(entityKeyInfos.GetEntityID());
            var instanciatedEntity = entityKeyInfos.CreateEntityInstance(oldEntity);
            if (instanciatedEntity is ScpEntityLink2)
            {
                var entityWithLink = instanciatedEntity as ScpEntityLink2;
                entityWithLink.SetShouldSupportUndoRedo(true);
            }
            if (instanciatedEntity != null)
            {
                entitiesToModify.Add(instanciatedEntity);
            }
        }

        foreach (var entityID in state.GetDeletedEntitiesIDs())
        {
            var entity = ScpEntityManager.GetEntity(entityID);
            if (entity != null)
            {
                entity.Delete();
            }
        }

        foreach (var entity in entitiesToModify)
        {
            entity.InstantModify();
        }

        // delete every entity in the state that have been deleted
        // instanciate every entity in the state that have been changed (new or modified, the state conatains the JSON key infos anyway)
    }


    //*
    // --- DEBUG ---
    //*

    public static void DebugEditedEntities()
    {
        string debugString = "Edited entities : ";
        foreach (var entityID in editedEntities)
        {
            IScpEntity entity = ScpEntityManager.GetEntity(entityID);
            debugString += entity != null ? entity.GetDefaultEntityName() : entityID + ":null";
            debugString += " ; ";
        }
        ScpLog.Debug(debugString, LogCategories.UNDO);
    }

    private static bool _isActionDoneThisFrame = false;
    private static bool _bAllowEmptyStateThisFrame = false;
}
