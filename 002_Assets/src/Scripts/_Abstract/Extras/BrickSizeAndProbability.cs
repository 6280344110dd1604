/*
 * Pairs a filling brick with its 2D size and a float probability weight.
 */
using UnityEngine;

public struct BrickSizeAndProbability
{
    public SurfaceFillingBrick brick;
    public Vector2 size;
    public float probability;
}
