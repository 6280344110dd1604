/*
 * A link port that also carries a snap handler and a building floor, and keeps itself listed in
 * ScpPositionLinkPortManager under that floor, both by port name and by group. It registers after
 * base initialization and unregisters before base deletion, so the manager lists it only between
 * those two calls. Changing the floor moves its entries to the new floor.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScpPositionLinkPort : ScpEntityLinkPort, ISnappingTarget
{
	private ScpSnapHandler _snapHandler;
	private ScpBuildingFloor _buildingFloor;
	
	public ScpSnapHandler GetSnapHandler()
	{
		return _snapHandler;
	}
	
	public ScpBuildingFloor GetBuildingFloor()
	{
		return _buildingFloor;
	}

	public void SetBuildingFloor(ScpBuildingFloor floor)
	{
		// Same floor: nothing to move.
		if (_buildingFloor == floor) return;
		
		// Unregistering has to use the old floor before it is overwritten, or the entries would
		// stay listed under the previous floor.
		UnregisterFromManager();
		_buildingFloor = floor;
		RegisterToManager();
	}

	public ScpPositionLinkPort(string portName, IScpEntity portHolderEntity, GetEntityDelegate getPortEntity, ScpSnapHandler snapHandler, ScpBuildingFloor buildingFloor, string portGroup = null)
		: base(portName, portHolderEntity, getPortEntity, portGroup)
	{
		_snapHandler = snapHandler;
		_buildingFloor = buildingFloor;
	}
	
	public ScpPositionLinkPort(string portName, IScpEntity portHolderEntity, GetEntityDelegate getPortEntity, ScpSnapHandler snapHandler, ScpBuildingFloor buildingFloor, List<string> portGroups)
		: base(portName, portHolderEntity, getPortEntity, portGroups)
	{
		_snapHandler = snapHandler;
		_buildingFloor = buildingFloor;
	}

	public override void Initialize()
	{
		base.Initialize();
		RegisterToManager();
	}
	
	public override void Delete()
	{
		UnregisterFromManager();
		base.Delete();
	}
	
	public void RegisterToManager()
	{
		ScpPositionLinkPortManager.RegisterPositionLinkPort(_buildingFloor, this);
	}

	public void UnregisterFromManager()
	{
		ScpPositionLinkPortManager.UnregisterPositionLinkPort(_buildingFloor, this);
	}
}
