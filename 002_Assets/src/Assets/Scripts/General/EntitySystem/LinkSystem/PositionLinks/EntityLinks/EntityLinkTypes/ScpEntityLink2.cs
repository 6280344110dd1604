/*
 * Models a link entity that joins a list of ports, each owned by a holder entity and exposing a
 * port entity. Adding or removing a port keeps both sides in step: the link's port list, the
 * port's link list, the bidirectional modification event tree and the holder's added/removed
 * callbacks. The port linker for the link type decides whether the remaining ports still make a
 * valid link; if they do not, the link deletes itself. The link is saved as key infos made from
 * its ID, one name-plus-holder-ID record per port, and creation args headed by its class name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ScpEntityLink2 : ScpEntity
{

    /// <summary>
    /// Kept free of duplicates by AddPort. Ports are compared by reference.
    /// </summary>
    List<ScpEntityLinkPort> _ports = new List<ScpEntityLinkPort>();
    EEntityLinkType _entityLinkType;
    /// <summary>
    /// Read through ShouldSupportUndoRedo; the factory sets it from its params.
    /// </summary>
    bool _supportsUndoRedo = true;

    public EEntityLinkType GetEntityLinkType() { return _entityLinkType; }
    public void SetEntityLinkType(EEntityLinkType entityLinkType) { _entityLinkType = entityLinkType; }

    public List<ScpEntityLinkPort> GetPorts() { return _ports; }
    public void SetPorts(List<ScpEntityLinkPort> newPorts)
    {
        // Ports can only be replaced during setup, before the entity is initialized.
        if (HasBeenInitialized())
            throw new Exception("Cannot change the ports after initialization");

        //identify removed ports
        foreach (ScpEntityLinkPort port in new List<ScpEntityLinkPort>(_ports))
        {
            // Iterates over a copy because RemovePort shrinks _ports. RemovePort also runs the
            // linkability check, so removing ports here can delete the link.
            if (!newPorts.Contains(port))
                RemovePort(port);
        }
        //identify added ports
        foreach (ScpEntityLinkPort port in newPorts)
        {
            // New ports are added without their own refresh; a single InstantModify below covers
            // the whole change.
            if (!_ports.Contains(port))
                AddPort(port, false);
        }

        InstantModify();
    }

    public void AddPorts(List<ScpEntityLinkPort> newPorts)
    {
        foreach (ScpEntityLinkPort port in newPorts)
            AddPort(port, false);
        InstantModify();
    }

    /// <summary>
    /// Null and already-present ports are refused. Overrides can add stricter rules, and AddPort
    /// consults this first.
    /// </summary>
    public virtual bool CanAddPort(ScpEntityLinkPort newPort)
    {
        if (newPort == null)
            return false;

        if (_ports == null)
            _ports = new List<ScpEntityLinkPort>();

        if (_ports.Contains(newPort))
            return false;

        return true;
    }

    /// <summary>
    /// Adds a port to the link
    /// </summary>
    /// <param name="newPort"></param>
    /// <returns></returns>
    public virtual bool AddPort(ScpEntityLinkPort newPort, bool shouldInstantModify = true)
    {

        if (!CanAddPort(newPort))
            return false;

        if (_ports == null)
            _ports = new List<ScpEntityLinkPort>();

        // Repeats the duplicate check, so the list stays unique whatever an override of CanAddPort
        // returns.
        if (_ports.Contains(newPort))
            return false;

        _ports.Add(newPort);
        // Registers the link on the port too. Port.AddLink ignores duplicates, so both lists hold
        // each pairing once.
        newPort.AddLink(this);

        // Ties the port entity's modification events to this link in both directions; RemovePort
        // undoes this.
        GetModificationEventTree().AddBidirectionalChild(newPort.getPortEntity().GetModificationEventTree());
        newPort.GetPortHolderEntity().OnLinkAdded(this);

        if (shouldInstantModify)
            InstantModify();

        return true;
    }

    public void RemovePorts(List<ScpEntityLinkPort> ports)
    {
        foreach (ScpEntityLinkPort port in ports)
            RemovePort(port);
    }

    /// <summary>
    /// Returns false when the port is absent, and also when removal leaves ports that the linker
    /// for this link type cannot link. In that second case the link deletes itself.
    /// </summary>
    public virtual bool RemovePort(ScpEntityLinkPort port, bool shouldInstantModify = true)
    {
        if (_ports == null)
            return false;

        if (!_ports.Contains(port))
            return false;

        _ports.Remove(port);
        // The port's RemoveLink calls back into this method, but the port is already gone from
        // _ports, so the Contains check ends the recursion. The same holds when the port side
        // starts the removal.
        port.RemoveLink(this);
        port.GetPortHolderEntity()?.OnLinkRemoved(this);

        GetModificationEventTree()?.RemoveBidirectionalChild(port?.getPortEntity()?.GetModificationEventTree());

        // For example, if a link of two ports loses one and the linker rejects a single remaining
        // port, the link is deleted instead of being refreshed.
        if (!ScpPortLinkerManager.GetPortLinkerOfType(GetEntityLinkType()).ArePortsLinkable(GetPorts(), true))
        {
            Delete();
            return false;
        }

        if (shouldInstantModify)
            InstantModify();

        return true;
    }

    /// <summary>
    /// Returns the first port whose holder matches, or null if none does.
    /// </summary>
    public ScpEntityLinkPort GetLinkPortOfHolder(IScpEntity portHolderEntity)
    {
        foreach (ScpEntityLinkPort port in _ports)
        {
            if (port.GetPortHolderEntity() == portHolderEntity)
                return port;
        }
        return null;
    }
    public ScpEntityLinkPort GetLinkPortWithEntity(IScpEntity portEntity)
    {
        foreach (ScpEntityLinkPort port in _ports)
        {
            if (port.getPortEntity() == portEntity)
                return port;
        }
        return null;
    }

    public List<IScpEntity> GetHolderEntities()
    {
        List<IScpEntity> holderEntities = new List<IScpEntity>();
        foreach (ScpEntityLinkPort port in _ports)
            holderEntities.Add(port.GetPortHolderEntity());
        return holderEntities;
    }
    /// <summary>
    /// Matching is by reference. A holder that owns several ports is excluded for all of them.
    /// </summary>
    public List<IScpEntity> GetOtherHolderEntities(IScpEntity holderEntity)
    {
        List<IScpEntity> otherHolderEntities = new List<IScpEntity>();
        foreach (ScpEntityLinkPort port in _ports)
        {
            if (port.GetPortHolderEntity() != holderEntity)
                otherHolderEntities.Add(port.GetPortHolderEntity());
        }
        return otherHolderEntities;
    }

    public List<IScpEntity> GetPortEntities()
    {
        List<IScpEntity> portEntities = new List<IScpEntity>();
        foreach (ScpEntityLinkPort port in _ports)
            portEntities.Add(port.getPortEntity());
        return portEntities;
    }
    /// <summary>
    /// Filters by the port entity, not the holder, even though the local variables are named after
    /// holders.
    /// </summary>
    public List<T> GetPortEntitiesOfType<T>() where T : IScpEntity
    {
        List<T> holderEntities = new List<T>();
        foreach (ScpEntityLinkPort port in _ports)
        {
            IScpEntity portHolderEntity = port.getPortEntity();
            if (portHolderEntity is T holderEntity)
                holderEntities.Add(holderEntity);
        }
        return holderEntities;
    }
    public List<IScpEntity> GetOtherPortEntities(IScpEntity portEntity)
    {
        List<IScpEntity> otherPortEntities = new List<IScpEntity>();
        foreach (ScpEntityLinkPort port in _ports)
        {
            if (port.getPortEntity() != portEntity)
                otherPortEntities.Add(port.getPortEntity());
        }
        return otherPortEntities;
    }
    public List<T> GetOtherHolderEntities<T>(IScpEntity holderEntity) where T : IScpEntity
    {
        List<T> otherHolderEntities = new List<T>();
        foreach (ScpEntityLinkPort port in _ports)
        {
            if (port.GetPortHolderEntity() != holderEntity)
            {
                IScpEntity portHolderEntity = port.GetPortHolderEntity();
                if (portHolderEntity is T typedHolderEntity)
                    otherHolderEntities.Add(typedHolderEntity);
            }
        }
        return otherHolderEntities;
    }
    public virtual bool IsPortMaster(ScpEntityLinkPort port) { return true; }
    /// <summary>
    /// Returns true for a link with no ports. With the default IsPortMaster, it also returns true
    /// for any link.
    /// </summary>
    public virtual bool AreAllPortsMasters()
    {
        foreach (ScpEntityLinkPort port in _ports)
        {
            if (!IsPortMaster(port))
                return false;
        }
        return true;
    }

    /// <summary>
    /// For example, two ports give "TYPE: holderA [p1] / holderB [p2] / ", with a trailing
    /// separator.
    /// </summary>
    public override string GetDescription()
    {
        string description = GetEntityLinkType().ToString() + ": ";
        foreach (ScpEntityLinkPort port in _ports)
            description += port.GetDescription() + " / ";
        return description;
    }

    public override bool ShouldSupportUndoRedo() { return _supportsUndoRedo; }
    public void SetShouldSupportUndoRedo(bool supportsUndoRedo) { _supportsUndoRedo = supportsUndoRedo; }
    public override EToolName GetToolName() { return EToolName.NONE; }

    /// <summary>
    /// Returns the first creation arg, which GetCreationArgs fills with the link's class name.
    /// Throws on an empty array.
    /// </summary>
    public static string GetEntityLinkTypeFromCreationArgs(string[] creationArgs)
    {
        if (creationArgs.Length == 0)
            throw new Exception("ScpEntityLink2.GetEntityLinkTypeFromCreationArgs: creationArgs is empty");
        return creationArgs[0];
    }

    /// <summary>
    /// Sets the link type before adding the ports, so the type is in place when ports are attached.
    /// No InstantModify runs here.
    /// </summary>
    public void SetProperties(List<ScpEntityLinkPort> ports, EEntityLinkType entityLinkType, string entityName)
    {
        SetProperties(null, entityName, null);
        _entityLinkType = entityLinkType;
        foreach (ScpEntityLinkPort port in ports)
            AddPort(port, false);
    }

    /// <summary>
    /// Iterates over a copy because each port's RemoveLink calls RemovePort on this link, which
    /// shrinks _ports.
    /// </summary>
    public override void Delete()
    {
        foreach (ScpEntityLinkPort port in new List<ScpEntityLinkPort>(_ports))
            port.RemoveLink(this);
        base.Delete();
    }

    // Saved with the link's key infos, the link class name first
    public virtual string[] GetCreationArgs() { return new string[] { GetType().Name }; }

    /// <summary>
    /// This saved form is what ScpEntityLink2KeyInfos.CreateEntityInstance later resolves back into
    /// ports.
    /// </summary>
    public override ScpEntityKeyInfos GetKeyInfos()
    {
        string[] creationArgs = GetCreationArgs();
        return ScpEntityLink2KeyInfos.Create(GetEntityID(), GetPortKeyInfos(), creationArgs, false);
    }

    /// <summary>
    /// Records one name-plus-holder-ID entry per port, in port order.
    /// </summary>
    List<ScpEntityLinkPortKeyInfos> GetPortKeyInfos()
    {
        List<ScpEntityLinkPortKeyInfos> portKeyInfos = new List<ScpEntityLinkPortKeyInfos>();
        foreach (ScpEntityLinkPort port in _ports)
            portKeyInfos.Add(port.GetKeyInfos());
        return portKeyInfos;
    }

    public override List<IScpEntity> GetChildrenEntitiesFromWhichThisDepends()
    {
        List<IScpEntity> entities = base.GetChildrenEntitiesFromWhichThisDepends();
        foreach (ScpEntityLinkPort port in _ports)
            entities.Add(port.getPortEntity());
        return entities;
    }

    /// <summary>
    /// Unlike the children list above, this includes a port entity only when IsPortDependentOfLink
    /// accepts its port. The default accepts every port.
    /// </summary>
    public override List<IScpEntity> GetModificationDependantEntities()
    {
        List<IScpEntity> entities = base.GetModificationDependantEntities();
        foreach (ScpEntityLinkPort port in _ports)
        {
            if (IsPortDependentOfLink(port))
                entities.Add(port.getPortEntity());
        }
        return entities;
    }

    /// <summary>
    /// Override this to keep a port's entity out of the modification dependants.
    /// </summary>
    protected virtual bool IsPortDependentOfLink(ScpEntityLinkPort port) { return true; }
}
