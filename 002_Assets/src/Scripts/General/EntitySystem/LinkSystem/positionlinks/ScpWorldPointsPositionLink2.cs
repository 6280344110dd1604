/*
 * Keeps a group of world points moving together: when one point is modified, each other linked
 * point is placed at the source's position minus the source's offset plus its own offset. The
 * ports, their offsets and their priorities are parallel lists that must stay aligned by index,
 * and AddPort and RemovePort grow and shrink them together. Priorities decide which points are
 * masters. Cleaning a non-master point pulls out every point at or below its priority and relinks
 * those points among themselves.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScpWorldPointsPositionLink2 : ScpEntityLink2
{
	/// <summary>
	/// Offsets are read only while _bAllowOffsets is true; otherwise every point counts as sharing
	/// the source's position.
	/// </summary>
	protected List<Vector3> linkedWorldPointsOffsets = new List<Vector3>();

	protected bool _bAllowOffsets;

	private List<int> _linkedWorldPointPriorities = new List<int>();

	public List<ScpWorldPoint> GetLinkedWorldPoints()
	{
		List<ScpWorldPoint> res = new List<ScpWorldPoint>();
		foreach (ScpEntityLinkPort linkPort in GetPorts())
		{
			ScpWorldPoint worldPoint = linkPort.getPortEntity() as ScpWorldPoint;
			if (worldPoint != null)
			{
				res.Add(worldPoint);
			}
		}
		return res;
	}

	public override bool IsPortMaster(ScpEntityLinkPort port)
	{
		return IsLinkedWorldPointMaster(port.getPortEntity() as ScpWorldPoint);
	}

	/// <summary>
	/// A point is master when its priority is at least the highest priority among the other points,
	/// so ties produce several masters. For priorities [1, 0, 0], index 0 gives 1 &gt;= 0 and is
	/// master, while index 1 gives 0 &gt;= 1 and is not. A point not in the link keeps -1 and is
	/// never master.
	/// </summary>
	public bool IsLinkedWorldPointMaster(ScpWorldPoint linkedWorldPoint)
	{
		int masterPriority = -1;
		int worstSlavePriority = -1;
		for (int i = 0; i < GetPorts().Count; i++)
		{
			if (GetLinkedWorldPoints()[i] == linkedWorldPoint)
			{
				masterPriority = _linkedWorldPointPriorities[i];
			}
			else
			{
				worstSlavePriority = Mathf.Max(worstSlavePriority, _linkedWorldPointPriorities[i]);
			}
		}
		if (masterPriority == -1)
		{
			return false;
		}
		return masterPriority >= worstSlavePriority;
	}

	public int GetLinkedWorldPointPriority(ScpWorldPoint linkedWorldPoint)
	{
		if (linkedWorldPoint == null)
		{
			return -1;
		}
		int index = GetLinkedWorldPoints().IndexOf(linkedWorldPoint);
		if (index == -1)
		{
			return -1;
		}
		return _linkedWorldPointPriorities[index];
	}

	public int GetLinkedWorldPointPriority(ScpEntityLinkPort port)
	{
		if (!(port.getPortEntity() is ScpWorldPoint scpWorldPoint))
		{
			return -1;
		}
		return GetLinkedWorldPointPriority(scpWorldPoint);
	}

	public List<int> GetLinkedWorldPointPriorities()
	{
		return _linkedWorldPointPriorities;
	}

	public void SetLinkedWorldPointPriorities(List<int> linkedWorldPointPriorities)
	{
		_linkedWorldPointPriorities = linkedWorldPointPriorities;
	}

	/// <summary>
	/// A linked point returns its stored offset. An unlinked point, which AddPort passes in before
	/// the port is added, gets its position relative to the first linked point, or zero while no
	/// offsets exist yet. For example, a first point at (0,0,0) and a new point at (2,0,0) give
	/// (2,0,0).
	/// </summary>
	public Vector3 GetLinkedWorldPointOffset(ScpWorldPoint linkedWorldPoint)
	{
		if (!_bAllowOffsets)
		{
			return Vector3.zero;
		}
		List<ScpWorldPoint> linkedWorldPoints = GetLinkedWorldPoints();
		if (linkedWorldPoints.Contains(linkedWorldPoint))
		{
			return linkedWorldPointsOffsets[linkedWorldPoints.IndexOf(linkedWorldPoint)];
		}
		if (linkedWorldPointsOffsets.Count == 0)
		{
			return Vector3.zero;
		}
		Vector3 refPos = linkedWorldPoints[0].GetWorldPosition();
		return linkedWorldPoint.GetWorldPosition() - refPos;
	}

	public bool GetAllowOffsets()
	{
		return _bAllowOffsets;
	}

	public void SetAllowOffsets(bool bAllowOffsets)
	{
		_bAllowOffsets = bAllowOffsets;
	}

	public void SetLinkedPointOffset(ScpWorldPoint linkedPoint, Vector3 offset)
	{
		int index = GetLinkedWorldPoints().IndexOf(linkedPoint);
		if (index != -1)
		{
			linkedWorldPointsOffsets[index] = offset;
		}
	}

	public override bool CanAddPort(ScpEntityLinkPort newPort)
	{
		if (!base.CanAddPort(newPort))
		{
			return false;
		}
		return newPort?.getPortEntity() is ScpWorldPoint;
	}

	public override bool AddPort(ScpEntityLinkPort newPort, bool shouldInstantModify = true)
	{
		if (!CanAddPort(newPort))
		{
			return false;
		}
		ScpWorldPoint linkedWorldPoint = newPort.getPortEntity() as ScpWorldPoint;
		Vector3 offset = GetLinkedWorldPointOffset(linkedWorldPoint);
		// Priorities are padded before the base add so the new port already has an entry. Each
		// padded entry is 1 for the two wall top segment point names and 0 for any other name.
		while (_linkedWorldPointPriorities.Count < GetPorts().Count + 1)
		{
			string portName = newPort.GetPortName();
			int priority = ((portName == "wall_top_center_segment_point_a" || portName == "wall_top_center_segment_point_b") ? 1 : 0);
			_linkedWorldPointPriorities.Add(priority);
		}
		bool res = base.AddPort(newPort, shouldInstantModify: false);
		if (!res)
		{
			return false;
		}
		linkedWorldPointsOffsets.Add(offset);
		if (shouldInstantModify)
		{
			InstantModify();
		}
		return true;
	}

	public override bool RemovePort(ScpEntityLinkPort port, bool shouldInstantModify = true)
	{
		// The index is read before removal because the port is gone from the list afterwards; the
		// same index then drops the matching offset and priority.
		int index = GetPorts().IndexOf(port);
		bool res = base.RemovePort(port, shouldInstantModify: false);
		if (!res)
		{
			return false;
		}
		linkedWorldPointsOffsets.RemoveAt(index);
		_linkedWorldPointPriorities.RemoveAt(index);
		// With one point or none left there is nothing to keep together, so the link deletes
		// itself.
		if (GetLinkedWorldPoints().Count <= 1)
		{
			Delete();
			return true;
		}
		if (shouldInstantModify)
		{
			InstantModify();
		}
		return true;
	}

	public override string[] GetCreationArgs()
	{
		return new string[1] { "ScpWorldPointsPositionLink2" };
	}

	public static ScpWorldPointsPositionLink2 TryCreating(List<ScpEntityLinkPort> portsToLink, EEntityLinkType entityLinkType, string[] creationArgs, int entityID, bool shouldRegisterEntity = true, List<int> linkedWorldPointPriorities = null)
	{
		foreach (ScpEntityLinkPort port in portsToLink)
		{
			if (!(port.getPortEntity() is ScpWorldPoint))
			{
				return null;
			}
		}
		return Create(null, portsToLink, linkedWorldPointPriorities, entityLinkType, creationArgs, entityID, shouldRegisterEntity);
	}

	public static ScpWorldPointsPositionLink2 Create(ScpWorldPointsPositionLink2 existingLink, List<ScpEntityLinkPort> ports, List<int> linkedWorldPointPriorities, EEntityLinkType entityLinkType, string[] linkCreationArgs, int entityID = -1, bool shouldRegisterEntity = false, string entityName = "", bool bAllowOffsets = false)
	{
		ScpWorldPointsPositionLinkFactoryParams factoryParams = new ScpWorldPointsPositionLinkFactoryParams
		{
			existingEntity = existingLink,
			entityID = entityID,
			entityName = entityName,
			shouldRegisterEntity = shouldRegisterEntity,
			ports = ports,
			entityLinkType = entityLinkType,
			linkCreationArgs = linkCreationArgs,
			linkedWorldPointPriorities = linkedWorldPointPriorities,
			allowOffsets = bAllowOffsets
		};
		ScpWorldPointsPositionLinkFactory newVolume = new ScpWorldPointsPositionLinkFactory(factoryParams);
		return newVolume.CreateEntity();
	}

	public void UpdateWPPositionsFrom(IScpEntity changedMember)
	{
		if (!(changedMember is ScpWorldPoint scpWpSource))
		{
			return;
		}
		Vector3 sourcePointOffset = GetLinkedWorldPointOffset(scpWpSource);
		foreach (ScpWorldPoint scpWorldPoint in GetLinkedWorldPoints())
		{
			if (scpWorldPoint != changedMember)
			{
				Vector3 worldPointOffset = GetLinkedWorldPointOffset(scpWorldPoint);
				// For example, with the source at (5,0,0) and offset (0,0,0), another point with
				// offset (2,0,0) goes to (7,0,0). With offsets disabled, every point takes the
				// source's position.
				Vector3 newWorldPosition = scpWpSource.GetWorldPosition() - sourcePointOffset + worldPointOffset;
				scpWorldPoint.SetWorldPosition(newWorldPosition);
			}
		}
	}

	public override string GetDefaultEntityName()
	{
		return "WPWPLink" + GetEntityID();
	}

	private void RemoveAllPortsWithLowerOrEqualPriority(int priority)
	{
		// Ports are collected first and removed afterwards because each RemovePort shifts the
		// index-aligned lists. Removal may delete the link; if two or more ports came out, they
		// are passed to the port linker to form their own link.
		List<ScpEntityLinkPort> priorityTooLowPorts = new List<ScpEntityLinkPort>();
		for (int i = 0; i < _linkedWorldPointPriorities.Count; i++)
		{
			if (_linkedWorldPointPriorities[i] <= priority)
			{
				priorityTooLowPorts.Add(GetPorts()[i]);
			}
		}
		foreach (ScpEntityLinkPort priorityTooLowPort in priorityTooLowPorts)
		{
			RemovePort(priorityTooLowPort);
		}
		if (priorityTooLowPorts.Count > 1)
		{
			ScpPortLinkerManager.TryLinkingPorts(priorityTooLowPorts);
		}
	}

	public override bool CleanDependencies(IScpEntity sourceEntity)
	{
		base.CleanDependencies(sourceEntity);
		if (!(sourceEntity is ScpWorldPoint scpWorldPoint))
		{
			return false;
		}
		// A master point leaves the link unchanged. Otherwise, with priorities [1, 0, 0] and a
		// priority-0 point cleaned, both priority-0 points are removed and relinked, and the link
		// deletes itself once one point is left.
		if (IsLinkedWorldPointMaster(scpWorldPoint))
		{
			return false;
		}
		int priority = GetLinkedWorldPointPriority(scpWorldPoint);
		RemoveAllPortsWithLowerOrEqualPriority(priority);
		return true;
	}

	public override void OnStartModification(IScpEntity sourceEntity)
	{
		base.OnStartModification(sourceEntity);
	}

	public override void OnUpdateModification(IScpEntity sourceEntity)
	{
		base.OnUpdateModification(sourceEntity);
		UpdateWPPositionsFrom(sourceEntity);
	}

	public override void OnEndModification(IScpEntity sourceEntity)
	{
		base.OnEndModification(sourceEntity);
		UpdateWPPositionsFrom(sourceEntity);
	}

	public override void OnInstantModification(IScpEntity sourceEntity)
	{
		base.OnInstantModification(sourceEntity);
		UpdateWPPositionsFrom(sourceEntity);
	}
}
