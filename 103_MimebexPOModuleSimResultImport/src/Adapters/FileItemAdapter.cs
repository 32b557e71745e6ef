/*
 * Adapts SimResultFileModel items for an Actipro TreeListBox: the constructor names the model
 * properties for children, expansion and selection, and the overrides read and write those same
 * properties directly on each model, ignoring any other item type.
 */
using System.Collections;
using ActiproSoftware.Windows.Controls.Grids;
using Mimebex.PO.Module.SimResultImport.Models;

namespace Mimebex.PO.Module.SimResultImport.Adapters;

/// <summary>
/// Tree adapter for the files list, whose items are SimResultFileModel instances carrying
/// their own children, expansion and selection state.
/// </summary>
public class FileItemAdapter : TreeListBoxItemAdapter
{
    public FileItemAdapter()
    {
        ChildrenPath = nameof(SimResultFileModel.Children);
        IsExpandedPath = nameof(SimResultFileModel.IsExpanded);
        IsSelectedPath = nameof(SimResultFileModel.IsSelected);
    }

    /// <summary>
    /// Yields null for any item that is not a SimResultFileModel; the ! only silences the nullable
    /// warning.
    /// </summary>
    public override IEnumerable GetChildren(TreeListBox ownerControl, object item)
        => (item as SimResultFileModel)?.Children!;

    public override bool GetIsExpanded(TreeListBox ownerControl, object item)
        => item is SimResultFileModel node && node.IsExpanded;
    /// <summary>
    /// Writes aimed at other item types are dropped without error.
    /// </summary>
    public override void SetIsExpanded(TreeListBox ownerControl, object item, bool value)
    {
        if (item is SimResultFileModel node)
            node.IsExpanded = value;
    }

    public override bool GetIsSelected(TreeListBox ownerControl, object item)
        => item is SimResultFileModel node && node.IsSelected;
    public override void SetIsSelected(TreeListBox ownerControl, object item, bool value)
    {
        if (item is SimResultFileModel node)
            node.IsSelected = value;
    }
}
