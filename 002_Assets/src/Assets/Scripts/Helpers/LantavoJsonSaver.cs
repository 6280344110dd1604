/*
 * Writes objects as JSON with Unity's JsonUtility and reads JSON back, either from any file path
 * or from the project's Resources folder. The Resources save and load both strip
 * "Assets/Resources/" and ".json", so one path string serves both, but saving writes under
 * Application.dataPath while loading goes through Resources.Load. The generic loaders chain a
 * raw-text read into JsonUtility.FromJson.
 */
using ByteCobra.Logging;
using System.IO;

public static class ScpJsonSaver
{
    public static void SaveObjToJsonInResources(object obj, string path)
    {
        // same path forms as GetSavedJsonFromResources: with or without "Assets/Resources/" and ".json"
        path = path.Replace("Assets/Resources/", "");
        path = path.Replace(".json", "");

        // Example: "Assets/Resources/Levels/a.json" becomes "Levels/a", then
        // "<dataPath>/Resources/Levels/a.json".
        string fullFilePath = Path.Combine(UnityEngine.Application.dataPath, "Resources", path + ".json");

        ScpLog.Debug("Saving obj to json in resources at path: " + fullFilePath, LogCategories.LIBS);

        // Creates any missing folders first, since File.WriteAllText does not create them.
        Directory.CreateDirectory(Path.GetDirectoryName(fullFilePath));
        File.WriteAllText(fullFilePath, UnityEngine.JsonUtility.ToJson(obj));
    }

    public static void SaveObjToJsonInFile(object obj, string fullFilePath)
    {
        ScpLog.Debug("Saving obj to json file at path: " + fullFilePath, LogCategories.LIBS);

        string json = UnityEngine.JsonUtility.ToJson(obj);

        ScpLog.Debug("JSON: " + json);

        // Overwrites any existing file at that path.
        File.WriteAllText(fullFilePath, json);
    }

    public static string GetSavedJsonFromFile(string fullFilePath)
    {
        if (!File.Exists(fullFilePath))
        {
            ScpLog.Debug("No json found at " + fullFilePath, LogCategories.LIBS);
            // A missing file yields null rather than an exception.
            return null;
        }

        return File.ReadAllText(fullFilePath);
    }

    public static string GetSavedJsonFromResources(string path)
    {
        ScpLog.Debug("Trying to load json from " + path, LogCategories.LIBS);

        path = path.Replace("Assets/Resources/", "");
        path = path.Replace(".json", "");

        // Resources.Load takes a path relative to a Resources folder with no extension, hence the
        // stripping above.
        UnityEngine.TextAsset textAsset = UnityEngine.Resources.Load<UnityEngine.TextAsset>(path);

        if (textAsset == null)
        {
            ScpLog.Warning("No json found at " + path, LogCategories.LIBS);
            return null;
        }

        string json = textAsset.text;

        // Only the logged copy is cut to 250 characters; the full text is returned below.
        if (json.Length > 250) json = json.Substring(0, 250);

        ScpLog.Debug("Loaded json from " + path + " : " + json, LogCategories.LIBS);

        return textAsset.text;
    }

    public static T LoadSavedJsonObjectFromFile<T>(string fullFilePath)
    {

        return UnityEngine.JsonUtility.FromJson<T>(GetSavedJsonFromFile(fullFilePath));
    }

    public static T LoadSavedJsonObjectFromResources<T>(string path)
    {
        return UnityEngine.JsonUtility.FromJson<T>(GetSavedJsonFromResources(path));
    }
}
