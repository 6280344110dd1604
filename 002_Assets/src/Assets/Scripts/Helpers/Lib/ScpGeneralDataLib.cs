/*
 * Holds the tutorial-done flag as a lazily loaded singleton read from GeneralDataLib.json through
 * LoadSavedJsonObjectFromFile. GetRef loads it once and falls back to a fresh instance if nothing
 * loads. Every SetHasDoneTutorial call writes the whole object straight back to that file.
 */
using System;
using UnityEngine;

[Serializable]
public class ScpGeneralData
{
    [SerializeField] private bool _hasDoneTutorial;
    public bool HasDoneTutorial() => _hasDoneTutorial;
    public void SetHasDoneTutorial(bool hasDoneTutorial) => _hasDoneTutorial = hasDoneTutorial;
    
    public ScpGeneralData()
    {
        _hasDoneTutorial = false;
    }
    
    public ScpGeneralData(bool hasDoneTutorial)
    {
        _hasDoneTutorial = hasDoneTutorial;
    }
}

[Serializable]
public class ScpGeneralDataLib
{
    [SerializeField] private ScpGeneralData generalData;

    private static ScpGeneralDataLib instance;

    private static string GetLibPath()
    {
        return "GeneralDataLib.json";
    }
    
    /// <summary>
    /// Reads false when no data object exists yet; SetHasDoneTutorial creates one on first use.
    /// </summary>
    public bool HasDoneTutorial() => generalData != null && generalData.HasDoneTutorial();
    
    public void SetHasDoneTutorial(bool hasDoneTutorial)
    {
        if (generalData == null)
        {
            generalData = new ScpGeneralData();
        }
        generalData.SetHasDoneTutorial(hasDoneTutorial);
        Save();
    }

    public static ScpGeneralDataLib GetRef()
    {
        if (instance == null)
        {
            // Loading happens only on the first call; later calls return the cached instance.
            instance = ScpJsonSaver.LoadSavedJsonObjectFromFile<ScpGeneralDataLib>(GetLibPath());
            if (instance == null)
            {
                instance = new ScpGeneralDataLib();
            }
            instance.Initialize();
        }
        return instance;
    }

    private void Initialize()
    {
        
    }

    private void Save()
    {
        ScpJsonSaver.SaveObjToJsonInFile(this, GetLibPath());
    }
}
