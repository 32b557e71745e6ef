using ActiproSoftware.Windows.Controls.Grids;
using Mimebex.PO.Module.LasImport.Models;

namespace Mimebex.PO.Module.LasImport.Adapters;

/// <summary>
/// TreeListBoxItemAdapter that maps <see cref="LasTreeNode"/> children and expansion
/// state so the TreeListBox can build its own internal tree hierarchy.
/// </summary>
public class LasTreeItemAdapter : TreeListBoxItemAdapter
{
    public LasTreeItemAdapter()
    {
        // These paths name the same members the overrides read, so both lookups agree.
        ChildrenPath = nameof(LasTreeNode.Children);
        IsExpandedPath = nameof(LasTreeNode.IsExpanded);
    }

    public override System.Collections.IEnumerable? GetChildren(TreeListBox ownerControl, object item)
        => (item as LasTreeNode)?.Children;

    /// <summary>
    /// Items that are not a LasTreeNode report as collapsed rather than throwing.
    /// </summary>
    public override bool GetIsExpanded(TreeListBox ownerControl, object item)
        => (item as LasTreeNode)?.IsExpanded ?? false;

    public override void SetIsExpanded(TreeListBox ownerControl, object item, bool value)
    {
        if (item is LasTreeNode node)
            node.IsExpanded = value;
    }

    /// <summary>
    /// Search matches only the node name; any other item yields null.
    /// </summary>
    public override string? GetSearchText(TreeListBox ownerControl, object item)
        => (item as LasTreeNode)?.Name;
}
