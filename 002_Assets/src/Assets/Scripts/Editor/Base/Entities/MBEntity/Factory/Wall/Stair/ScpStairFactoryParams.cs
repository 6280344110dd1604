/*
 * Holds the serializable settings for creating a stair. The field initializers give the defaults,
 * and -1 marks an unset step height, thickness or seed. The parameterless constructor turns on
 * registration, link ports and tool owner override. The other constructor fills every value from
 * stored key infos and an optional existing stair. The factory reads the values back through the
 * Get methods.
 */
using System;
using EntityFactoryTypes;
using StairTypes;
using UnityEngine;
using WallTypes;

[Serializable]
public class ScpStairFactoryParams : ScpMBEntityFactoryParams<ScpStair, ScpStairKeyInfos>
{
  /// <summary>
  /// Setters are public but getters are private, so outside code writes these values and reads them
  /// only through the Get methods.
  /// </summary>
  public ScpOptional3DSegment mainSegment { private get; set; } = new ScpOptional3DSegment();

  public float width { private get; set; } = 2f;

  /// <summary>
  /// At -1 there is no override: AssertCompareToEntity treats only values above -1 as an override.
  /// </summary>
  public float overridenStepHeight { private get; set; } = -1f;

  public float overrideStairThickness { private get; set; } = -1f;

  public ScpStairPreset stairPreset { private get; set; }

  public int generationSeed { private get; set; } = -1;

  public EStairSegmentAlignmentMode alignmentMode { private get; set; }

  public ScpStairFactoryParams()
  {
    this.shouldRegisterEntity = true;
    this.shouldCreateEntityLinkPorts = true;
    this.allowToolOwnerOverride = true;
  }

  public ScpStairFactoryParams(ScpStairKeyInfos keyInfos, ScpStair existingStair)
    : base(keyInfos, existingStair)
  {
    this.allowToolOwnerOverride = true;
    // With no existing stair, a null segment is handed to the optional segment alongside its key
    // infos.
    Scp3DSegment segment = existingStair != null ? existingStair.GetMainSegment() : null;
    this.mainSegment = new ScpOptional3DSegment(keyInfos.GetMainSegmentKeyInfos(), segment);
    this.width = keyInfos.GetWidth();
    this.overridenStepHeight = keyInfos.GetStepHeight();
    this.overrideStairThickness = keyInfos.GetStairThickness();
    this.generationSeed = keyInfos.GetGenerationSeed();
    this.alignmentMode = keyInfos.GetAlignmentMode();
    // The preset is resolved by ID from the preset library; the as cast gives null if the element
    // found is not a ScpStairPreset.
    this.stairPreset = ScpLibManager.GetLibOfType<ScpStairPresetLib>().GetLibElementByID(keyInfos.GetStairPresetID()) as ScpStairPreset;
  }

  public Scp3DSegment GetMainSegment() => this.mainSegment.segment;

  public float GetWidth() => this.width;

  public float GetOverridenStepHeight() => this.overridenStepHeight;

  public float GetOverrideStairThickness() => this.overrideStairThickness;

  public int GetGenerationSeed() => this.generationSeed;

  public ScpStairPreset GetStairPreset() => this.stairPreset;

  public EStairSegmentAlignmentMode GetAlignmentMode() => this.alignmentMode;

  public override void AssertCompareToEntity(ScpStair entity)
  {
    base.AssertCompareToEntity(entity);
    // For example, 0.25 is used as is, while -1 falls back to the preset's default step height, or
    // to null when there is no preset.
    float? stairHeight = !(this.GetOverridenStepHeight() > -1f) ? this.GetStairPreset()?.GetDefaultStepHeight() : new float?(this.GetOverridenStepHeight());
    int seed = this.GetGenerationSeed();
  }
}
