/*
 * Snaps a position onto a segment obtained through a delegate, so the segment is looked up again
 * on every call.
 */
using UnityEngine;

public class ScpSegmentSnapHandler : ScpSnapHandler
{
	public delegate Scp3DSegment GetSegmentDelegate();

	public GetSegmentDelegate GetSnapSegment;

	public ScpSegmentSnapHandler(GetSegmentDelegate getSnapSegment)
	{
		GetSnapSegment = getSnapSegment;
	}

	public override bool TrySnapping(Vector3 positionFrom, float snapDistance, out float distFromOriginalPos, out Vector3 snappedPosition)
	{
		Scp3DSegment segment = GetSnapSegment();
		if (segment == null)
		{
			snappedPosition = positionFrom;
			distFromOriginalPos = 0f;
			return false;
		}
		ScpProfiler.StartMeasurement("segment snap handler");
		Vector3 segmentPointAWorldPosition = segment.GetPointAWorldPosition();
		Vector3 segmentPointBWorldPosition = segment.GetPointBWorldPosition();
		// For example, with a segment from (0,0,0) to (10,0,0) and a position of (4,1,0), the
		// nearest point is (4,0,0) at distance 1, which snaps when snapDistance is 1 or more
		// because the boundary counts.
		Vector3 nearestPointOnSegment = GeometryHelper.NearestPointOnFiniteLine(segmentPointAWorldPosition, segmentPointBWorldPosition, positionFrom);
		// Yellow debug lines show the segment and the snap offset in the scene view.
		Debug.DrawLine(segmentPointAWorldPosition, segmentPointBWorldPosition, Color.yellow);
		Debug.DrawLine(nearestPointOnSegment, positionFrom, Color.yellow);
		distFromOriginalPos = Vector3.Distance(positionFrom, nearestPointOnSegment);
		if (distFromOriginalPos <= snapDistance)
		{
			snappedPosition = nearestPointOnSegment;
			// Each return path ends the profiler measurement started above.
			ScpProfiler.EndCurrentMeasurement();
			return true;
		}
		snappedPosition = positionFrom;
		ScpProfiler.EndCurrentMeasurement();
		return false;
	}
}
