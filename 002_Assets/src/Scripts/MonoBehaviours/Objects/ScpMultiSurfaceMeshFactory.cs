/*
 * Carries a generation seed from the key infos into the factory parameters, and the factory writes
 * it onto the created entity during property setup. Parameters built with the empty constructor
 * keep the seed at -1 until it is set. The property has a private getter, so outside code reads
 * the seed only through the virtual GetGenerationSeed, which subclasses can override. Validation
 * and cleaning add nothing and defer to the base factory.
 */
using System;
using UnityEngine;
using System.Collections.Concurrent;
using Habrador_Computational_Geometry;
using Michsky.UI.ModernUIPack;
using Patterns;


#region "Factory Declarations"
[Serializable]
public class ScpMultiSurfaceMeshFactoryParams<TEntityType, TKeyInfosType> : ScpMBEntityFactoryParams<TEntityType, TKeyInfosType>
	where TEntityType : ScpMultiSurfaceMesh
	where TKeyInfosType : ScpMultiSurfaceMeshKeyInfos
{
	/// <summary>
	/// Stays -1 unless it is assigned directly or copied from key infos by the second constructor.
	/// </summary>
	public int generationSeed { private get; set; } = -1;

	public virtual int GetGenerationSeed() { return generationSeed; }

	public ScpMultiSurfaceMeshFactoryParams() : base() {}

	public ScpMultiSurfaceMeshFactoryParams(TKeyInfosType keyInfos, TEntityType existingEntity) : base(keyInfos, existingEntity)
	{
		// Runs after the base constructor, so the seed comes from keyInfos even when an existing
		// entity is also given.
		generationSeed = keyInfos.GetGenerationSeed();
	}

	public override void AssertCompareToEntity(TEntityType entity)
	{
		base.AssertCompareToEntity(entity);

		GetGenerationSeed();
	}
}

public class ScpMultiSurfaceMeshFactory<TEntityType, TFactoryParamsType, TEntityKeyInfosType> : ScpMBEntityFactory<TEntityType, TFactoryParamsType, TEntityKeyInfosType>
	where TEntityType : ScpMultiSurfaceMesh
	where TFactoryParamsType : ScpMultiSurfaceMeshFactoryParams<TEntityType, TEntityKeyInfosType>
	where TEntityKeyInfosType : ScpMultiSurfaceMeshKeyInfos
{
	public ScpMultiSurfaceMeshFactory(TFactoryParamsType factoryParams) : base(factoryParams)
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
		base.SetupEntityProperties();

		// The seed is read through the virtual getter, so a params subclass that overrides
		// GetGenerationSeed changes the seed the entity receives.
		createdEntity.SetGenerationSeed(factoryParams.GetGenerationSeed());
	}

	protected override void CleanExistingEntity()
	{
		base.CleanExistingEntity();
	}
}

#endregion
