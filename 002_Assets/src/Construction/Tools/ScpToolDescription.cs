/*
 * Maps each tool enum value to a description holding display texts and the class name of the tool
 * to instantiate. ScpToolManager.CreateTool calls GetToolDescriptionFromName, then spawns the tool
 * by resolving toolType with Type.GetType, so each case ties an enum value to a concrete ScpTool
 * subclass. Descriptions are also serializable, which lets ScpToolLib store them as JSON.
 */
using System;
using UnityEngine;

[Serializable]
public class ScpToolDescription
{
    /// <summary>
    /// Enum key; CreateTool passes it to SetProperties as the tool's name.
    /// </summary>
    [SerializeField] public EToolName toolName;
    /// <summary>
    /// Short identifier text, distinct from the human-readable description.
    /// </summary>
    [SerializeField] public string toolSlug;
    [SerializeField] public string toolDescription;
    /// <summary>
    /// Hint text shown for the tool; every built-in case sets a one-line imperative like "Create a
    /// wall".
    /// </summary>
    [SerializeField] public string toolUsageTip;
    /// <summary>
    /// Every description built by GetToolDescriptionFromName leaves this null.
    /// </summary>
    [SerializeField] public Sprite toolIcon;
    /// <summary>
    /// Short class name from typeof(...).Name, without namespace; SpawnTool resolves it with
    /// Type.GetType and casts the new instance to ScpTool.
    /// </summary>
    [SerializeField] public string toolType;

    public ScpToolDescription(
        EToolName toolName,
        string slug,
        string description,
        string usageTip,
        Sprite icon,
        string type
    )
    {
        this.toolName = toolName;
        toolSlug = slug;
        toolDescription = description;
        toolUsageTip = usageTip;
        toolIcon = icon;
        toolType = type;
    }

    /// <summary>
    /// Builds a new description object on each call, so callers may change the result without
    /// affecting later calls.
    /// </summary>
    public static ScpToolDescription GetToolDescriptionFromName(EToolName toolName)
    {
        switch (toolName)
        {
            // Each case pairs the enum value with the tool class whose params return that same
            // value from GetToolName, e.g. COMPOSITE_SEGMENT here maps to ScpCompositeSegmentTool.
            case EToolName.WALL:
                return new ScpToolDescription(
                    EToolName.WALL,
                    "wall",
                    "Wall",
                    "Create a wall",
                    null,
                    typeof(ScpWallTool).Name
                );
            case EToolName.OPENING:
                return new ScpToolDescription(
                    EToolName.OPENING,
                    "opening",
                    "Opening",
                    "Create an opening",
                    null,
                    typeof(ScpSurfaceOpeningTool).Name
                );
            // COMPOSITE_DESIGN_COLUMN, WALL_COLUMN, FREE_COLUMN, LINKED_COLUMN and CHAINED_COLUMN
            // each map to a separate column tool class.
            case EToolName.COMPOSITE_DESIGN_COLUMN:
                return new ScpToolDescription(
                    EToolName.COMPOSITE_DESIGN_COLUMN,
                    "column",
                    "Column",
                    "Create a column",
                    null,
                    typeof(ScpCompositeDesignColumnTool).Name
                );
            case EToolName.WALL_COLUMN:
                return new ScpToolDescription(
                    EToolName.WALL_COLUMN,
                    "wall_column",
                    "Wall Column",
                    "Create a wall column",
                    null,
                    typeof(ScpWallColumnTool).Name
                );
            case EToolName.FREE_COLUMN:
                return new ScpToolDescription(
                    EToolName.FREE_COLUMN,
                    "free_column",
                    "Free Column",
                    "Create a free column",
                    null,
                    typeof(ScpFreeColumnTool).Name
                );
            case EToolName.FLOOR:
                return new ScpToolDescription(
                    EToolName.FLOOR,
                    "floor",
                    "Floor",
                    "Create a floor",
                    null,
                    typeof(ScpFloorObjectTool).Name
                );
            case EToolName.ROOF:
                return new ScpToolDescription(
                    EToolName.ROOF,
                    "roof",
                    "Roof",
                    "Create a roof",
                    null,
                    typeof(ScpRoofTool).Name
                );
            case EToolName.STAIR:
                return new ScpToolDescription(
                    EToolName.STAIR,
                    "stairs",
                    "Stairs",
                    "Create stairs",
                    null,
                    typeof(ScpStairTool).Name
                );
            case EToolName.PROPS:
                return new ScpToolDescription(
                    EToolName.PROPS,
                    "props",
                    "Props",
                    "Create props",
                    null,
                    typeof(ScpPropsTool).Name
                );
            // Pairs with ScpCompositeSegmentToolParams.GetToolName, which returns
            // COMPOSITE_SEGMENT.
            case EToolName.COMPOSITE_SEGMENT:
                return new ScpToolDescription(
                    EToolName.COMPOSITE_SEGMENT,
                    "composite segment",
                    "Composite Segment",
                    "Create a segment",
                    null,
                    typeof(ScpCompositeSegmentTool).Name
                );
            case EToolName.SURFACE:
                return new ScpToolDescription(
                    EToolName.SURFACE,
                    "surface",
                    "Surface",
                    "Create a surface",
                    null,
                    typeof(ScpSurfaceObjectTool).Name
                );
            case EToolName.LINKED_COLUMN:
                return new ScpToolDescription(
                    EToolName.LINKED_COLUMN,
                    "linked_column",
                    "Linked Column",
                    "Create a linked column",
                    null,
                    typeof(ScpLinkedColumnTool).Name
                );
            case EToolName.CHAINED_COLUMN:
                return new ScpToolDescription(
                    EToolName.CHAINED_COLUMN,
                    "chained_column",
                    "Chained Column",
                    "Create a chained column",
                    null,
                    typeof(ScpChainedColumnTool).Name
                );
            case EToolName.COMPOSITE_DESIGN:
                return new ScpToolDescription(
                    EToolName.COMPOSITE_DESIGN,
                    "composite_design",
                    "Composite Design",
                    "Create a composite design",
                    null,
                    typeof(ScpCompositeDesignTool).Name
                );
            case EToolName.DESIGN_ITEM_SPAWNER:
                return new ScpToolDescription(
                    EToolName.DESIGN_ITEM_SPAWNER,
                    "design_item_spawner",
                    "Design Item Spawner",
                    "Create a design item spawner",
                    null,
                    typeof(ScpDesignItemSpawnerTool).Name
                );
            case EToolName.COMPOSITE_DESIGN_SPAWNER:
                return new ScpToolDescription(
                    EToolName.COMPOSITE_DESIGN_SPAWNER,
                    "composite_design_spawner",
                    "Composite Design Spawner",
                    "Create a composite design spawner",
                    null,
                    typeof(ScpCompositeDesignSpawnerTool).Name
                );
            // NONE and any name not listed land here; CreateTool logs a warning on null and
            // creates no tool.
            default:
                return null;
        }
    }
}
