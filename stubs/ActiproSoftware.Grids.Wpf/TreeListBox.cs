// Stand-in for ActiproSoftware.Grids.Wpf (ActiproSoftware.Windows.Controls.Grids): a list that shows
// its items as a tree, a tree list with columns, and the adapter that tells the tree how to walk the
// items. Only the members the project calls.
using System.Collections;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ActiproSoftware.Windows.Controls.Grids;

/// <summary>A list box whose items form a tree.</summary>
public class TreeListBox : ListBox
{
    public static readonly DependencyProperty RootItemProperty = DependencyProperty.Register(
        nameof(RootItem), typeof(object), typeof(TreeListBox),
        new PropertyMetadata(null, (d, e) => ((TreeListBox)d).ItemsSource = e.NewValue is null ? null : ((TreeListBox)d).Walk(e.NewValue)));

    /// <summary>The item at the top of the tree; the list shows it and, through the adapter, all below it.</summary>
    public object? RootItem { get => GetValue(RootItemProperty); set => SetValue(RootItemProperty, value); }

    /// <summary>Tells the tree how to walk its items.</summary>
    public TreeListBoxItemAdapter? ItemAdapter { get; set; }

    private IEnumerable<object> Walk(object item) =>
        [item, .. (ItemAdapter?.GetChildren(this, item) ?? Array.Empty<object>()).Cast<object>().SelectMany(Walk)];
}

/// <summary>A tree list box that shows each item's values in columns.</summary>
public class TreeListView : TreeListBox
{
    /// <summary>The columns, left to right.</summary>
    public ObservableCollection<TreeListViewColumn> Columns { get; } = [];
}

/// <summary>One column of a <see cref="TreeListView"/>.</summary>
public class TreeListViewColumn : DependencyObject
{
    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
        nameof(Header), typeof(object), typeof(TreeListViewColumn), new PropertyMetadata(null));

    public static readonly DependencyProperty WidthProperty = DependencyProperty.Register(
        nameof(Width), typeof(GridLength), typeof(TreeListViewColumn), new PropertyMetadata(GridLength.Auto));

    public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register(
        nameof(MinWidth), typeof(double), typeof(TreeListViewColumn), new PropertyMetadata(0d));

    /// <summary>What the column's header shows.</summary>
    public object? Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

    /// <summary>The column's width.</summary>
    public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }

    /// <summary>The narrowest the column may be, in pixels.</summary>
    public double MinWidth { get => (double)GetValue(MinWidthProperty); set => SetValue(MinWidthProperty, value); }

    /// <summary>The binding that gives each item's value in this column.</summary>
    public BindingBase? DisplayMemberBinding { get; set; }
}

/// <summary>
/// Tells a <see cref="TreeListBox"/> how to read an item's children, expansion, selection and search
/// text. By default each is read through the property the matching path names (none when the path is
/// empty); derived adapters override the methods to read their items directly.
/// </summary>
public class TreeListBoxItemAdapter
{
    /// <summary>The name of the item property holding its children.</summary>
    public string? ChildrenPath { get; set; }

    /// <summary>The name of the item's bool property saying whether it is expanded.</summary>
    public string? IsExpandedPath { get; set; }

    /// <summary>The name of the item's bool property saying whether it is selected.</summary>
    public string? IsSelectedPath { get; set; }

    /// <summary>The item's children, or null when it has none.</summary>
    public virtual IEnumerable? GetChildren(TreeListBox ownerControl, object item)
        => Read(item, ChildrenPath) as IEnumerable;

    /// <summary>Whether the item is expanded.</summary>
    public virtual bool GetIsExpanded(TreeListBox ownerControl, object item)
        => Read(item, IsExpandedPath) is true;

    /// <summary>Expands or collapses the item.</summary>
    public virtual void SetIsExpanded(TreeListBox ownerControl, object item, bool value)
        => Write(item, IsExpandedPath, value);

    /// <summary>Whether the item is selected.</summary>
    public virtual bool GetIsSelected(TreeListBox ownerControl, object item)
        => Read(item, IsSelectedPath) is true;

    /// <summary>Selects or deselects the item.</summary>
    public virtual void SetIsSelected(TreeListBox ownerControl, object item, bool value)
        => Write(item, IsSelectedPath, value);

    /// <summary>The text a search matches the item against: by default the item's own text.</summary>
    public virtual string? GetSearchText(TreeListBox ownerControl, object item) => item?.ToString();

    private static PropertyInfo? Property(object? item, string? path)
        => item is null || string.IsNullOrEmpty(path) ? null : item.GetType().GetProperty(path, BindingFlags.Public | BindingFlags.Instance);

    private static object? Read(object? item, string? path) => Property(item, path)?.GetValue(item);

    private static void Write(object? item, string? path, object value)
    {
        if (Property(item, path) is { CanWrite: true } property) property.SetValue(item, value);
    }
}
