using UnityEngine;

public class SelectionManager : MonoBehaviour
{
    // Static instance
    private static SelectionManager instance;

    // Public getter to get the instance
    public static SelectionManager GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// The first instance to wake wins; later ones are neither stored nor destroyed. GetInstance
    /// returns null until then.
    /// </summary>
    private void Awake()
    {
        // Set the static instance to this instance if it's not already set
        if (instance == null)
        {
            instance = this;
        }
    }

    public Selectable GetSelectableUnderMouse(IsValidSelectable isValidSelectable)
    {
        // The mask excludes layer 6 from the raycast.
        GameObject selectedSpawnerGo = RayCastingHelper.GetGOUnderMouse(~(1 << 6));
        if (!selectedSpawnerGo)
        {
            return null;
        }
        Selectable selectable = selectedSpawnerGo.GetComponent<Selectable>();
        // Unity's bool check also treats destroyed components as missing; GetComponentInParent
        // searches this object again, then its parents.
        if (!selectable)
        {
            selectable = selectedSpawnerGo.GetComponentInParent<Selectable>();
        }

        // The callback is called even when no Selectable was found, so it must accept null.
        if (!isValidSelectable(selectable))
        {
            return null;
        }

        return selectable;
    }

    public delegate bool IsValidSelectable(Selectable selectable);
}
