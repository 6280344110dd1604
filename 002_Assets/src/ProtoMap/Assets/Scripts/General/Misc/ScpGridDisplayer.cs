/*
 * Keeps a static list of live displayers, filled in Awake and emptied in OnDestroy, so that
 * UpdateAllGridsDisplayers can move each one to the origin of its named grid, raised by
 * ScpLevelManager.GRID_CLIPPING_OFFSET along world up.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScpGridDisplayer : MonoBehaviour
{
    [SerializeField] private string gridName = "Global";

    private static List<ScpGridDisplayer> gridDisplayers = new List<ScpGridDisplayer>();

    private static void RegisterGridDisplayer(ScpGridDisplayer gridDisplayer)
    {
        if (!gridDisplayers.Contains(gridDisplayer))
        {
            gridDisplayers.Add(gridDisplayer);
        }
    }
    
    private static void UnregisterGridDisplayer(ScpGridDisplayer gridDisplayer)
    {
        if (gridDisplayers.Contains(gridDisplayer))
        {
            gridDisplayers.Remove(gridDisplayer);
        }
    }

    public static void UpdateAllGridsDisplayers()
    {
        foreach (ScpGridDisplayer gridDisplayer in gridDisplayers)
        {
            // Unity's null check also skips displayers that were destroyed but are still in the
            // list.
            if (gridDisplayer != null && gridDisplayer.gameObject != null)
            {
                gridDisplayer.UpdateGrid();
            }
        }
    }

    protected void Awake()
    {
        RegisterGridDisplayer(this);
    }
    
    protected void OnDestroy()
    {
        UnregisterGridDisplayer(this);
    }

    public void UpdateGrid()
    {
        ScpGrid grid = ScpGridManager.GetOrCreateGrid(gridName);
        // Without a grid the position stays unchanged.
        if(grid == null)
            return;

        transform.position = grid.GetOrigin() + Vector3.up * ScpLevelManager.GRID_CLIPPING_OFFSET;
    }
}
