/*
 * Serializable saved form of a link: its entity ID, one key info per port and the link's creation
 * args. On load, each port record is resolved to a live holder entity and a named port, and the
 * port linker rebuilds the link under the saved ID. Holder IDs can be remapped before
 * instantiation, so links can follow entities whose IDs change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ScpEntityLink2KeyInfos : ScpEntityKeyInfos
{
    /// <summary>
    /// Each entry names a port by its name and its holder's ID, not by object reference.
    /// </summary>
    [SerializeField] List<ScpEntityLinkPortKeyInfos> _portKeyInfos;
    /// <summary>
    /// The first entry is the link class name, as written by ScpEntityLink2.GetCreationArgs.
    /// </summary>
    [SerializeField] string[] _linkCreationArgs;


    public List<ScpEntityLinkPortKeyInfos> GetPortKeyInfos() { return _portKeyInfos; }
    public string[] GetLinkCreationArgs() { return _linkCreationArgs; }

    public override int GetInstanciatingPriority() { return 10; }
    public override string GetDescription()
    {
        var description = "Link[" + entityID + "] : ";
        foreach (ScpEntityLinkPortKeyInfos portKeyInfos in _portKeyInfos)
            description += portKeyInfos.GetDescription() + " / ";
        return description;
    }

    /// <summary>
    /// Static shorthand for the constructor, with the same arguments.
    /// </summary>
    public static ScpEntityLink2KeyInfos Create(int entityID, List<ScpEntityLinkPortKeyInfos> portKeyInfosList, string[] linkCreationArgs, bool isKeyInfosNull = false)
    {
        return new ScpEntityLink2KeyInfos(entityID, portKeyInfosList, linkCreationArgs, isKeyInfosNull);
    }

    public ScpEntityLink2KeyInfos(int entityID, List<ScpEntityLinkPortKeyInfos> portKeyInfosList, string[] linkCreationArgs, bool isKeyInfosNull = false) : base(entityID, -1, isKeyInfosNull)
    {
        _portKeyInfos = portKeyInfosList;
        _linkCreationArgs = linkCreationArgs;
    }

    /// <summary>
    /// The holder IDs come first, followed by the base IDs. A holder that owns two linked ports
    /// appears twice.
    /// </summary>
    public override List<int> GetAllEntityIDs()
    {
        List<int> holderEntityIDs = new List<int>();
        foreach (ScpEntityLinkPortKeyInfos portKeyInfos in _portKeyInfos)
            holderEntityIDs.Add(portKeyInfos.GetPortHolderEntityID());
        holderEntityIDs.AddRange(base.GetAllEntityIDs());
        return holderEntityIDs;
    }
    /// <summary>
    /// Remaps every port's holder ID in place before the base class handles its own IDs, so later
    /// lookups by ID find the remapped holders.
    /// </summary>
    public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        foreach (var portKeyInfo in _portKeyInfos)
        {
            int entityID = portKeyInfo.GetPortHolderEntityID();
            int newID = entityIDRedirectors.GetRedirectedID(entityID);
            portKeyInfo.SetPortHolderEntityID(newID);
        }
        base.ApplyEntityIDRedirector(entityIDRedirectors);
    }

    /// <summary>
    /// Returns null, and builds no link, if any holder or named port is missing. For example, with
    /// two ports where the second holder's ID is unknown, the first port is found but null is still
    /// returned. The link itself is built by the port linker from the gathered ports, the creation
    /// args and the saved entityID.
    /// </summary>
    public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        var castedExistingEntity = existingEntity as ScpEntityLink2;
        this.FindExistingEntity(castedExistingEntity);

        List<ScpEntityLinkPort> ports = new List<ScpEntityLinkPort>();

        foreach (var portKeyInfo in _portKeyInfos)
        {
            // Holders must already exist in the entity manager when this runs.
            var holderEntity = ScpEntityManager.GetEntity(portKeyInfo.GetPortHolderEntityID());
            if (holderEntity == null)
            {
                Debug.LogWarning("ScpEntityLink2KeyInfos:CreateEntityInstance: " + portKeyInfo.GetDescription() + " not found");
                return null;
            }
            var port = holderEntity.GetEntityLinksPort(portKeyInfo.GetPortName());
            if (port == null)
            {
                Debug.LogWarning("ScpEntityLink2KeyInfos:CreateEntityInstance: " + portKeyInfo.GetDescription() + " not found");
                return null;
            }
            ports.Add(port);
        }

        return ScpPortLinkerManager.TryLinkingPorts(ports, _linkCreationArgs, entityID);
    }


}
