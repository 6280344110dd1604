/*
 * Builds a stair entity from a ScpStairFactoryParams by overriding hooks of the generic entity
 * factory. In SetupEntityProperties the main segment goes onto the new entity first, then the base
 * properties, then the alignment, width, step height, thickness, seed and preset.
 */
using UnityEngine;

public class ScpStairFactory : ScpMBEntityFactory<ScpStair, ScpStairFactoryParams, ScpStairKeyInfos>
{
  public ScpStairFactory(ScpStairFactoryParams factoryParams)
    : base(factoryParams)
  {
  }

  /// <summary>
  /// Adds no checks of its own, so stair params are accepted whenever the base accepts them.
  /// </summary>
  protected override bool AreFactoryParamsValid()
  {
    if (!base.AreFactoryParamsValid())
      return false;
    return true;
  }

  protected override void SetupEntityProperties()
  {
    // The segment is assigned before the base setup runs, so the base step already sees the
    // requested segment; keep this order.
    this.createdEntity.SetMainSegment(this.factoryParams.GetMainSegment());
    base.SetupEntityProperties();
    this.createdEntity.SetAlignmentMode(this.factoryParams.GetAlignmentMode(), true);
    this.createdEntity.SetStairWidth(this.factoryParams.GetWidth(), true, true);
    this.createdEntity.SetOverridenStepHeight(this.factoryParams.GetOverridenStepHeight(), true);
    this.createdEntity.SetOverrideStairThickness(this.factoryParams.GetOverrideStairThickness(), true);
    this.createdEntity.SetGenerationSeed(this.factoryParams.GetGenerationSeed());
    this.createdEntity.SetStairPreset(this.factoryParams.GetStairPreset(), true);
  }

  /// <summary>
  /// Only delegates, so cleanup is the same as the base factory's.
  /// </summary>
  protected override void CleanExistingEntity() => base.CleanExistingEntity();
}
