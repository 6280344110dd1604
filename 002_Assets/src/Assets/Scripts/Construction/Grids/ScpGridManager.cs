/*
 * Process-wide registry of grids keyed by name, held in a static dictionary, which can also build
 * global grids from the name alone. GetOrCreateGrid returns a registered grid. For an unknown name
 * it creates one only if the name contains "Global", and otherwise returns null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ScpGridManager
{
    private static Dictionary<string, ScpGrid> grids = new Dictionary<string, ScpGrid>();

    public static List<ScpGrid> GetGrids()
    {
        // Returns a new list, but the grids in it are the registered instances.
        return grids.Values.ToList();
    }

    public static ScpGrid GetGrid(string gridName)
    {
        if (!grids.ContainsKey(gridName))
        {
            return null;
        }
        else
        {
            return grids[gridName];
        }
    }

    public static void AddGrid(ScpGrid newGrid)
    {
        // A grid whose name is already registered is ignored, and the first one stays.
        if (!grids.ContainsKey(newGrid.GetGridName()))
        {
            grids.Add(newGrid.GetGridName(), newGrid);
        }
    }

    public static ScpGrid GetOrCreateGrid(string gridName)
    {
        ScpGrid grid = GetGrid(gridName);

        if (grid != null)
        {
            return grid;
        }

        if (gridName.Contains("Global"))
        {
            grid = CreateGlobalGrid(gridName);
        }

        return grid;
    }

    public static ScpGrid CreateGlobalGrid(string gridName)
    {
        Vector3 cellSize;
        // Names containing "Small" get half-unit cells, and others get one-unit cells.
        if (gridName.Contains("Small"))
        {
            cellSize = 0.5f * Vector3.one;
        }
        else
        {
            cellSize = Vector3.one;
        }

        ScpWorldPoint origin = ScpWorldPoint.CreateWorld(Vector3.zero);
        // Global grids sit at the world origin on the X-Z plane, with no Y axis.
        ScpGrid grid = ScpGrid.Create(gridName, origin, Vector3.right, Vector3.zero, Vector3.forward, cellSize);

        AddGrid(grid);

        return grid;
    }
}
