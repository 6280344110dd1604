using ByteCobra.Logging;
using System.IO;

public static class LantavoJsonSaver
{
    public static void SaveObjToJsonInResources(object obj, string path)
    {
    }

    public static void SaveObjToJsonInFile(object obj, string fullFilePath)
    {
        LantavoLog.Debug("Saving obj to json file at path: " + fullFilePath, LogCategories.LIBS);

        string json = UnityEngine.JsonUtility.ToJson(obj);

        LantavoLog.Debug("JSON: " + json);

        File.WriteAllText(fullFilePath, json);
    }

    public static string GetSavedJsonFromFile(string fullFilePath)
    {
        if (!File.Exists(fullFilePath))
        {
            LantavoLog.Debug("No json found at " + fullFilePath, LogCategories.LIBS);
            return null;
        }

        return File.ReadAllText(fullFilePath);
    }

    public static string GetSavedJsonFromResources(string path)
    {
        LantavoLog.Debug("Trying to load json from " + path, LogCategories.LIBS);

        path = path.Replace("Assets/Resources/", "");
        path = path.Replace(".json", "");

        UnityEngine.TextAsset textAsset = UnityEngine.Resources.Load<UnityEngine.TextAsset>(path);

        if (textAsset == null)
        {
            LantavoLog.Warning("No json found at " + path, LogCategories.LIBS);
            return null;
        }

        string json = textAsset.text;

        if (json.Length > 250) json = json.Substring(0, 250);

        LantavoLog.Debug("Loaded json from " + path + " : " + json, LogCategories.LIBS);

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
