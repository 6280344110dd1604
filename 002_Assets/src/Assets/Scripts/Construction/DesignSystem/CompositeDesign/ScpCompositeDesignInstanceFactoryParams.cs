using System;
using UnityEngine;

/// <summary>
/// Inputs for ScpCompositeDesignInstanceFactory, filled with object initializers, so the setters
/// are public and the getters private.
/// </summary>
[Serializable]
public class ScpCompositeDesignInstanceFactoryParams : ScpMBEntityFactoryParams<ScpCompositeDesignInstance, ScpCompositeDesignKeyInfos>
{
	// use optional value for composite design key infos (be careful, if the value is not check if it's in fact null, it WON'T throw the common exception)
	// it's the same as assigning null, but assigning null WILL throw the common exception
	public ScpOptionalCompositeDesignKeyInfos optionalCompositeDesign { private get; set; } = new ();
	/// <summary>
	/// With the default wrapper, this returns whatever an empty optional holds, without throwing.
	/// </summary>
	public ScpCompositeDesignKeyInfos GetCompositeDesign() { return optionalCompositeDesign.GetCompositeDesignKeyInfos(); }
	
	// default local size
	public Vector3 defaultLocalSize { private get; set; } = Vector3.one;
	public Vector3 GetDefaultLocalSize() { return defaultLocalSize; }
	
	// generation seed
	public int generationSeed { private get; set; } = -1;
	/// <summary>
	/// -1 is the value that ScpCompositeDesignInstance.SetGenerationSeed replaces with a random
	/// seed.
	/// </summary>
	public int GetGenerationSeed() { return generationSeed; }
	
	// --- checks ---
	public override void AssertCompareToEntity(ScpCompositeDesignInstance entity)
	{
		base.AssertCompareToEntity(entity);
		
		// generation seed
		GetGenerationSeed();
	}
}
