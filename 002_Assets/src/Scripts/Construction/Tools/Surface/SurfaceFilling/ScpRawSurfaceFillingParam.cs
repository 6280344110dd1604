using UnityEngine;

/**
 * <summary>Manages the default parameters for a raw type of surface filling.</summary>
 */
[System.Serializable]
public class ScpRawSurfaceFillingParam : ScpSurfaceFillingParam
{
	/**
	 * <summary>The id of the texture to fill the surface with.</summary>
	 */
	[SerializeField]
	private int textureID;

	/**
	 * <summary>Gets the type of tile filling.</summary>
	 */
	public override ESurfaceFillingType GetSurfaceFillingType() { return ESurfaceFillingType.RAW; }

	/**
	 * <summary>Gets the surface part to fill from the parent surface.</summary>
	 * <param name="surfaceFrom">The parent surface to get the surface to fill from.</param>
	 * <returns>The surface to fill.</returns>
	 */
	public override ScpSurface GetSurfaceToFillFromOriginSurface(ScpSurface surfaceFrom)
	{
		// Returns the same instance, not a copy, so changes made to the result also affect the
		// parent surface.
		return surfaceFrom;
	}

	/**
	 * <summary>Gets the texture id.</summary>
	 */
	public int GetTextureID() { return textureID; }

	/**
	 * <summary>Sets the id of the texture to fill the surface with.</summary>
	 * <param name="newTextureID">The texture id.</param>
	 */
	public void SetTextureID(int newTextureID) { textureID = newTextureID; }

	/// <summary>
	/// Leaves textureID at the int default, 0.
	/// </summary>
	public ScpRawSurfaceFillingParam() { }
	public ScpRawSurfaceFillingParam(string name, int textureID) : base(name) { this.textureID = textureID; }
}
