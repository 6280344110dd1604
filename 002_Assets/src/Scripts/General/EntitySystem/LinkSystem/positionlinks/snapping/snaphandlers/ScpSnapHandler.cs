/*
 * Base snap handler that never snaps: it returns the input position, a distance of zero and false.
 */
using UnityEngine;

public class ScpSnapHandler
{
	public virtual bool TrySnapping(Vector3 positionFrom, float snapDistance, out float distFromOriginalPos, out Vector3 snappedPosition)
	{
		snappedPosition = positionFrom;
		distFromOriginalPos = 0f;
		return false;
	}
}
