/*
 * Holds the settings for row-based brick filling and reports ROW_BRICK as its filling type. The
 * settings are a minimum and maximum row height, an alternate pattern count and a list of
 * candidate row bricks. The parameterless constructor sets the same defaults as the field
 * initializers. Setters store values without checks.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScpRowBrickFillingParam : ScpSurfaceFillingParam
{
    [SerializeField] private float rowMinHeight = 0.1f;
    [SerializeField] private float rowMaxHeight = 0.3f;
    [SerializeField] private int alternatePatternCount = 2;    
    [SerializeField] private List<ScpRowSurfaceFillingBrick> possibleBricks = new List<ScpRowSurfaceFillingBrick>();

    public ScpRowBrickFillingParam()
    {
        rowMinHeight = 0.1f;
        rowMaxHeight = 0.3f;
        alternatePatternCount = 2;
        possibleBricks = new List<ScpRowSurfaceFillingBrick>();
    }
    
    /// <summary>
    /// The list reference is stored as given, so later edits to the caller's list show up here. If
    /// null is passed, AddPossibleBrick and RemovePossibleBrick will throw.
    /// </summary>
    public ScpRowBrickFillingParam(float rowMinHeight, float rowMaxHeight, int alternatePatternCount, List<ScpRowSurfaceFillingBrick> possibleBricks)
    {
        this.rowMinHeight = rowMinHeight;
        this.rowMaxHeight = rowMaxHeight;
        this.alternatePatternCount = alternatePatternCount;
        this.possibleBricks = possibleBricks;
    }

    public override ESurfaceFillingType GetSurfaceFillingType()
    {
        return ESurfaceFillingType.ROW_BRICK;
    }
    
    public float GetRowMinHeight()
    {
        return rowMinHeight;
    }
    
    /// <summary>
    /// Nothing ties this value to rowMaxHeight, so nothing here keeps the minimum at or below the
    /// maximum.
    /// </summary>
    public void SetRowMinHeight(float newRowMinHeight)
    {
        rowMinHeight = newRowMinHeight;
    }

    public float GetRowMaxHeight()
    {
        return rowMaxHeight;
    }

    public void SetRowMaxHeight(float newRowMaxHeight)
    {
        rowMaxHeight = newRowMaxHeight;    
    }
    
    public int GetAlternatePatternCount()
    {
        return alternatePatternCount;
    }
    
    public void SetAlternatePatternCount(int newAlternatePatternCount)
    {
        alternatePatternCount = newAlternatePatternCount;
    }

    /// <summary>
    /// Returns the stored list itself rather than a copy, so adding or removing through it changes
    /// this param.
    /// </summary>
    public List<ScpRowSurfaceFillingBrick> GetPossibleBricks()
    {
        return possibleBricks;
    }

    public void AddPossibleBrick(ScpRowSurfaceFillingBrick newPossibleBrick)
    {
        this.possibleBricks.Add(newPossibleBrick);
    }
    
    public void RemovePossibleBrick(ScpRowSurfaceFillingBrick possibleBrickToRemove)
    {
        this.possibleBricks.Remove(possibleBrickToRemove);    
    }
    
    public void SetPossibleBricks(List<ScpRowSurfaceFillingBrick> newPossibleBricks)
    {
        this.possibleBricks = newPossibleBricks;
    }
}
