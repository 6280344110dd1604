using UnityEngine.UIElements;

// Extension methods on UI Toolkit elements used by the UI manager and the hierarchy displayer.
public static class ScpUIExtensions
{
    // Whether one of the element's ancestors (the element itself excluded) is of type T.
    public static bool HasParentOfType<T>(this VisualElement element) where T : VisualElement
    {
        for (VisualElement ancestor = element.parent; ancestor != null; ancestor = ancestor.parent)
        {
            if (ancestor is T)
            {
                return true;
            }
        }

        return false;
    }

    // Whether one of the element's ancestors (the element itself excluded) has the USS class.
    public static bool HasParentWithClass(this VisualElement element, string className)
    {
        for (VisualElement ancestor = element.parent; ancestor != null; ancestor = ancestor.parent)
        {
            if (ancestor.ClassListContains(className))
            {
                return true;
            }
        }

        return false;
    }

    // Replaces all the element's USS classes by this one.
    public static void SetClassList(this VisualElement element, string className)
    {
        element.ClearClassList();
        element.AddToClassList(className);
    }
}
