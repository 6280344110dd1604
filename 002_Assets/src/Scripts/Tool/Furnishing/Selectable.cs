/*
 * Base component whose virtual selection and deselection hooks do nothing until overridden.
 */
using UnityEngine;

public abstract class Selectable : MonoBehaviour
{
    public virtual void GetSelected()
    {
    }

    public virtual void GetUnselected()
    {
    }
}
