/*
 * Connects the vector tree in a TreeListBox to VectorTreeNode items, reading and writing children,
 * expansion and selection on each node and supplying the node's Name as the text the control
 * searches.
 */
using System.Collections;
using ActiproSoftware.Windows.Controls.Grids;
using Mimebex.PO.Module.SimResultImport.Models;

namespace Mimebex.PO.Module.SimResultImport.Adapters;

public class VectorTreeItemAdapter : TreeListBoxItemAdapter
{
    public VectorTreeItemAdapter()
    {
        ChildrenPath = nameof(VectorTreeNode.Children);
        IsExpandedPath = nameof(VectorTreeNode.IsExpanded);
        IsSelectedPath = nameof(VectorTreeNode.IsSelected);
    }

    public override IEnumerable GetChildren(TreeListBox ownerControl, object item)
        => (item as VectorTreeNode)?.Children!;

    public override bool GetIsExpanded(TreeListBox ownerControl, object item)
        => item is VectorTreeNode node && node.IsExpanded;
    /// <summary>
    /// Items of any other type are ignored, so no state is stored for them.
    /// </summary>
    public override void SetIsExpanded(TreeListBox ownerControl, object item, bool value)
    {
        if (item is VectorTreeNode node)
            node.IsExpanded = value;
    }

    public override bool GetIsSelected(TreeListBox ownerControl, object item)
        => item is VectorTreeNode node && node.IsSelected;
    public override void SetIsSelected(TreeListBox ownerControl, object item, bool value)
    {
        if (item is VectorTreeNode node)
            node.IsSelected = value;
    }

    /// <summary>
    /// Returns null for items that are not a VectorTreeNode, despite the ! operator.
    /// </summary>
    public override string GetSearchText(TreeListBox ownerControl, object item)
        => (item as VectorTreeNode)?.Name!;
}
