/*
 * Defines the fixed string identifiers of the Function Browser's controls, nested under Controls,
 * as compile-time constants that can be used wherever a constant string is allowed.
 */
namespace Mimebex.XllExpress.Module.Functions.Contracts;

public static class FunctionBrowserIds {
    public static class Controls {

        /// <summary>
        /// nameof yields the bare text FunctionBrowserButton, so this id has no FunctionBrowser_
        /// prefix, unlike the ids below.
        /// </summary>
        public const string FunctionBrowserButton = nameof(FunctionBrowserButton);
        public const string ToolBarSearchTextBox = "FunctionBrowser_ToolBarSearch";
        public const string ToolBarTreeViewButton = "FunctionBrowser_ToolBarTreeView";
        public const string ToolBarListViewButton = "FunctionBrowser_ToolBarListView";
        public const string ToolBarExpandAllButton = "FunctionBrowser_ToolBarExpandAll";
        public const string ToolBarCollapseAllButton = "FunctionBrowser_ToolBarCollapseAll";
        public const string ToolBarClearCacheButton = "FunctionBrowser_ToolBarClearCache";
        public const string FunctionTree = "FunctionBrowser_FunctionTree";
    }
}
