/*
 * Indexes entities in a uniform grid of cubic cells so nearby entities can be found without
 * scanning them all. Each entity has one entry that stores an inclusive min/max cell range. A
 * point occupies a single cell, and a volume occupies every cell between the cells of its center
 * minus and plus half its size. An update compares the old and new ranges and only adds or removes
 * the cells that differ. Queries collect entities from the grid cells around a position, and _grid
 * and _objectEntries must stay consistent with each entry's stored range.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScpSpatialPartition
{
    /// <summary>
    /// Edge length of one cell in world units. GetCell divides positions by it.
    /// </summary>
    private float _cellSize;
    /// <summary>
    /// Holds only non-empty cells, because RemoveFromGrid deletes a cell's set once it becomes
    /// empty.
    /// </summary>
    private Dictionary<Vector3Int, HashSet<ScpSpatialPartitionEntry>> _grid;
    /// <summary>
    /// One entry per entity. It is used to find the previous cell range when an entity moves or is
    /// removed.
    /// </summary>
    private Dictionary<object, ScpSpatialPartitionEntry> _objectEntries;

    public ScpSpatialPartition(float cellSize)
    {
        _cellSize = cellSize;
        _grid = new Dictionary<Vector3Int, HashSet<ScpSpatialPartitionEntry>>();
        _objectEntries = new Dictionary<object, ScpSpatialPartitionEntry>();
    }

    public void InsertOrUpdateEntity(Vector3 position, Vector3 size, IScpEntity entity)
    {
        // Only an exactly zero size takes the point path; any non-zero size, however small, is
        // treated as a volume.
        if (size == Vector3.zero) {
            InsertOrUpdatePoint(position, entity);
        } else {
            InsertOrUpdateVolume(position, size, entity);
        }
    }

    private void InsertOrUpdatePoint(Vector3 position, IScpEntity entity)
    {
        Vector3Int cell = GetCell(position);
        if (_objectEntries.TryGetValue(entity, out ScpSpatialPartitionEntry entry))
        {
            // Already exists and cell didn't change
            if (entry.GetMinCell() == cell && entry.GetMaxCell() == cell)
            {
                return;
            }
            // The old range is cleared cell by cell because it may span many cells if the entity
            // was last inserted as a volume.
            for (int z = entry.GetMinCell().z; z <= entry.GetMaxCell().z; z++)
            {
                for (int y = entry.GetMinCell().y; y <= entry.GetMaxCell().y; y++)
                {
                    for (int x = entry.GetMinCell().x; x <= entry.GetMaxCell().x; x++)
                    {
                        RemoveFromGrid(new Vector3Int(x, y, z), entry);
                    }
                }
            }
        }
        else
        {
            // We need to create the entry if it doesn't exist
            entry = new ScpSpatialPartitionEntry(this, entity);
            _objectEntries[entity] = entry;
        }

        AddToGrid(cell, entry);

        entry.SetMinCell(cell);
        entry.SetMaxCell(cell);
    }

    private void InsertOrUpdateVolume(Vector3 position, Vector3 size, IScpEntity entity)
    {
        _objectEntries.TryGetValue(entity, out ScpSpatialPartitionEntry entry);

        // Create the entry if it doesn't exist
        if (entry == null)
        {
            InsertVolumeEntity(position, size, entity);
            return;
        }

        // Example: with cellSize 1, position (2.5, 0, 0) and size (2, 0, 0), x runs from 1.5 to
        // 3.5, giving inclusive cells 1 to 3 on x and cell 0 on y and z.
        Vector3Int newMinCell = GetCell(position - size / 2f);
        Vector3Int newMaxCell = GetCell(position + size / 2f);
        Vector3Int oldMinCell = entry.GetMinCell();
        Vector3Int oldMaxCell = entry.GetMaxCell();


        // If the cells are the same, no update is needed
        if (newMinCell == oldMinCell && newMaxCell == oldMaxCell)
        {
            return;
        }

        // The loops walk the box that bounds both ranges. Cells in both ranges are left alone,
        // cells only in the new range are added, and cells only in the old range are removed.
        Vector3Int absMinCell = Vector3Int.Min(newMinCell, oldMinCell);
        Vector3Int absMaxCell = Vector3Int.Max(newMaxCell, oldMaxCell);

        // For each cell, determine if an operation is needed
        for (int z = absMinCell.z; z <= absMaxCell.z; z++)
        {
            bool isOutsideNewZ = z.IsOutside(newMinCell.z, newMaxCell.z);
            bool isOutsideOldZ = z.IsOutside(oldMinCell.z, oldMaxCell.z);

            // A z slice lying outside both ranges holds nothing to change.
            if (isOutsideNewZ && isOutsideOldZ)
            {
                continue;
            }

            for (int y = absMinCell.y; y <= absMaxCell.y; y++)
            {
                bool isOutsideNewY = y.IsOutside(newMinCell.y, newMaxCell.y);
                bool isOutsideOldY = y.IsOutside(oldMinCell.y, oldMaxCell.y);

                bool isOutsideNewYOrZ = isOutsideNewY || isOutsideNewZ;
                bool isOutsideOldYOrZ = isOutsideOldY || isOutsideOldZ;

                // When the row is outside both ranges because of y or z, the loop jumps ahead
                // using GetSkipAmount. The inside flags passed in tell it whether the outer axis
                // lies within each range.
                if (isOutsideNewYOrZ && isOutsideOldYOrZ)
                {
                    int skipAmountY = GetSkipAmount(newMinCell.y, newMaxCell.y, !isOutsideNewZ, oldMinCell.y, oldMaxCell.y, !isOutsideOldZ, y);
                    if (skipAmountY > 0)
                    {
                        y += skipAmountY;
                    }
                    continue;
                }

                for (int x = absMinCell.x; x <= absMaxCell.x; x++)
                {
                    bool isOutsideNewX = x.IsOutside(newMinCell.x, newMaxCell.x);
                    bool isOutsideOldX = x.IsOutside(oldMinCell.x, oldMaxCell.x);

                    bool isOutsideNewXOrYOrZ = isOutsideNewX || isOutsideNewY || isOutsideNewZ;
                    bool isOutsideOldXOrYOrZ = isOutsideOldX || isOutsideOldY || isOutsideOldZ;

                    if (isOutsideNewXOrYOrZ && isOutsideOldXOrYOrZ)
                    {
                        int skipAmountX = GetSkipAmount(newMinCell.x, newMaxCell.x, !isOutsideNewYOrZ, oldMinCell.x, oldMaxCell.x, !isOutsideOldYOrZ, x);
                        if (skipAmountX > 0)
                        {
                            x += skipAmountX;
                        }
                        continue;
                    }

                    Vector3Int cell = new Vector3Int(x, y, z);

                    // Exactly one flag is true here, so the cell belongs to just one range. It is
                    // added if it is in the new range and removed if it was only in the old one.
                    if (isOutsideNewXOrYOrZ || isOutsideOldXOrYOrZ)
                    {
                        if (!isOutsideNewXOrYOrZ)
                        {
                            AddToGrid(cell, entry);
                        }
                        else
                        {
                            RemoveFromGrid(cell, entry);
                        }
                    }
                }
            }
        }

        // The new bounds are stored only after the diff, because the loops above read the old
        // bounds from the entry.
        entry.SetMinCell(newMinCell);
        entry.SetMaxCell(newMaxCell);
    }

    /// <summary>
    /// Tells if the current coordinate can be skipped, and by how many ticks
    /// </summary>
    /// <returns>The number of ticks that can be skipped, or 0 if no tick can be skipped</returns>
    private int GetSkipAmount(int min1, int max1, bool canBeInside1, int min2, int max2, bool canBeInside2, int current)
    {
        // The result is added to the loop counter before the loop's own ++, hence the trailing -1.
        // Callers reach here only when at least one flag is true. Example with both flags true and
        // ranges 1..2 and 5..7 at current 3: it returns 5 - 3 - 1 = 1, the counter becomes 4, and
        // ++ makes it 5, the start of the later range.
        if (canBeInside1 && canBeInside2)
        {
            return (min1 > min2 ? min1 - current : min2 - current) - 1;
        }
        if (canBeInside1)
        {
            // Return the distance between the current coordinate and the min if it's less than the min
            if (current < min1)
            {
                // Example: range 5..7 at current 2 returns 2, so the counter goes to 4 and then ++
                // makes it 5.
                return min1 - current - 1;
            }
            // Otherwise, skip through all the cells between the max of the first and the max of the second
            return max2 - current - 1;
        }
        if (canBeInside2)
        {
            if (current < min2)
            {
                return min2 - current - 1;
            }
            return max1 - current - 1;
        }
        throw new System.ArgumentException($"Invalid arguments: min1 = {min1}, max1 = {max1}, canBeInside1 = {canBeInside1}, min2 = {min2}, max2 = {max2}, canBeInside2 = {canBeInside2}, current = {current}");
    }

    /// <summary>
    /// Used only for entities with no existing entry, so every covered cell is added without
    /// diffing.
    /// </summary>
    private void InsertVolumeEntity(Vector3 position, Vector3 size, IScpEntity entity)
    {
        ScpSpatialPartitionEntry newEntry = new ScpSpatialPartitionEntry(this, entity);
        _objectEntries[entity] = newEntry;

        Vector3Int minCell = GetCell(position - size / 2f);
        Vector3Int maxCell = GetCell(position + size / 2f);

        for (int z = minCell.z; z <= maxCell.z; z++)
        {
            for (int y = minCell.y; y <= maxCell.y; y++)
            {
                for (int x = minCell.x; x <= maxCell.x; x++)
                {
                    Vector3Int cell = new Vector3Int(x, y, z);
                    AddToGrid(cell, newEntry);
                }
            }
        }

        newEntry.SetMinCell(minCell);
        newEntry.SetMaxCell(maxCell);
    }

    public void RemoveEntity(IScpEntity entity)
    {
        // Removing an entity that was never inserted does nothing.
        if (_objectEntries.TryGetValue(entity, out ScpSpatialPartitionEntry entry))
        {
            for (int z = entry.GetMinCell().z; z <= entry.GetMaxCell().z; z++)
            {
                for (int y = entry.GetMinCell().y; y <= entry.GetMaxCell().y; y++)
                {
                    for (int x = entry.GetMinCell().x; x <= entry.GetMaxCell().x; x++)
                    {
                        Vector3Int cell = new Vector3Int(x, y, z);
                        RemoveFromGrid(cell, entry);
                    }
                }
            }
            _objectEntries.Remove(entity);
        }
    }

    public HashSet<IScpEntity> GetEntitiesInRange(Vector3 position, float radius)
    {
        // A HashSet is used because a volume entity spanning several cells would otherwise be
        // reported more than once.
        HashSet<IScpEntity> entities = new HashSet<IScpEntity>();
        // The search covers a cube of cells, not a sphere, and results are not filtered by
        // distance. Example: radius 1.2 with cellSize 1 gives cellRadius 2, so 5×5×5 = 125 cells
        // are checked.
        int cellRadius = Mathf.CeilToInt(radius / _cellSize);

        for (int xOffset = -cellRadius; xOffset <= cellRadius; xOffset++)
        {
            for (int yOffset = -cellRadius; yOffset <= cellRadius; yOffset++)
            {
                for (int zOffset = -cellRadius; zOffset <= cellRadius; zOffset++)
                {
                    Vector3Int cell = GetCell(position) + new Vector3Int(xOffset, yOffset, zOffset);
                    if (_grid.ContainsKey(cell))
                    {
                        foreach (ScpSpatialPartitionEntry entry in _grid[cell])
                        {
                            entities.Add(entry.GetEntity());
                        }
                    }
                }
            }
        }

        return entities;
    }

    public HashSet<IScpEntity> GetEntitiesAtPosition(Vector3 position)
    {
        Vector3Int cell = GetCell(position);
        return GetEntitiesInCell(cell);
    }

    /// <summary>
    /// Returns a new set on each call, which is empty when the cell is absent from the grid.
    /// </summary>
    public HashSet<IScpEntity> GetEntitiesInCell(Vector3Int cell)
    {
        if (_grid.TryGetValue(cell, out HashSet<ScpSpatialPartitionEntry> entries))
        {
            HashSet<IScpEntity> entities = new HashSet<IScpEntity>();
            foreach (ScpSpatialPartitionEntry entry in entries)
            {
                entities.Add(entry.GetEntity());
            }
            return entities;
        }
        return new HashSet<IScpEntity>();
    }

    public Vector3Int GetCell(Vector3 position)
    {
        // Flooring sends negative coordinates to the lower cell. Example: with cellSize 2, x =
        // -0.5 maps to cell -1 and x = 3.9 maps to cell 1.
        return new Vector3Int(Mathf.FloorToInt(position.x / _cellSize), Mathf.FloorToInt(position.y / _cellSize), Mathf.FloorToInt(position.z / _cellSize));
    }

    private void AddToGrid(Vector3Int cell, ScpSpatialPartitionEntry entry)
    {
        // A cell's set is created lazily on the first add.
        if (!_grid.ContainsKey(cell))
        {
            _grid[cell] = new HashSet<ScpSpatialPartitionEntry>();
        }
        _grid[cell].Add(entry);
    }

    private void RemoveFromGrid(Vector3Int cell, ScpSpatialPartitionEntry entry)
    {
        if (_grid.ContainsKey(cell))
        {
            _grid[cell].Remove(entry);
            if (_grid[cell].Count == 0)
            {
                _grid.Remove(cell);
            }
        }
    }
}

/// <summary>
/// Pairs an entity with the inclusive cell range it currently occupies in its partition.
/// </summary>
public class ScpSpatialPartitionEntry
{
    private ScpSpatialPartition _spatialPartition;
    private IScpEntity _entity;
    private Vector3Int _minCell;
    private Vector3Int _maxCell;

    public IScpEntity GetEntity()
    {
        return _entity;
    }

    public void SetEntity(IScpEntity entity)
    {
        _entity = entity;
    }

    public Vector3Int GetMinCell()
    {
        return _minCell;
    }

    public void SetMinCell(Vector3Int minCell)
    {
        _minCell = minCell;
    }

    public Vector3Int GetMaxCell()
    {
        return _maxCell;
    }

    public void SetMaxCell(Vector3Int maxCell)
    {
        _maxCell = maxCell;
    }

    public ScpSpatialPartitionEntry(ScpSpatialPartition spatialPartition, IScpEntity entity)
    {
        _spatialPartition = spatialPartition;
        _entity = entity;
    }
}
