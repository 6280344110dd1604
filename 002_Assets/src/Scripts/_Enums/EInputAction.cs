/// <summary>
/// Members are numbered by position, so adding one before the letters shifts A to Z and everything
/// after them. Append new actions at the end to keep stored values. MOVE is 0 and the default.
/// </summary>
public enum EInputAction
{
    // Moving inputs
    MOVE,
    LOOK,
    // Clicks
    LEFT_CLICK,
    RIGHT_CLICK,
    MIDDLE_CLICK,
    SCROLL,
    QUICK_ZOOM,
    // Activators
    SHIFT,
    CTRL,
    ALT,
    // Action inputs
    FOCUS,
    UNDO,
    REDO,
    // Keyboard keys
    A,
    B,
    C,
    D,
    E,
    F,
    G,
    H,
    I,
    J,
    K,
    L,
    M,
    N,
    O,
    P,
    Q,
    R,
    S,
    T,
    U,
    V,
    W,
    X,
    Y,
    Z,
    ESCAPE,
    SPACE,
    ENTER,
    DELETE,

    // SYSTEM ACTIONS BINDED
    Point, // LEFT and RIGHT controller
    Click, // LEFT and RIGHT controller
    MiddleClick, // LEFT and RIGHT controller
    RightClick, // LEFT and RIGHT controller
    ScrollWheel, // LEFT and RIGHT controller
    Navigate, // LEFT and RIGHT controller
    Submit, // LEFT and RIGHT controller
    CANCEL, // LEFT and RIGHT controller
    TrackedDevicePosition, // LEFT and RIGHT controller
    TrackedDeviceOrientation, // LEFT and RIGHT controller

    // FLOOR ACTIONS BINDED
    MoveUpFloor,
    MoveDownFloor,

    // LEFT CONTROLLER
    FILE_MANAGER, 

    // RIGHT CONTROLLER
    PROFILER,

    // LOGIN
    LOGIN,

    TOGGLE_GIZMOS_VISIBILITY
}
