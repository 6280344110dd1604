/*
 * Represents one attachment point on an entity. A port has a name, its holder entity, a delegate
 * that supplies the entity that actually gets linked, optional group tags, and the list of links
 * that currently use it. Port and link keep mirror lists of each other: RemoveLink here calls
 * RemovePort on the link and the link calls back, with Contains checks ending the loop. Static
 * helpers filter port lists by the type of the holder or of the port entity. Merging lets a port
 * join another port's existing link.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ScpEntityLinkPort
{
    /// <summary>
    /// The port entity is fetched through this delegate each time it is needed, so it can differ
    /// from the holder and can change over time.
    /// </summary>
    public delegate IScpEntity GetEntityDelegate();

    [SerializeField] string _portName;
    [SerializeField] IScpEntity _portHolderEntity;
    /// <summary>
    /// May be null; Initialize guards against that, but the other callers invoke it directly.
    /// </summary>
    public GetEntityDelegate getPortEntity;

    /// <summary>
    /// Tag strings checked by IsInPortGroup.
    /// </summary>
    [SerializeField] List<string> _portGroups = new List<string>();
    /// <summary>
    /// Not serialized; rebuilt as links add themselves through AddLink.
    /// </summary>
    List<ScpEntityLink2> _links = new List<ScpEntityLink2>();

    /// <summary>
    /// A null portGroup gives an empty group list.
    /// </summary>
    public ScpEntityLinkPort(string portName, IScpEntity portHolderEntity, GetEntityDelegate getPortEntity, string portGroup = null)
    {
        _portName = portName;
        _portHolderEntity = portHolderEntity;
        this.getPortEntity = getPortEntity;

        _portGroups = new List<string>();
        if (portGroup != null)
            _portGroups.Add(portGroup);
    }

    /// <summary>
    /// Uses the given list itself as the group list, or an empty one when null is passed.
    /// </summary>
    public ScpEntityLinkPort(string portName, IScpEntity portHolderEntity, GetEntityDelegate getPortEntity, List<string> portGroups = null)
    {
        _portName = portName;
        _portHolderEntity = portHolderEntity;
        this.getPortEntity = getPortEntity;

        _portGroups = portGroups ?? new List<string>();
    }


    /// <summary>
    /// Registers this port on its port entity, if the delegate returns one.
    /// </summary>
    public virtual void Initialize()
    {
        var portEntity = getPortEntity?.Invoke();
        if (portEntity != null)
            portEntity.SetEntityLinkPortAsPortEntity(this);
    }
    public virtual void Delete()
    {
        RemoveAllLinks();
    }

    /// <summary>
    /// Returns the first holder of type T, or default (null for reference types) when no holder
    /// matches.
    /// </summary>
    public static T GetHolderEntityFromPorts<T>(List<ScpEntityLinkPort> ports) where T : IScpEntity
    {
        foreach (var port in ports)
        {
            var holderEntity = port.GetPortHolderEntity();
            if (holderEntity is T entity)
                return entity;
        }
        return default;
    }
    public static List<T> GetHolderEntitiesFromPorts<T>(List<ScpEntityLinkPort> ports) where T : IScpEntity
    {
        List<T> holderEntities = new List<T>();
        foreach (var port in ports)
        {
            var holderEntity = port.GetPortHolderEntity();
            if (holderEntity is T entity)
                holderEntities.Add(entity);
        }
        return holderEntities;
    }
    public static T GetPortEntityFromPorts<T>(List<ScpEntityLinkPort> ports) where T : IScpEntity
    {
        foreach (var port in ports)
        {
            var portHolderEntity = port.getPortEntity();
            if (portHolderEntity is T entity)
                return entity;
        }
        return default;
    }
    public static List<T> GetPortEntitiesFromPorts<T>(List<ScpEntityLinkPort> ports) where T : IScpEntity
    {
        List<T> portEntities = new List<T>();
        foreach (var port in ports)
        {
            var portHolderEntity = port.getPortEntity();
            if (portHolderEntity is T entity)
                portEntities.Add(entity);
        }
        return portEntities;
    }

    public static List<ScpEntityLinkPort> GetPortsWithPortEntityOfType<T>(List<ScpEntityLinkPort> ports) where T : IScpEntity
    {
        List<ScpEntityLinkPort> portsWithPortEntityOfType = new List<ScpEntityLinkPort>();
        foreach (var port in ports)
        {
            var portHolderEntity = port.getPortEntity();
            if (portHolderEntity is T entity)
                portsWithPortEntityOfType.Add(port);
        }
        return portsWithPortEntityOfType;
    }

    public static List<ScpEntityLinkPort> GetPortsWithHolderEntityOfType<T>(List<ScpEntityLinkPort> ports) where T : IScpEntity
    {
        List<ScpEntityLinkPort> portsWithHolderEntityOfType = new List<ScpEntityLinkPort>();
        foreach (var port in ports)
        {
            var portHolderEntity = port.GetPortHolderEntity();
            if (portHolderEntity is T entity)
                portsWithHolderEntityOfType.Add(port);
        }
        return portsWithHolderEntityOfType;
    }

    public string GetPortName() { return _portName; }
    public IScpEntity GetPortHolderEntity() { return _portHolderEntity; }

    public List<string> GetPortGroups() { return _portGroups; }

    public bool IsInPortGroup(string portGroup) { return _portGroups.Contains(portGroup); }

    public List<ScpEntityLink2> GetLinks() { return _links; }
    /// <summary>
    /// With NONE, the default, the link type is not checked and only the class filter applies.
    /// </summary>
    public List<T> GetLinksOfType<T>(EEntityLinkType entityLinkType = EEntityLinkType.NONE) where T : ScpEntityLink2
    {
        List<T> links = new List<T>();
        foreach (var link in _links)
        {
            T typedLink = link as T;
            if (typedLink != null)
            {
                if (entityLinkType == EEntityLinkType.NONE || link.GetEntityLinkType() == entityLinkType)
                    links.Add(typedLink);
            }
        }
        return links;
    }
    public List<ScpEntityLink2> GetEntityLinksOfType(EEntityLinkType linkType)
    {
        List<ScpEntityLink2> links = new List<ScpEntityLink2>();
        foreach (var link in _links)
        {
            if (link.GetEntityLinkType() == linkType)
                links.Add(link);
        }
        return links;
    }


    /// <summary>
    /// Does nothing for a link already present, so repeated calls from ScpEntityLink2.AddPort keep
    /// the list unique.
    /// </summary>
    public void AddLink(ScpEntityLink2 newLink)
    {
        if (_links == null)
            _links = new List<ScpEntityLink2>();

        if (_links.Contains(newLink))
            return;

        _links.Add(newLink);
    }
    public void RemoveAllLinks()
    {
        if (_links == null)
            return;
        // Each RemoveLink removes _links[0] before calling into the link, so the loop always moves
        // forward.
        while (_links.Count > 0)
        {
            var link = _links[0];
            RemoveLink(link);
        }
        _links.Clear();
    }
    public void RemoveAllLinksOfType(EEntityLinkType entityLinkType)
    {
        // Iterates over a fresh filtered list, so removing from _links does not disturb this loop.
        foreach (var link in GetEntityLinksOfType(entityLinkType))
        {
            RemoveLink(link);
        }
    }

    public void RemoveLink(ScpEntityLink2 link)
    {
        if (_links == null)
            return;

        if (!_links.Contains(link))
            return;

        // Drops the link here first, so the callback from link.RemovePort finds it gone and
        // returns.
        _links.Remove(link);
        link.RemovePort(this);
    }

    /// <summary>
    /// Checks if a given port is in any of the links
    /// </summary>
    /// <param name="otherPort"></param>
    /// <returns></returns>
    public bool IsLinkedTo(ScpEntityLinkPort otherPort)
    {
        // Checks whether otherPort shares at least one link with this port. This port counts too,
        // because it sits in its own links' port lists.
        foreach (ScpEntityLink2 link in _links)
        {
            if (link.GetPorts().Contains(otherPort))
                return true;
        }
        return false;
    }

    /// <summary>
    /// For example, "holderName [portName]", with "null" in place of the name when there is no
    /// holder.
    /// </summary>
    public string GetDescription()
    {
        return (_portHolderEntity != null ? _portHolderEntity.GetEntityName() : "null") + " [" + _portName + "]";
    }

    /// <summary>
    /// Merges all links with otherPorts ones by adding all the other ports links
    /// </summary>
    /// <param name="otherPort"></param>
    public ScpEntityLink2 TryMergingLinksWith(ScpEntityLinkPort otherPort)
    {
        // If only one of the two ports has links, the unlinked port is offered to each of those
        // links in turn, and the first link that accepts it is returned. If neither port has
        // links, null is returned. If both have links, an exception is thrown.
        var firstPortLinks = GetLinks();
        var otherPortLinks = otherPort.GetLinks();

        if (firstPortLinks.Count >= 1 && otherPortLinks.Count == 0)
        {
            foreach (ScpEntityLink2 link in firstPortLinks)
            {
                var result = TryAddingPortToLink(otherPort, link);
                if (result != null)
                    return result;
            }
            return null;
        }
        else if (firstPortLinks.Count == 0 && otherPortLinks.Count >= 1)
        {
            foreach (ScpEntityLink2 link in otherPortLinks)
            {
                var result = TryAddingPortToLink(this, link);
                if (result != null)
                    return result;
            }
            return null;
        }
        else if (firstPortLinks.Count >= 1 && otherPortLinks.Count >= 1)
        {
            throw new Exception("ScpEntityLinkPort.TryMergingLinksWith: both ports have links");
        }
        return null;
    }
    /// <summary>
    /// Returns the link when its AddPort accepts the port. Returns null for a null link, or when
    /// the port is refused or already present.
    /// </summary>
    public ScpEntityLink2 TryAddingPortToLink(ScpEntityLinkPort portToAdd, ScpEntityLink2 link)
    {
        if (link == null)
            return null;

        //add the port to the link
        var result = link.AddPort(portToAdd);
        if (!result)
            return null;

        return link;
    }

    /// <summary>
    /// The holder must be set, because its entity ID is read directly.
    /// </summary>
    public ScpEntityLinkPortKeyInfos GetKeyInfos()
    {
        return new ScpEntityLinkPortKeyInfos(_portName, _portHolderEntity.GetEntityID());
    }
}
