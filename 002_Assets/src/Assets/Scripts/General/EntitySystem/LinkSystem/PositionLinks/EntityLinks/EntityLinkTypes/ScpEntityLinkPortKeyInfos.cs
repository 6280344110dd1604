/*
 * Serializable reference to a port by its name and its holder's entity ID. Link key infos use
 * these records to find the live port again, and can rewrite the holder ID when entity IDs are
 * remapped.
 */
using System;
using UnityEngine;

[Serializable]
public class ScpEntityLinkPortKeyInfos
{
    [SerializeField] string _portName;
    /// <summary>
    /// The constructor always overwrites this default.
    /// </summary>
    [SerializeField] int _portHolderEntityID = -1;

    public ScpEntityLinkPortKeyInfos(string portName, int portHolderEntityID)
    {
        _portName = portName;
        _portHolderEntityID = portHolderEntityID;
    }

    public string GetPortName() { return _portName; }
    public int GetPortHolderEntityID() { return _portHolderEntityID; }
    public void SetPortHolderEntityID(int entityID) { _portHolderEntityID = entityID; }

    public string GetDescription()
    {
        return "Port[" + _portName + "] of entity " + _portHolderEntityID;
    }

    public static ScpEntityLinkPortKeyInfos Create(string portName, int portHolderEntityID)
    {
        return new ScpEntityLinkPortKeyInfos(portName, portHolderEntityID);
    }
}
