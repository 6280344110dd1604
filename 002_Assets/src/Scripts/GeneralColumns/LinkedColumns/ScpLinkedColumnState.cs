/*
 * Holds one simple column together with the states of its two endpoints, A and B, which
 * GetPointState and SetPointState choose between with a flag.
 */
using UnityEngine;

public class ScpLinkedColumnState
{
    public ScpSimpleColumn column;
    public ELinkedColumnPointState pointAState;
    public ELinkedColumnPointState pointBState;



    /// <summary>
    /// Both accessors read the flag the same way: true means point A and false means point B.
    /// </summary>
    public ELinkedColumnPointState GetPointState(bool isPointA)
    {
        return isPointA ? pointAState : pointBState;
    }

    public void SetPointState(bool isPointA, ELinkedColumnPointState newState)
    {
        if (isPointA)
        {
            pointAState = newState;
        }
        else
        {
            pointBState = newState;
        }
    }




    public ScpLinkedColumnState(ScpSimpleColumn column, ELinkedColumnPointState pointAState, ELinkedColumnPointState pointBState)
    {
        this.column = column;
        this.pointAState = pointAState;
        this.pointBState = pointBState;
    }
}
