/*
 * Snaps a position to the real position of the grid cell that contains it, fetching or creating
 * the grid by name on each call.
 */
using UnityEngine;

public class ScpGridSnapHandler : ScpSnapHandler
{
	private string _gridName;

	public string GetGridName()
	{
		return _gridName;
	}

	public ScpGridSnapHandler(string gridName)
	{
		_gridName = gridName;
	}

	public override bool TrySnapping(Vector3 positionFrom, float snapDistance, out float distFromOriginalPos, out Vector3 snappedPosition)
	{
		ScpGrid grid = ScpGridManager.GetOrCreateGrid(_gridName);
		if (grid == null)
		{
			snappedPosition = positionFrom;
			distFromOriginalPos = 0f;
			return false;
		}
		Vector3Int cellCoords = grid.GetCellGridCoordinates(positionFrom);
		snappedPosition = grid.GetCellRealPosition(cellCoords);
		distFromOriginalPos = Vector3.Distance(positionFrom, snappedPosition);
		// The snap succeeds only when strictly closer than snapDistance. On a miss,
		// snappedPosition still holds the cell position, so callers must check the return value.
		if (distFromOriginalPos < snapDistance)
		{
			return true;
		}
		return false;
	}
}
