/*
 * Connects the Actipro TreeListBox to PreviewRowModel items: the control asks this adapter for
 * each item's children, expanded state and selected state, and the adapter reads or writes them on
 * the model.
 */
using System.Collections;
using ActiproSoftware.Windows.Controls.Grids;
using Mimebex.PO.Module.CaseGenerator.Models;

namespace Mimebex.PO.Module.CaseGenerator.Adapters;

public class PreviewRowItemAdapter : TreeListBoxItemAdapter
{
    public PreviewRowItemAdapter()
    {
        // The path strings name the Children, IsExpanded and IsSelected properties of
        // PreviewRowModel.
        ChildrenPath   = "Children";
        IsExpandedPath = "IsExpanded";
        IsSelectedPath = "IsSelected";
    }

    /// <summary>
    /// An item that is not a PreviewRowModel yields null; the ! only silences the nullable warning.
    /// </summary>
    public override IEnumerable GetChildren(TreeListBox ownerControl,
                                            object      item) =>
        (item as PreviewRowModel)?.Children!;

    /// <summary>
    /// Other items count as collapsed and unselected, and setting their state is ignored.
    /// </summary>
    public override bool GetIsExpanded(TreeListBox ownerControl,
                                       object      item) =>
        item is PreviewRowModel m && m.IsExpanded;

    public override void SetIsExpanded(TreeListBox ownerControl,
                                       object      item,
                                       bool        value)
    {
        if (item is PreviewRowModel m)
            m.IsExpanded = value;
    }

    public override bool GetIsSelected(TreeListBox ownerControl,
                                       object      item) =>
        item is PreviewRowModel m && m.IsSelected;

    public override void SetIsSelected(TreeListBox ownerControl,
                                       object      item,
                                       bool        value)
    {
        if (item is PreviewRowModel m)
            m.IsSelected = value;
    }
}
