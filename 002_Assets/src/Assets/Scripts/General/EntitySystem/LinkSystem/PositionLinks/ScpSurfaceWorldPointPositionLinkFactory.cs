/*
 * Generic parameters and factory for surface-to-world-point links. The params hold horizontal and
 * vertical percentages, both 0.5 unless set, and the factory copies them onto the created link
 * before the shared link setup. Concrete factories for link subtypes supply the entity instance
 * themselves.
 */
using UnityEngine;

[System.Serializable]
public class ScpSurfaceWorldPointPositionLinkFactoryParams<TLinkType> : ScpEntityLink2FactoryParams<TLinkType> where TLinkType : ScpSurfaceWorldPointPositionLink
{
	public float horizontalPercentage { private get; set; } = 0.5f;

	public float verticalPercentage { private get; set; } = 0.5f;


	public float GetHorizontalPercentage()
	{
		return horizontalPercentage;
	}

	public float GetVerticalPercentage()
	{
		return verticalPercentage;
	}

	public ScpSurfaceWorldPointPositionLinkFactoryParams()
	{
	}

	public override void AssertCompareToEntity(TLinkType entity)
	{
		base.AssertCompareToEntity(entity);
	}
}

/// <summary>
/// The type constraints let the props-anchor link reuse this factory with its own params type.
/// </summary>
public class ScpSurfaceWorldPointPositionLinkFactory<TLinkType, TFactoryParamsType> : ScpEntityLink2Factory<TLinkType, TFactoryParamsType> where TLinkType : ScpSurfaceWorldPointPositionLink where TFactoryParamsType : ScpSurfaceWorldPointPositionLinkFactoryParams<TLinkType>
{
	public ScpSurfaceWorldPointPositionLinkFactory(TFactoryParamsType factoryParams) : base(factoryParams)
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

	protected override void SetupEntityProperties()
	{
		// Both percentages are written before base.SetupEntityProperties runs.
		createdEntity.SetHorizontalPercentage(factoryParams.GetHorizontalPercentage());
		createdEntity.SetVerticalPercentage(factoryParams.GetVerticalPercentage());
		base.SetupEntityProperties();
	}

	protected override void CleanExistingEntity()
	{
		base.CleanExistingEntity();
	}
}
