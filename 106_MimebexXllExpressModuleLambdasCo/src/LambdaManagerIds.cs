/*
 * Constant control ids for the lambda manager button and for its toolbar's search box, tree and
 * list view buttons, and expand and collapse buttons; every toolbar id shares the LambdaManager_
 * prefix.
 */
namespace Mimebex.XllExpress.Module.Lambdas.Contracts;

public static class LambdaManagerIds
{
    public static class Controls
    {
        public const string LambdaManagerButton = "LambdaManagerButton";
        public const string ToolBarSearchTextBox = "LambdaManager_ToolBarSearch";
        public const string ToolBarTreeViewButton = "LambdaManager_ToolBarTreeView";
        public const string ToolBarListViewButton = "LambdaManager_ToolBarListView";
        public const string ToolBarExpandAllButton = "LambdaManager_ToolBarExpandAll";
        public const string ToolBarCollapseAllButton = "LambdaManager_ToolBarCollapseAll";
    }
}
