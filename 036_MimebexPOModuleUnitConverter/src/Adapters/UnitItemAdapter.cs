using System.Collections;
using ActiproSoftware.Windows.Controls.Grids;

namespace Mimebex.PO.Module.UnitConverter.Adapters;

/// <summary>
/// TreeListBox item adapter for unit items.
/// All items are leaf nodes — no children to expand.
/// </summary>
public class UnitItemAdapter : TreeListBoxItemAdapter
{
    /// <summary>
    /// Returning null for every item makes each unit a leaf, so no expanders appear.
    /// </summary>
    public override IEnumerable? GetChildren(TreeListBox? ownerControl, object? item)
    {
        return null;
    }
}
