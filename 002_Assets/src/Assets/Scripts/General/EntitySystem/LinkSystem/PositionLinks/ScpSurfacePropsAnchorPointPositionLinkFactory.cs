/// <summary>
/// Parameter and factory types for props-anchor links. They add no values of their own and reuse
/// the generic surface-point factory, which copies the horizontal and vertical percentages onto the
/// link.
/// </summary>
[System.Serializable]
public class ScpSurfacePropsAnchorPointPositionLinkFactoryParams : ScpSurfaceWorldPointPositionLinkFactoryParams<ScpSurfacePropsAnchorPointPositionLink>
{
	public ScpSurfacePropsAnchorPointPositionLinkFactoryParams()
	{
	}

	public override void AssertCompareToEntity(ScpSurfacePropsAnchorPointPositionLink entity)
	{
		base.AssertCompareToEntity(entity);
	}
}

public class ScpSurfacePropsAnchorPointPositionLinkFactory : ScpSurfaceWorldPointPositionLinkFactory<ScpSurfacePropsAnchorPointPositionLink, ScpSurfacePropsAnchorPointPositionLinkFactoryParams>
{
	public ScpSurfacePropsAnchorPointPositionLinkFactory(ScpSurfacePropsAnchorPointPositionLinkFactoryParams factoryParams) : base(factoryParams)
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

	/// <summary>
	/// The generic surface factory leaves instance creation to concrete factories, so this method
	/// supplies the props-anchor link type.
	/// </summary>
	protected override ScpSurfacePropsAnchorPointPositionLink CreateEntityInstance()
	{
		return new ScpSurfacePropsAnchorPointPositionLink();
	}

	protected override void SetupEntityProperties()
	{
		base.SetupEntityProperties();
	}

	protected override void CleanExistingEntity()
	{
		base.CleanExistingEntity();
	}
}
