/*
 * Describes one brick kind for filling a surface. It holds a texture ID, a size range in tiles, a
 * ratio flag, rotation settings, a probability and a same-size repulsion factor, together with the
 * mirror flags it inherits. It also picks a random vertex rotation in fixed angle steps, swaps its
 * size axes, and makes a field-by-field copy of itself.
 */
using System;
using UnityEngine;
using Habrador_Computational_Geometry;
using Patterns;

#region "Helper Classes"
[Serializable]
public class SurfaceFillingBrick : ScpGeneralSurfaceFillingBrick
{
	/* - Attributes
	*/
	[SerializeField]
	private int textureID;

	[SerializeField]
	private Vector2 minSizeInTiles;

	[SerializeField]
	private Vector2 maxSizeInTiles;

	[SerializeField]
	private bool shouldPreserveRatio;

	/* - Advanced Filling Logic
	*/
	[SerializeField]
	protected bool canBeRotated;

	[SerializeField]
	protected float verticesRotationStepAllowed;

	/// <summary>
	/// The field starts at 1, but the parameterless constructor overrides it to 100. Only the
	/// parameterized constructor keeps 1.
	/// </summary>
	[SerializeField]
	private float probability = 1f;

	[SerializeField]
	private float repulseSameSizeFactor = 100f;

	/* - Getters and Setters
	*/
	public int GetTextureID() { return textureID; }
	public void SetTextureID(int newTextureID) { textureID = newTextureID; }
	public Vector2 GetMinSizeInTiles() { return minSizeInTiles; }
	public void SetMinSizeInTiles(Vector2 newMinSizeInTiles) { minSizeInTiles = newMinSizeInTiles; }
	public Vector2 GetMaxSizeInTiles() { return maxSizeInTiles; }
	public void SetMaxSizeInTiles(Vector2 newMaxSizeInTiles) { maxSizeInTiles = newMaxSizeInTiles; }
	public bool GetShouldPreserveRatio() { return shouldPreserveRatio; }
	public void SetShouldPreserveRatio(bool newShouldPreserveRatio) { shouldPreserveRatio = newShouldPreserveRatio; }
	public float GetProbability() { return probability; }
	public void SetProbability(float newProbability) { probability = newProbability; }
	public float GetRepulseSameSizeFactor() { return repulseSameSizeFactor; }
	public void SetRepulseSameSizeFactor(float newRepulseSameSizeFactor) { repulseSameSizeFactor = newRepulseSameSizeFactor; }
	public bool GetCanBeRotated() { return canBeRotated; }
	public void SetCanBeRotated(bool newCanBeRotated) { canBeRotated = newCanBeRotated; }
	public float GetVerticesRotationStepAllowed() { return verticesRotationStepAllowed; }
	public void SetVerticesRotationStepAllowed(float newVerticesRotationStepAllowed) { verticesRotationStepAllowed = newVerticesRotationStepAllowed; }

	/* - General methods
	*/
	public SurfaceFillingBrick(int textureID, Vector2 baseSize, Vector2 minSizeInTiles, Vector2 maxSizeInTiles, bool shouldPreserveRatio, bool canBeRotated)
	{
		this.textureID = textureID;
		this.minSizeInTiles = minSizeInTiles;
		this.maxSizeInTiles = maxSizeInTiles;
		this.shouldPreserveRatio = shouldPreserveRatio;
		this.canBeRotated = canBeRotated;
	}

	/// <summary>
	/// This is the constructor used by Clone, so each field it sets is overwritten there by the
	/// copied values.
	/// </summary>
	public SurfaceFillingBrick()
	{
		textureID = -1;
		minSizeInTiles = Vector2.one;
		maxSizeInTiles = Vector2.one;
		shouldPreserveRatio = true;
		canBeRotated = false;
		probability = 100f;
		repulseSameSizeFactor = 100f;
		verticesRotationStepAllowed = 0f;
		allowMirrorX = true;
		allowMirrorY = true;
	}

	public float GetRandomVerticesRotation()
	{
		// A zero step means no rotation. The early return also keeps 360 / 0 out of the step
		// count.
		if (verticesRotationStepAllowed == 0f)
		{
			return 0f;
		}

		// Truncating to an int drops a partial last step. A step of 90 gives 4 steps and angles 0,
		// 90, 180 or 270. A step of 100 gives (int)3.6 = 3 steps and angles 0, 100 or 200.
		int stepAllowedCount = (int)(360f / verticesRotationStepAllowed);

		// The integer Random.Range excludes stepAllowedCount, so 360 itself is never returned.
		return UnityEngine.Random.Range(0, stepAllowedCount) * verticesRotationStepAllowed;
	}

	/// <summary>
	/// Swaps the width and height of both bounds, so a minimum of (1, 2) becomes (2, 1). It does
	/// not check or change canBeRotated.
	/// </summary>
	public void Rotate()
	{
		minSizeInTiles = new Vector2(minSizeInTiles.y, minSizeInTiles.x);
		maxSizeInTiles = new Vector2(maxSizeInTiles.y, maxSizeInTiles.x);
	}

	/// <summary>
	/// Vector2 is a struct, so the size bounds are copied by value, and changing the clone, for
	/// example with Rotate, leaves this brick unchanged.
	/// </summary>
	public SurfaceFillingBrick Clone()
	{
		return new SurfaceFillingBrick()
		{
			textureID = this.textureID,
			minSizeInTiles = this.minSizeInTiles,
			maxSizeInTiles = this.maxSizeInTiles,
			shouldPreserveRatio = this.shouldPreserveRatio,
			canBeRotated = this.canBeRotated,
			probability = this.probability,
			repulseSameSizeFactor = this.repulseSameSizeFactor,
			verticesRotationStepAllowed = this.verticesRotationStepAllowed,
			allowMirrorX = this.allowMirrorX,
			allowMirrorY = this.allowMirrorY,
		};
	}
}
#endregion
