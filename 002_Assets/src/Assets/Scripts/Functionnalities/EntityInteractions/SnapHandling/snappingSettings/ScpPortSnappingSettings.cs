using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Snaps onto the position link ports of a building floor that have a given name (or onto the ports a delegate gives),
/// leaving out the ports of the entity being snapped. Returns the port snapped on as target.
/// Priority mode: CLOSEST keeps the nearest port, FURTHEST the furthest one, FIRST the nearest port of the first
/// port set (in the order they were given, see ScpPortGroupSnappingSettings) that snaps.
/// </summary>
public class ScpPortSnappingSettings : ScpSnappingSettings
{
    public delegate List<ScpEntityLinkPort> GetEntityLinkPortsDelegate();

    protected ESnappingPriorityMode priorityMode;
    protected ScpBuildingFloor buildingFloor;
    protected float searchRadius;
    private string _portName;
    private GetEntityLinkPortsDelegate _getTargetPortsDelegate;
    private GetEntityLinkPortsDelegate _getEntityLinkPortsDelegate;

    public ScpPortSnappingSettings(ESnappingPriorityMode priorityMode, ScpBuildingFloor floor, string portName, float searchRadius, GetEntityLinkPortsDelegate getEntityLinkPortsDelegate)
    {
        this.priorityMode = priorityMode;
        buildingFloor = floor;
        _portName = portName;
        this.searchRadius = searchRadius;
        _getEntityLinkPortsDelegate = getEntityLinkPortsDelegate;
    }

    public ScpPortSnappingSettings(ESnappingPriorityMode priorityMode, ScpBuildingFloor floor, GetEntityLinkPortsDelegate getTargetPortsDelegate, float searchRadius = 0.5f, GetEntityLinkPortsDelegate getEntityLinkPortsDelegate = null)
    {
        this.priorityMode = priorityMode;
        buildingFloor = floor;
        _getTargetPortsDelegate = getTargetPortsDelegate;
        this.searchRadius = searchRadius;
        _getEntityLinkPortsDelegate = getEntityLinkPortsDelegate;
    }

    // Each list is one set of ports to snap onto, in priority order
    protected virtual List<List<ScpPositionLinkPort>> GetTargetPortSets()
    {
        if (_getTargetPortsDelegate == null)
        {
            return new List<List<ScpPositionLinkPort>>() { ScpPositionLinkPortManager.GetPositionLinkPorts(buildingFloor, _portName) };
        }

        List<ScpPositionLinkPort> targetPorts = new List<ScpPositionLinkPort>();
        foreach (ScpEntityLinkPort port in _getTargetPortsDelegate())
        {
            if (port is ScpPositionLinkPort positionLinkPort)
            {
                targetPorts.Add(positionLinkPort);
            }
        }
        return new List<List<ScpPositionLinkPort>>() { targetPorts };
    }

    public override bool ApplySnapping(IScpEntity entityToSnap, ref Vector3 pos, out ISnappingTarget snappingTarget)
    {
        snappingTarget = null;
        List<ScpEntityLinkPort> ownPorts = _getEntityLinkPortsDelegate?.Invoke();

        bool hasSnapped = false;
        float bestDistance = 0f;
        Vector3 bestPosition = pos;
        foreach (List<ScpPositionLinkPort> targetPorts in GetTargetPortSets())
        {
            if (!TrySnappingOnPorts(targetPorts, ownPorts, pos, out float distance, out Vector3 snappedPosition, out ScpPositionLinkPort snappedPort))
            {
                continue;
            }
            if (!hasSnapped || IsBetterDistance(distance, bestDistance))
            {
                hasSnapped = true;
                bestDistance = distance;
                bestPosition = snappedPosition;
                snappingTarget = snappedPort;
            }
            if (priorityMode == ESnappingPriorityMode.FIRST)
            {
                break;
            }
        }

        if (hasSnapped)
        {
            pos = bestPosition;
        }
        return hasSnapped;
    }

    private bool TrySnappingOnPorts(List<ScpPositionLinkPort> targetPorts, List<ScpEntityLinkPort> ownPorts, Vector3 pos, out float bestDistance, out Vector3 bestPosition, out ScpPositionLinkPort bestPort)
    {
        bestDistance = 0f;
        bestPosition = pos;
        bestPort = null;
        foreach (ScpPositionLinkPort port in targetPorts)
        {
            // Never snap onto the entity's own ports
            if (ownPorts != null && ownPorts.Contains(port))
            {
                continue;
            }
            if (!port.GetSnapHandler().TrySnapping(pos, searchRadius, out float distance, out Vector3 snappedPosition))
            {
                continue;
            }
            if (bestPort == null || IsBetterDistance(distance, bestDistance))
            {
                bestDistance = distance;
                bestPosition = snappedPosition;
                bestPort = port;
            }
        }
        return bestPort != null;
    }

    protected bool IsBetterDistance(float distance, float bestDistance)
    {
        if (priorityMode == ESnappingPriorityMode.FURTHEST)
        {
            return distance > bestDistance;
        }
        return distance < bestDistance;
    }
}
