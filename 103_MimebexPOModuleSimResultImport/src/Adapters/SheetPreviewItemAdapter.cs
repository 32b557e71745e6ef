using System.Collections;
using ActiproSoftware.Windows.Controls.Grids;
using Mimebex.PO.Module.SimResultImport.Models;

namespace Mimebex.PO.Module.SimResultImport.Adapters;

/// <summary>
/// Tree adapter for the sheet preview: rows expose their children, expansion and
/// selection through the model's own properties.
/// </summary>
public class SheetPreviewItemAdapter : TreeListBoxItemAdapter
{
    /// <summary>
    /// Selection has a path but no override here, unlike expansion.
    /// </summary>
    public SheetPreviewItemAdapter()
    {
        ChildrenPath = nameof(SheetPreviewRow.Children);
        IsExpandedPath = nameof(SheetPreviewRow.IsExpanded);
        IsSelectedPath = nameof(SheetPreviewRow.IsSelected);
    }

    /// <summary>
    /// Returns null for an item that is not a preview row.
    /// </summary>
    public override IEnumerable GetChildren(TreeListBox ownerControl, object item)
        => (item as SheetPreviewRow)?.Children!;

    public override bool GetIsExpanded(TreeListBox ownerControl, object item)
        => item is SheetPreviewRow node && node.IsExpanded;
    public override void SetIsExpanded(TreeListBox ownerControl, object item, bool value)
    {
        if (item is SheetPreviewRow node)
            node.IsExpanded = value;
    }
}
