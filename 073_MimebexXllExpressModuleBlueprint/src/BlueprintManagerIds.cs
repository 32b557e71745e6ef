/*
 * String constants naming the blueprint manager's button and its toolbar controls, gathered in a
 * nested Controls class so every caller refers to one shared identifier instead of repeating
 * literals.
 */
namespace Mimebex.XllExpress.Module.Blueprints.Contracts;

public static class BlueprintManagerIds {
    public static class Controls {
        public const string BlueprintManagerButton = "BlueprintManagerButton";
        /// <summary>
        /// The toolbar identifiers share a "BlueprintManager_" prefix, while the button identifier
        /// above has none.
        /// </summary>
        public const string ToolBarSearchTextBox = "BlueprintManager_ToolBarSearch";
        public const string ToolBarTreeViewButton = "BlueprintManager_ToolBarTreeView";
        public const string ToolBarListViewButton = "BlueprintManager_ToolBarListView";
        public const string ToolBarExpandAllButton = "BlueprintManager_ToolBarExpandAll";
        public const string ToolBarCollapseAllButton = "BlueprintManager_ToolBarCollapseAll";
    }
}
