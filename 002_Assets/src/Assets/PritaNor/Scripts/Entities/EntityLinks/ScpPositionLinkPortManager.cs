/*
 * Static registry of position link ports, indexed per building floor twice: once by port name and
 * once by group name. Ports add and remove themselves through RegisterPositionLinkPort and
 * UnregisterPositionLinkPort, which update both indexes with the same floor. Lookups for a given
 * floor create missing floor and name entries on demand, so callers get a stored list they can
 * change. Lookups that span all floors build a new merged list instead. The state is static and
 * shared by every caller.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ScpPositionLinkPortManager
{
	#region TrackedEntities
	
	/// <summary>
	/// Floor, then port name, then the ports registered under that name.
	/// </summary>
	private static Dictionary<ScpBuildingFloor, Dictionary<string, List<ScpPositionLinkPort>>> _positionLinkPorts = new ();
	/// <summary>
	/// Floor, then group name, then the ports that list that group.
	/// </summary>
	private static Dictionary<ScpBuildingFloor, Dictionary<string, List<ScpPositionLinkPort>>> _positionLinkPortGroups = new ();
	
	public static Dictionary<string, List<ScpPositionLinkPort>> GetPositionLinkPorts(ScpBuildingFloor floor)
	{
		// An unseen floor gets an empty name map, so the returned dictionary is always the stored
		// one.
		if (!_positionLinkPorts.ContainsKey(floor))
			_positionLinkPorts.Add(floor, new Dictionary<string, List<ScpPositionLinkPort>>());
		return _positionLinkPorts[floor];
	}
	
	public static List<ScpPositionLinkPort> GetPositionLinkPorts(ScpBuildingFloor buildingFloor, List<string> portNames)
	{
		List<ScpPositionLinkPort> res = new List<ScpPositionLinkPort>();
		// Repeated names in portNames give repeated ports in the result.
		foreach (string portName in portNames) res.AddRange(GetPositionLinkPorts(buildingFloor, portName));
		return res;
	}
	
	public static List<ScpPositionLinkPort> GetPositionLinkPorts(ScpBuildingFloor floor, string portName)
	{
		// A null floor means every floor: the result is a new merged list, so adding to it or
		// removing from it changes nothing stored.
		if (floor == null) return GetPositionLinkPorts(portName);
		Dictionary<string, List<ScpPositionLinkPort>> floorPortsLinkedPositions = GetPositionLinkPorts(floor);
		// Otherwise the stored list is returned, created empty if needed; register and unregister
		// change it in place.
		if (!floorPortsLinkedPositions.ContainsKey(portName))
			floorPortsLinkedPositions.Add(portName, new List<ScpPositionLinkPort>());
		return floorPortsLinkedPositions[portName];
	}
	
	public static List<ScpPositionLinkPort> GetPositionLinkPorts(List<string> portNames)
	{
		List<ScpPositionLinkPort> res = new List<ScpPositionLinkPort>();
		// Only floors that already have an entry are visited; a floor never looked up contributes
		// nothing.
		foreach (KeyValuePair<ScpBuildingFloor, Dictionary<string, List<ScpPositionLinkPort>>> portsWithName in _positionLinkPorts)
			res.AddRange(GetPositionLinkPorts(portsWithName.Key, portNames));
		return res;
	}
	
	public static List<ScpPositionLinkPort> GetPositionLinkPorts(string portName)
	{
		List<ScpPositionLinkPort> res = new List<ScpPositionLinkPort>();
		// Read only: unlike the floor-specific overload, this creates no entries.
		foreach (KeyValuePair<ScpBuildingFloor, Dictionary<string, List<ScpPositionLinkPort>>> portsWithName in _positionLinkPorts)
			if (portsWithName.Value.ContainsKey(portName))
				res.AddRange(portsWithName.Value[portName]);
		return res;
	}
	
	public static void RegisterPositionLinkPortByName(ScpBuildingFloor floor, ScpPositionLinkPort port)
	{
		List<ScpPositionLinkPort> positionLinkPorts = GetPositionLinkPorts(floor, port.GetPortName());
		// Keeps each port at most once per name list.
		if (positionLinkPorts.Contains(port)) return;
		positionLinkPorts.Add(port);
	}
	
	public static void UnregisterPositionLinkPortFromName(ScpBuildingFloor floor, ScpPositionLinkPort port)
	{
		List<ScpPositionLinkPort> positionLinkPorts = GetPositionLinkPorts(floor, port.GetPortName());
		// Removing a port that is not listed is a no-op.
		if (!positionLinkPorts.Contains(port)) return;
		positionLinkPorts.Remove(port);
	}
	
	#endregion TrackedEntities
	
	#region Groups
	
	public static List<ScpPositionLinkPort> GetPositionLinkPortsFromGroups(ScpBuildingFloor buildingFloor, List<string> portGroupNames)
	{
		List<ScpPositionLinkPort> res = new List<ScpPositionLinkPort>();
		foreach (string portGroupName in portGroupNames)
		{
			List<ScpPositionLinkPort> portsFromGroup = GetPositionLinkPortsFromGroup(buildingFloor, portGroupName);
			// When no port on this floor lists the group, the group name is tried as a port name.
			// For example, an empty group "x" returns the ports named "x" on that floor.
			if (portsFromGroup.Count == 0) portsFromGroup = GetPositionLinkPorts(buildingFloor, portGroupName);
			res.AddRange(portsFromGroup);
		}
		return res;
	}
	
	public static List<ScpPositionLinkPort> GetPositionLinkPortsFromGroup(ScpBuildingFloor buildingFloor, string portGroupName)
	{
		// A null floor yields a throwaway empty list, so group registration and unregistration
		// have no effect for a port without a floor.
		if (buildingFloor == null) return new List<ScpPositionLinkPort>();
		if (!_positionLinkPortGroups.ContainsKey(buildingFloor))
			_positionLinkPortGroups.Add(buildingFloor, new Dictionary<string, List<ScpPositionLinkPort>>());
		Dictionary<string, List<ScpPositionLinkPort>> floorPortsLinkedPositions = _positionLinkPortGroups[buildingFloor];
		if (!floorPortsLinkedPositions.ContainsKey(portGroupName))
			floorPortsLinkedPositions.Add(portGroupName, new List<ScpPositionLinkPort>());
		return floorPortsLinkedPositions[portGroupName];
	}
	
	public static void RegisterPositionLinkPortToGroups(ScpBuildingFloor floor, ScpPositionLinkPort port)
	{
		// Every group the port declares gets an entry; a port with no groups is only indexed by
		// name.
		foreach (string portName in port.GetPortGroups())
			RegisterPositionLinkPortToGroup(floor, port, portName);
	}
	
	public static void RegisterPositionLinkPortToGroup(ScpBuildingFloor floor, ScpPositionLinkPort port, string groupName)
	{
		List<ScpPositionLinkPort> positionLinkPorts = GetPositionLinkPortsFromGroup(floor, groupName);
		if (positionLinkPorts.Contains(port)) return;
		positionLinkPorts.Add(port);
	}
	
	public static void UnregisterPositionLinkPortFromGroups(ScpBuildingFloor floor, ScpPositionLinkPort port)
	{
		foreach (string portName in port.GetPortGroups())
			UnregisterPositionLinkPortFromGroup(floor, port, portName);
	}
	
	public static void UnregisterPositionLinkPortFromGroup(ScpBuildingFloor floor, ScpPositionLinkPort port, string groupName)
	{
		List<ScpPositionLinkPort> positionLinkPorts = GetPositionLinkPortsFromGroup(floor, groupName);
		if (!positionLinkPorts.Contains(port)) return;
		positionLinkPorts.Remove(port);
	}
	
	#endregion Groups
	
	#region ALL
	
	public static void RegisterPositionLinkPort(ScpBuildingFloor floor, ScpPositionLinkPort port)
	{
		// Unregister must be given this same floor to find both entries.
		RegisterPositionLinkPortByName(floor, port);
		RegisterPositionLinkPortToGroups(floor, port);
	}
	
	public static void UnregisterPositionLinkPort(ScpBuildingFloor floor, ScpPositionLinkPort port)
	{
		UnregisterPositionLinkPortFromName(floor, port);
		UnregisterPositionLinkPortFromGroups(floor, port);
	}
	
	#endregion ALL
}
