/*
 * Defines the log categories as shared singletons whose Value is a slash-separated path built by
 * inheritance: each nested class appends its segment to base.Value, so the chain of base classes
 * spells out the path. ScpLog puts the category Value in each message and lists
 * GetLogCategoriesList when it starts.
 */
using ByteCobra.Logging;
using ByteCobra.Logging.Settings;

public class LogCategories
{
    /// <summary>
    /// Each field holds its own instance, created once when the class is first used; Value is
    /// recomputed on every read rather than stored.
    /// </summary>
    public readonly static ILogCategory ALL = new AllLogCategory();
    /// <summary>
    /// Derives from no other category, so its path is just "SETTINGS", outside the ALL tree.
    /// </summary>
    public readonly static ILogCategory SETTINGS = new SettingCategory();
    public readonly static ILogCategory DEFAULT = new DefaultLogCategory();
    /// <summary>
    /// Used by ScpLog when no category is given; its Value is "ALL/NONE".
    /// </summary>
    public readonly static ILogCategory NONE = new NoneLogCategory();


    /// <summary>
    /// Controls and auth hang directly under ALL, giving "ALL/Controls" and "ALL/AUTH".
    /// </summary>
    public readonly static ILogCategory CONTROLS = new ControlsLogCategory();

    public readonly static ILogCategory AUTH = new AuthLogsCategory();
    public readonly static ILogCategory UNDO = new UndoLogCategory();
    public readonly static ILogCategory HELPERS = new HelpersLogCategory();
    public readonly static ILogCategory SAVE = new SaveLogCategory();
    /// <summary>
    /// Example: LIBS chains LibsLogCategory → HelpersLogCategory → DefaultLogCategory →
    /// AllLogCategory, giving "ALL/DEFAULT/HELPERS/LIBS".
    /// </summary>
    public readonly static ILogCategory LIBS = new LibsLogCategory();

    public readonly static ILogCategory UI = new UiLogCategory();
    public readonly static ILogCategory LIBRARY = new LibraryLogCategory();
    public readonly static ILogCategory INSPECTOR = new InspectorLogCategory();
    /// <summary>
    /// UI children add one level below "ALL/DEFAULT/UI", e.g. "ALL/DEFAULT/UI/TOOLBAR".
    /// </summary>
    public readonly static ILogCategory TOOLBAR = new ToolBarLogCategory();
    public readonly static ILogCategory HIERARCHY = new HierarchyLogCategory();

    /// <summary>
    /// Tool categories sit below "ALL/DEFAULT/TOOLS", e.g. "ALL/DEFAULT/TOOLS/WALL".
    /// </summary>
    public readonly static ILogCategory TOOLS = new ToolsLogCategory();
    public readonly static ILogCategory GIZMO = new GizmoLogCategory();
    public readonly static ILogCategory WALL = new WallLogCategory();
    public readonly static ILogCategory OPENING = new OpeningLogCategory();
    public readonly static ILogCategory COLUMN = new ColumnLogCategory();
    public readonly static ILogCategory STAIR = new StairLogCategory();
    public readonly static ILogCategory ROOF = new RoofLogCategory();
    public readonly static ILogCategory PROPS = new PropsLogCategory();
    public readonly static ILogCategory COMPOSITE_DESIGN = new CompositeDesignLogCategory();
    public readonly static ILogCategory LINKING = new LinkingLogCategory();



    private class AllLogCategory : ILogCategory
    {
        /// <summary>
        /// Virtual so that subclasses can build on this root through base.Value.
        /// </summary>
        public virtual string Value => "ALL";
    }
    private class SettingCategory : ILogCategory
    {
        public virtual string Value => "SETTINGS";
    }
    /// <summary>
    /// base.Value returns "ALL", and this class appends its own segment to it.
    /// </summary>
    private class DefaultLogCategory : AllLogCategory
    {
        public override string Value => base.Value + "/DEFAULT";
    }
    private class NoneLogCategory : AllLogCategory
    {
        public override string Value => base.Value + "/NONE";
    }
    private class ControlsLogCategory : AllLogCategory
    {
        public override string Value => base.Value + "/Controls";
    }
    private class AuthLogsCategory : AllLogCategory
    {
        public override string Value => base.Value + "/AUTH";
    }

    private class UndoLogCategory : DefaultLogCategory
    {
        public override string Value => base.Value + "/UNDO";
    }

    private class HelpersLogCategory : DefaultLogCategory
    {
        public override string Value => base.Value + "/HELPERS";
    }
    private class SaveLogCategory : HelpersLogCategory
    {
        public override string Value => base.Value + "/SAVE";
    }
    private class LibsLogCategory : HelpersLogCategory
    {
        public override string Value => base.Value + "/LIBS";
    }

    private class UiLogCategory : DefaultLogCategory
    {
        public override string Value => base.Value + "/UI";
    }

    private class LibraryLogCategory : UiLogCategory
    {
        public override string Value => base.Value + "/LIBRARY";
    }
    private class InspectorLogCategory : UiLogCategory
    {
        public override string Value => base.Value + "/INSPECTOR";
    }
    private class ToolBarLogCategory : UiLogCategory
    {
        public override string Value => base.Value + "/TOOLBAR";
    }
    private class HierarchyLogCategory : UiLogCategory
    {
        public override string Value => base.Value + "/HIERARCHY";
    }

    private class ToolsLogCategory : DefaultLogCategory
    {
        public override string Value => base.Value + "/TOOLS";
    }
    private class GizmoLogCategory : ToolsLogCategory
    {
        public override string Value => base.Value + "/GIZMO";
    }

    private class WallLogCategory : ToolsLogCategory
    {
        public override string Value => base.Value + "/WALL";
    }

    private class OpeningLogCategory : ToolsLogCategory
    {
        public override string Value => base.Value + "/OPENING";
    }

    private class ColumnLogCategory : ToolsLogCategory
    {
        public override string Value => base.Value + "/COLUMN";
    }

    private class StairLogCategory : ToolsLogCategory
    {
        public override string Value => base.Value + "/STAIR";
    }

    private class RoofLogCategory : ToolsLogCategory
    {
        public override string Value => base.Value + "/ROOF";
    }

    private class PropsLogCategory : ToolsLogCategory
    {
        public override string Value => base.Value + "/PROPS";
    }

    private class CompositeDesignLogCategory : ToolsLogCategory
    {
        /// <summary>
        /// This segment contains a space: "ALL/DEFAULT/TOOLS/COMPOSITE DESIGN".
        /// </summary>
        public override string Value => base.Value + "/COMPOSITE DESIGN";
    }

    private class LinkingLogCategory : ToolsLogCategory
    {
        public override string Value => base.Value + "/LINKING";
    }



    /// <summary>
    /// Builds a new array on each call, so changes to it do not affect the fields. It holds 24
    /// entries, and a category appears in the startup listing only if it is named here.
    /// </summary>
    public static ILogCategory[] GetLogCategoriesList()
    {
        return new ILogCategory[]
        {
            ALL,
            SETTINGS,
            DEFAULT,
            NONE,
            UNDO,
            HELPERS,
            SAVE,
            LIBS,
            UI,
            LIBRARY,
            INSPECTOR,
            TOOLBAR,
            HIERARCHY,
            TOOLS,
            GIZMO,
            WALL,
            OPENING,
            COLUMN,
            STAIR,
            ROOF,
            PROPS,
            COMPOSITE_DESIGN,
            LINKING,
            CONTROLS
        };
    }
}
