using System.Collections.Generic;

/// <summary>
/// Same as ScpPortSnappingSettings, but snaps onto the ports of port groups (a name that is no group is taken as a port
/// name, as ScpPositionLinkPortManager does). Each group is one port set, in the order given.
/// </summary>
public class ScpPortGroupSnappingSettings : ScpPortSnappingSettings
{
    private List<string> _portGroups;

    public ScpPortGroupSnappingSettings(ESnappingPriorityMode priorityMode, ScpBuildingFloor floor, string portGroup, float searchRadius, GetEntityLinkPortsDelegate getEntityLinkPortsDelegate)
        : this(priorityMode, floor, new List<string>() { portGroup }, searchRadius, getEntityLinkPortsDelegate)
    {
    }

    public ScpPortGroupSnappingSettings(ESnappingPriorityMode priorityMode, ScpBuildingFloor floor, List<string> portGroups, float searchRadius, GetEntityLinkPortsDelegate getEntityLinkPortsDelegate)
        : base(priorityMode, floor, (string)null, searchRadius, getEntityLinkPortsDelegate)
    {
        _portGroups = portGroups;
    }

    protected override List<List<ScpPositionLinkPort>> GetTargetPortSets()
    {
        List<List<ScpPositionLinkPort>> targetPortSets = new List<List<ScpPositionLinkPort>>();
        foreach (string portGroup in _portGroups)
        {
            targetPortSets.Add(ScpPositionLinkPortManager.GetPositionLinkPortsFromGroups(buildingFloor, new List<string>() { portGroup }));
        }
        return targetPortSets;
    }
}
