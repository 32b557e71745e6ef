using System.Windows;
using ActiproSoftware.Windows.Controls.Grids;

namespace Mimebex.XllExpress.Actipro;

/// <summary>
/// Hides the columns marked as secondary when the tree can spare no width.
/// <para>
/// The columns to hide are marked where they are declared. This watches the tree's width
/// and swaps the widths of the marked columns.
/// </para>
/// </summary>
public static class NarrowColumns
{
    /// <summary>Below this, the marked columns are hidden.</summary>
    public const double Width = 320;

    public static readonly DependencyProperty IsSecondaryProperty =
        DependencyProperty.RegisterAttached("IsSecondary", typeof(bool), typeof(NarrowColumns), new(false));

    public static bool GetIsSecondary(DependencyObject element) => (bool)element.GetValue(IsSecondaryProperty);
    public static void SetIsSecondary(DependencyObject element, bool value) => element.SetValue(IsSecondaryProperty, value);

    public static void Follow(TreeListView tree)
    {
        // The declared width and minimum width are kept per column, so widening the tree restores
        // them rather than 0.
        var widths = new Dictionary<TreeListViewColumn, (GridLength width, double min)>();
        void apply()
        {
            // Before layout the width is 0, which counts as wide, so columns are not hidden before
            // the tree has a size.
            bool narrow = tree.ActualWidth > 0 && tree.ActualWidth < Width;
            foreach (var column in tree.Columns.Where(GetIsSecondary))
            {
                // A width is recorded once, before the column is first changed. Later resizes are
                // not remembered.
                if (!widths.ContainsKey(column)) widths[column] = (column.Width, column.MinWidth);
                var (width, min) = widths[column];
                column.MinWidth = narrow ? 0 : min;
                column.Width = narrow ? new GridLength(0) : width;
            }
        }
        // Each call adds handlers, so this is called once per tree.
        tree.SizeChanged += (_, _) => apply();
        tree.Loaded += (_, _) => apply();
    }
}
