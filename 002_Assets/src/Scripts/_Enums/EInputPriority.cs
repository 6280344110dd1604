/// <summary>
/// Input subscription priorities (cast to int). Lower values are served first, as the numeric priorities
/// of the tools: undo 1, gizmo handles 3, entity creation 5, gizmo selection 6, mesh selection 7.
/// </summary>
public enum EInputPriority
{
    EMERGENCY = 0,
    HIGH = 1,
    ACTION_RECEPTION = 5,
    ENTITY_CREATION = 5,
    ENTITY_MULTI_SELECTION = 6,
    ENTITY_CANCELlATION = 6,
    ENTITY_SELECTION = 7
}
