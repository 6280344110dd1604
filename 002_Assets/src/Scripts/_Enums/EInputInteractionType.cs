/// <summary>
/// Input subscription priorities by interaction kind (int, lower = served first).
/// </summary>
public static class EInputInteractionType
{
    // key handlers run before the pointed objects (gizmo handles, 3) and the selection of entities (6, 7)
    public const int KEY_BEFORE_POINTED_OBJECT_BEFORE_SINGLE_SELECTION_BUILDER = 2;
}
