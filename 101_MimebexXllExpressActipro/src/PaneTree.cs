using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ActiproSoftware.Windows.Controls.Grids;

namespace Mimebex.XllExpress.Actipro;

/// <summary>
/// The panes as trees.
/// </summary>
public class PaneNode : INotifyPropertyChanged
{
    public ObservableCollection<PaneNode> Children { get; } = [];

    public PaneNode(string badge, string title, string second = "", string third = "")
    {
        // Empty text replaces null, because ToString and Matches use these values directly.
        Badge = badge; Title = title; Second = second ?? ""; Third = third ?? "";
    }

    public string Badge { get; }
    /// <summary>Whether the row is a section heading.</summary>
    public bool IsHeading => HeadingBadges.Contains(Badge);
    public string Title { get; }
    public string Second { get; }
    public string Third { get; }

    public bool IsExpanded { get => _isExpanded; set => Set(ref _isExpanded, value); }
    private bool _isExpanded = true;
    public bool IsSelected { get => _isSelected; set => Set(ref _isSelected, value); }
    private bool _isSelected;

    public event PropertyChangedEventHandler? PropertyChanged;
    void Set(ref bool field, bool value, [System.Runtime.CompilerServices.CallerMemberName] string name = "")
    {
        // No event is raised when the value is unchanged, so two-way bindings do not loop.
        if (field == value) { return; }
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>What each row carries.</summary>
    public object? Tag { get; init; }

    /// <summary>
    /// Empty parts are left out, so "Speed", "12" and "" give "Speed · 12".
    /// </summary>
    public override string ToString() => string.Join(" · ", new[] { Title, Second, Third }.Where(s => s.Length > 0));

    /// <summary>
    /// Which badges are section headings.
    /// </summary>
    public static readonly IReadOnlySet<string> HeadingBadges = new HashSet<string>(StringComparer.Ordinal) { "W", "C", "G" };

    /// <summary>
    /// This adds to any existing children and returns the node so calls can chain.
    /// </summary>
    public PaneNode With(IEnumerable<PaneNode> children)
    {
        foreach (var child in children) Children.Add(child);
        return this;
    }

    /// <summary>
    /// The order is depth-first, each parent before its children, and the node itself is not
    /// included.
    /// </summary>
    public IEnumerable<PaneNode> Descendants()
    {
        foreach (var child in Children)
        {
            yield return child;
            foreach (var grand in child.Descendants()) yield return grand;
        }
    }
}

/// <summary>
/// Connects <see cref="PaneNode"/> to the TreeListBox.
/// </summary>
public sealed class PaneNodeAdapter : TreeListBoxItemAdapter
{
    public PaneNodeAdapter() => IsExpandedPath = "IsExpanded";

    /// <summary>
    /// Plain collections are also accepted as items, and their elements become the children.
    /// </summary>
    public override IEnumerable? GetChildren(TreeListBox ownerControl, object? item) => item switch
    {
        PaneNode node => node.Children,
        IEnumerable children => children,
        _ => null,
    };

    public override bool GetIsExpanded(TreeListBox ownerControl, object? item)
        => item is not PaneNode node || node.IsExpanded;   // anything else counts as expanded

    public override void SetIsExpanded(TreeListBox ownerControl, object? item, bool value)
    {
        if (item is PaneNode node) node.IsExpanded = value;
    }
}

public static class PaneTrees
{
    /// <summary>
    /// Expands or collapses every group in the pane. Every node starts expanded.
    /// </summary>
    public static void SetExpanded(IEnumerable<PaneNode> roots, bool expanded)
    {
        foreach (var root in roots)
        {
            root.IsExpanded = expanded;
            // Roots are set even without children. Leaves below them are left alone.
            foreach (var node in root.Descendants().Where(n => n.Children.Count > 0)) node.IsExpanded = expanded;
        }
    }

    /// <summary>
    /// Keeps the nodes that match the filter, and their ancestors, and expands what is left. Order and
    /// indentation stay the same, so the structure does not move while it is filtered.
    /// </summary>
    public static IReadOnlyList<PaneNode> Filter(IReadOnlyList<PaneNode> roots, string filter)
    {
        filter = filter?.Trim() ?? "";
        // A blank filter returns the same list, so the user's expansion state is kept.
        if (filter.Length == 0) return roots;
        return new ReadOnlyCollection<PaneNode>([.. roots.Select(r => Filter(r, filter)).Where(r => r is not null)!]);
    }

    private static PaneNode? Filter(PaneNode node, string filter)
    {
        // A matching node comes back as the same instance, with all of its children, matching or
        // not.
        if (Matches(node, filter)) return node;
        if (node.Children.Count == 0) return null;
        var kept = node.Children.Select(c => Filter(c, filter)).Where(c => c is not null).ToList();
        if (kept.Count == 0) return null;
        // An ancestor kept only for its matches is a fresh, expanded copy holding just those
        // matches. The original is left untouched, and IsSelected is not carried over.
        return new PaneNode(node.Badge, node.Title, node.Second, node.Third) { Tag = node.Tag, IsExpanded = true }.With(kept!);
    }

    /// <summary>Matches on the title, and on a leaf's values, but not on the badge.</summary>
    private static bool Matches(PaneNode node, string filter) =>
        node.Title.Contains(filter, StringComparison.OrdinalIgnoreCase)
        || (node.Children.Count == 0 && (node.Second.Contains(filter, StringComparison.OrdinalIgnoreCase)
                                      || node.Third.Contains(filter, StringComparison.OrdinalIgnoreCase)));
}
