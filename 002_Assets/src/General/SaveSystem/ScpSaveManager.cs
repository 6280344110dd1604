/*
 * Keeps an in-memory list of saved level key infos, loaded lazily from the JSON files in the save
 * folder under Application.dataPath, and keeps it in step with disk. Each save writes
 * "<name>.json" and then reloads the whole list from disk, so entries are replaced by freshly
 * deserialized objects after any save. The level name is the key: lookup, duplicate checks,
 * renaming and removal all match on it. Renaming and creating also reach into ScpLevelManager and
 * the UI.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public static class ScpSaveManager
{
    /** @brief The save path in the unity folder*/
    private static string savePath = "SoftwareData/Levels/";

    /** @brief The list of all the Project created*/
    private static List<ScpLevelKeyInfos> projects = null;

    /**
    * @brief Return the list off all exiting project (which corresponds to all the saved project) 
    */
    public static List<ScpLevelKeyInfos> GetProjects()
    {
        if (projects == null)
        {
            projects = RefreshLevelList();
        }

        return projects;
    }

    /// <summary>
    /// Exact, case-sensitive match on the level name, first match wins; a null or empty name
    /// returns null, but only after the list has been loaded.
    /// </summary>
    public static ScpLevelKeyInfos GetProjectByName(string projectName)
    {
        if (projects == null)
        {
            projects = RefreshLevelList();
        }

        if (string.IsNullOrEmpty(projectName))
        {
            return null;
        }

        foreach (var project in projects)
        {
            if (project.GetLevelName() == projectName)
            {
                return project;
            }
        }

        return null;
    }


    /// <summary>
    /// Picks the entry with the latest parsed save date, keeping the earlier one in list order on
    /// ties. Dates go through DateTime.Parse with the current culture, so a date string that
    /// doesn't parse throws.
    /// </summary>
    public static ScpLevelKeyInfos GetLastSavedProject()
    {
        if (projects == null)
        {
            projects = RefreshLevelList();
        }

        if (projects.Count == 0)
        {
            return null;
        }

        // RefreshLevelList sorts oldest first, so the full scan, not the first element, yields the
        // latest save.
        var lastSavedProject = projects[0];
        var lastSaveDate = System.DateTime.Parse(lastSavedProject.GetLastSaveDate());

        foreach (var project in projects)
        {
            var saveDate = System.DateTime.Parse(project.GetLastSaveDate());
            if (saveDate > lastSaveDate)
            {
                lastSavedProject = project;
                lastSaveDate = saveDate;
            }
        }

        return lastSavedProject;
    }

    //*
    // --- Level management ---
    //*

    public static string GetDefaultLevelName()
    {
        // Counting starts at the number of projects, e.g. with 3 projects it tries "NewLevel3",
        // then "NewLevel4", and so on until a name is free.
        int index = GetProjects().Count;
        while (GetProjectByName("NewLevel" + index.ToString()) != null)
        {
            index++;
        }
        return "NewLevel" + index.ToString();
    }

    /// <summary>
    /// Strips every character invalid in file names and trims whitespace, e.g. " a/b " becomes
    /// "ab"; if nothing is left, a generated default name is returned.
    /// </summary>
    public static string ValidateLevelName(string levelName)
    {
        if (string.IsNullOrEmpty(levelName))
        {
            return GetDefaultLevelName();
        }

        foreach (char c in Path.GetInvalidFileNameChars())
        {
            levelName = levelName.Replace(c.ToString(), "");
        }

        levelName = levelName.Trim();
        if (string.IsNullOrEmpty(levelName))
        {
            return GetDefaultLevelName();
        }

        return levelName;
    }

    /// <summary>
    /// Returns null when the validated new name equals the old one, when the old level is unknown,
    /// or when the new name is already taken.
    /// </summary>
    public static ScpLevelKeyInfos RenameLevel(string oldName, string newName)
    {
        newName = ValidateLevelName(newName);
        if (oldName == newName)
        {
            return null;
        }

        ScpLevelKeyInfos levelInfos = GetProjectByName(oldName);
        if (levelInfos == null)
        {
            ScpLog.Warning("Cannot rename level '" + oldName + "' to '" + newName + "': Level not found.", LogCategories.SAVE);
            return null;
        }

        if (GetProjectByName(newName) != null)
        {
            ScpLog.Warning("Cannot rename level '" + oldName + "' to '" + newName + "': A level with this name already exists.", LogCategories.SAVE);
            return null;
        }

        // The key infos are renamed before the old file is deleted and the new one written, so the
        // saved JSON carries the new name.
        levelInfos.SetLevelName(newName);
        string oldPath = GetLevelSavePath(oldName);
        if (File.Exists(oldPath))
        {
            File.Delete(oldPath);
        }
        SaveLevel(levelInfos);

        // GetCurrentLevel gives null outside PLAYING; the open level is then left with its old
        // name.
        var loadedLevel = ScpLevelManager.GetCurrentLevel();
        if (loadedLevel != null && loadedLevel.GetLevelName() == oldName)
        {
            loadedLevel.SetLevelName(newName);
        }

        ScpUIManager.GetRef().RefreshUIOfType(EUIDisplayerType.FILE_MANAGER);

        return levelInfos;
    }

    /**
     * @brief Create a new Project and instantly LoadProject it
     */
    public static ScpLevelKeyInfos CreateNewLevel(string newName = null)
    {
        if (projects == null)
        {
            projects = RefreshLevelList();
        }

        // An omitted name becomes the next free "NewLevel<n>". An existing name is not created
        // again: the existing entry is returned after a warning, without being opened.
        if (string.IsNullOrEmpty(newName))
        {
            newName = GetDefaultLevelName();
        }

        foreach (var project in projects)
        {
            if (project.GetLevelName() == newName)
            {
                ScpLog.Warning("A level with the name '" + newName + "' already exists. Please choose a different name.", LogCategories.SAVE);
                return project;
            }
        }

        // New levels start with ID 0 and no floors or links. They are listed, written to disk and
        // opened at once, which closes any current level.
        ScpLevelKeyInfos levelInfos = ScpLevelKeyInfos.Create(0, newName, new ScpBuildingFloorKeyInfos[0], new ScpEntityLink2KeyInfos[0]);

        projects.Add(levelInfos);

        SaveLevel(levelInfos);

        ScpLevelManager.OpenLevel(levelInfos);

        return levelInfos;
    }

    /// <summary>
    /// Ignores null or unnamed projects and names already listed; only the in-memory list changes,
    /// nothing is written to disk.
    /// </summary>
    public static void AddProject(ScpLevelKeyInfos project)
    {
        if (projects == null)
        {
            projects = RefreshLevelList();
        }
        if (project == null || string.IsNullOrEmpty(project.GetLevelName()))
        {
            return;
        }
        foreach (var proj in projects)
        {
            if (proj.GetLevelName() == project.GetLevelName())
            {
                return;
            }
        }
        projects.Add(project);
    }

    public static void RemoveProject(ScpLevelKeyInfos project)
    {
        RemoveProject(project?.GetLevelName());
    }

    /// <summary>
    /// Removes the first entry with that name and deletes its JSON file if present; empty or
    /// unknown names change nothing.
    /// </summary>
    public static void RemoveProject(string projectName)
    {
        if (projects == null)
        {
            projects = RefreshLevelList();
        }

        if (string.IsNullOrEmpty(projectName))
        {
            return;
        }

        for (int i = 0; i < projects.Count; i++)
        {
            if (projects[i].GetLevelName() == projectName)
            {
                projects.RemoveAt(i);
                string filePath = GetLevelSavePath(projectName);
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                return;
            }
        }
    }

    //*
    // --- Save/Load ---
    //*

    //*
    // --- File management ---
    //*

    /**
    * @brief Return the full path of the level's save file, inside the application data folder.
    */
    public static string GetLevelSavePath(string levelName)
    {
        // e.g. "Tower" gives Application.dataPath + "/SoftwareData/Levels/Tower.json"; the save
        // folder is created as a side effect even when only the path is wanted.
        string saveFileNameWithBrackets = levelName + ".json";
        string saveFullPath = Application.dataPath + "/" + savePath + saveFileNameWithBrackets;

        //The file needs to exist so we make sure the save forlder exists
        MakeSureSaveFolderExists();

       return saveFullPath;
    }

    private static void MakeSureSaveFolderExists()
    {
        string saveFolderFullPath = Application.dataPath + "/" + savePath;
        if (!Directory.Exists(saveFolderFullPath))
        {
            Directory.CreateDirectory(saveFolderFullPath);
        }
    }


    /**
     * @brief Check if the file is a valid level file (an existing file with the .json extension)
     */
    private static bool IsFileValidLevel(string filePath)
    {
        if (string.IsNullOrEmpty(filePath))
        {
            return false;
        }

        if (!filePath.EndsWith(".json"))
        {
            return false;
        }

        if (!File.Exists(filePath))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Reuses the same list object, clearing it and reloading every .json file in the folder that
    /// deserializes to non-null, then sorts oldest first. A missing folder yields an empty list
    /// without creating the folder.
    /// </summary>
    public static List<ScpLevelKeyInfos> RefreshLevelList()
    {
        if (projects == null)
        {
            projects = new List<ScpLevelKeyInfos>();
        }

        projects.Clear();

        if (!Directory.Exists(Application.dataPath + "/" + savePath))
        {
            return projects;
        }

        string[] filePaths = Directory.GetFiles(Application.dataPath + "/" + savePath, "*.json");
        foreach (string filePath in filePaths)
        {
            if (IsFileValidLevel(filePath))
            {
                ScpLevelKeyInfos levelInfos = ScpJsonSaver.LoadSavedJsonObjectFromFile<ScpLevelKeyInfos>(filePath);
                if (levelInfos != null)
                {
                    projects.Add(levelInfos);
                }
            }
        }

        ReorderProjectsByLastSaveDate();

        return projects;
    }

    private static void ReorderProjectsByLastSaveDate()
    {
        if (projects == null)
        {
            return;
        }

        // Dates are parsed again on every comparison; an unparseable date makes Sort throw.
        projects.Sort((x, y) => System.DateTime.Compare(System.DateTime.Parse(x.GetLastSaveDate()), System.DateTime.Parse(y.GetLastSaveDate())));
    }

    /// <summary>
    /// levelKeyInfos must not be null; after writing, the list is reloaded from disk so it includes
    /// the new or updated file.
    /// </summary>
    public static void SaveLevel(ScpLevelKeyInfos levelKeyInfos)
    {

        string filePath = GetLevelSavePath(levelKeyInfos.GetLevelName());
        ScpJsonSaver.SaveObjToJsonInFile(levelKeyInfos, filePath);

        RefreshLevelList();
    }
}
