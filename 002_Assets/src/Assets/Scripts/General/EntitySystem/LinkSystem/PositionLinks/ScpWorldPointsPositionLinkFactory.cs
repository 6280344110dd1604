/*
 * Parameters and factory for links that move several world points together. The params carry an
 * offsets flag and one priority per port, and the factory hands both to the new link before the
 * shared setup.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScpWorldPointsPositionLinkFactoryParams : ScpEntityLink2FactoryParams<ScpWorldPointsPositionLink2>
{
	public bool allowOffsets { private get; set; }

	public List<int> linkedWorldPointPriorities { private get; set; } = new List<int>();


	/// <summary>
	/// Creates the list when it is null and pads it with priority 0 up to the port count, e.g. 3
	/// ports with [1] gives [1, 0, 0]. The same list object is returned, and the factory stores it
	/// on the link, so later edits made through the link show up here too.
	/// </summary>
	public List<int> GetLinkedWorldPointPriorities()
	{
		if (linkedWorldPointPriorities == null)
		{
			linkedWorldPointPriorities = new List<int>();
		}
		while (linkedWorldPointPriorities.Count < GetPorts().Count)
		{
			linkedWorldPointPriorities.Add(0);
		}
		return linkedWorldPointPriorities;
	}

	public bool GetAllowOffsets()
	{
		return allowOffsets;
	}

	public ScpWorldPointsPositionLinkFactoryParams()
	{
	}

	public override void AssertCompareToEntity(ScpWorldPointsPositionLink2 entity)
	{
		base.AssertCompareToEntity(entity);
	}
}

public class ScpWorldPointsPositionLinkFactory : ScpEntityLink2Factory<ScpWorldPointsPositionLink2, ScpWorldPointsPositionLinkFactoryParams>
{
	public ScpWorldPointsPositionLinkFactory(ScpWorldPointsPositionLinkFactoryParams factoryParams) : base(factoryParams)
	{
	}

	protected override bool AreFactoryParamsValid()
	{
		if (!base.AreFactoryParamsValid())
		{
			return false;
		}
		return true;
	}

	protected override ScpWorldPointsPositionLink2 CreateEntityInstance()
	{
		return new ScpWorldPointsPositionLink2();
	}

	protected override void SetupEntityProperties()
	{
		createdEntity.SetLinkedWorldPointPriorities(factoryParams.GetLinkedWorldPointPriorities());
		createdEntity.SetAllowOffsets(factoryParams.GetAllowOffsets());
		base.SetupEntityProperties();
	}

	protected override void CleanExistingEntity()
	{
		base.CleanExistingEntity();
	}
}
