/// <summary>
/// Displays the list of Simple Column Presets in the library.
/// </summary>
public class ScpSimpleColumnPresetLibDisplayer : ScpLibDisplayer
{

  #region Getters & Setters
  /// <summary>
  /// Looked up on each call and never cached.
  /// </summary>
  protected override ScpLib GetLib()
  {
    return ScpLibManager.GetLibOfType<ScpSimpleColumnPresetLib>();
  }
  #endregion
}
