using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Material.Icons;
using Microsoft.Extensions.Logging;
using Mimebex.Excel.Core;
using Mimebex.XllExpress.Extensibility.Contracts;

namespace Mimebex.XllExpress.TaskPane;

/// <summary>
/// A searchable tool that can also present its entries as a hierarchy of levels. Search works exactly
/// as it does on a plain searchable tool; the tree is a second way to reach the same entries.
/// </summary>
/// <typeparam name="T">The entry type.</typeparam>
public abstract partial class TreeSearchableToolViewModelBase<T> : SearchableToolViewModelBase<T>, IRevealsTreeNodes
{
    #region fields

    private readonly IContentTreeSource _treeSource;
    private readonly IContentTreeSourceChanges? _treeChanges;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasBranchSelection))]
    [NotifyPropertyChangedFor(nameof(BranchSummary))]
    private ContentTreeNode? _selectedNode;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasBranchSelection))]
    private string? _selectedItemId;

    [ObservableProperty]
    private ObservableCollection<ContentTreeNode> _treeRoots = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsListView))]
    [NotifyPropertyChangedFor(nameof(HasBranchSelection))]
    private bool _isTreeView = true;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsListViewPreferred))]
    private bool _isTreeViewPreferred = true;

    /// <summary>
    /// Keys compare ignoring case, and a repeated id keeps whichever node was indexed last.
    /// Ancestor lists never include the node itself.
    /// </summary>
    private readonly Dictionary<string, (ContentTreeNode Node, IReadOnlyList<ContentTreeNode> Ancestors)> _itemIndex = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, (ContentTreeNode Node, IReadOnlyList<ContentTreeNode> Ancestors)> _nodeIndex = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Set while the tree and the external item id round-trip through each other, so the same reconciliation does not run twice.</summary>
    private bool _reconciling;

    /// <summary>
    /// The node carrying the selection marker. Kept outside the model because the model's
    /// <c>IsSelected</c> means something else (the search-checkbox state) and the tree shows only one selection.
    /// </summary>
    private ContentTreeNode? _markedNode;

    #endregion
    #region ctor

    /// <param name="treeSource">Where the tree comes from.</param>
    /// <param name="debounceMilliseconds">The search debounce.</param>
    protected TreeSearchableToolViewModelBase(string serializationId, string title, IUIDispatcher dispatcher, ILogger logger,
        IContentTreeSource treeSource, int debounceMilliseconds = 150) :
        base(serializationId, title, dispatcher, logger, debounceMilliseconds)
    {
        _treeSource = treeSource ?? throw new ArgumentNullException(nameof(treeSource));

        PropertyChanged += OnSelfPropertyChanged;

        // A host whose entries can appear while the pane is open announces it. A host with a fixed set does not.
        if (_treeSource is IContentTreeSourceChanges changes)
        {
            _treeChanges = changes;
            _treeChanges.TreeChanged += OnTreeChanged;
        }
    }

    /// <remarks>
    /// The host calls this on its own thread, and there is no contract saying which one; the work belongs on
    /// the pane's thread regardless, so it is moved there rather than each host being asked to know.
    /// </remarks>
    private void OnTreeChanged(object? sender, EventArgs e) => Dispatcher.BeginInvoke(() =>
    {
        // A rebuild failure is logged here instead of escaping from the dispatched callback.
        try
        {
            RebuildTree();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Could not rebuild the tree for pane {Pane} after the hierarchy changed", SerializationId);
        }
    });

    #endregion
    #region properties

    protected abstract override string ItemNoun { get; }

    /// <summary>The kind glyph every entry in this pane wears.</summary>
    public abstract MaterialIconKind ItemIcon { get; }

    public bool IsListView => !IsTreeView;

    /// <summary>The inverse of <see cref="IsTreeViewPreferred"/>, for the "show as a list" toggle.</summary>
    public bool IsListViewPreferred => !IsTreeViewPreferred;

    /// <summary>What to say about a selected branch: how many entries it holds. Null when none is selected.</summary>
    public string? BranchSummary
    {
        get
        {
            var node = SelectedNode;
            if (node is null || !node.IsBranch)
                return null;

            var entries = CountOf(node.ItemCount, ItemNoun);
            // The group count is appended only when the first child is a branch. For 3 child
            // groups this gives CountOf's text followed by " in 3 groups".
            var shape = node.Children.Count > 0 && node.Children[0].IsBranch
                ? $" in {node.Children.Count} {(node.Children.Count == 1 ? "group" : "groups")}"
                : string.Empty;
            return entries + shape;
        }
    }

    /// <summary>
    /// True when the tree is showing and has a branch selected while the external selection names nothing.
    /// </summary>
    public bool HasBranchSelection
    {
        get
        {
            if (!IsTreeView)
                return false;

            var node = SelectedNode;
            return node is not null && node.IsBranch && SelectedItemId is null;
        }
    }

    #endregion
    #region methods

    /// <summary>
    /// The normalized entries the tree is built from.
    /// </summary>
    protected abstract IReadOnlyList<ContentTreeEntry> TreeEntries();

    /// <summary>Raised with the path to a revealed node: its ancestors, then the node itself.</summary>
    public event Action<IReadOnlyList<ContentTreeNode>>? NodeRevealRequested;

    /// <summary>
    /// Builds the tree from the current entries and, if there is one, points the selection at the
    /// current external selection.
    /// </summary>
    protected void RebuildTree()
    {
        var roots = _treeSource.BuildTree(TreeEntries());
        // The whole collection is replaced so bindings see a single property change rather than
        // one event per root.
        TreeRoots = new ObservableCollection<ContentTreeNode>(roots);

        _itemIndex.Clear();
        _nodeIndex.Clear();
        foreach (var root in roots)
            IndexNodes(root, []);

        // An external item selection wins over a branch selection. A branch that no longer exists
        // after the rebuild leaves the selection null.
        if (!string.IsNullOrEmpty(SelectedItemId))
            RevealSelectedItem();
        else if (SelectedNode is { IsBranch: true } branch)
            // A branch is stable across a rebuild by its id, so it can be found again.
            SelectedNode = roots.SelectMany(root => root.DescendantsAndSelf()).FirstOrDefault(node => node.IsBranch && node.Id == branch.Id);
        else
            SelectedNode = null;
    }

    void IndexNodes(ContentTreeNode node, IReadOnlyList<ContentTreeNode> ancestors)
    {
        _nodeIndex[node.Id] = (node, ancestors);

        // Only an item node participates in the item channel; every other node is walked for its children.
        if (node.Kind == ContentTreeNodeKind.Item)
        {
            if (!string.IsNullOrEmpty(node.ItemId))
                _itemIndex[node.ItemId] = (node, ancestors);
            // An item node is a leaf for indexing: its children are not walked, and an item with
            // an empty ItemId is reachable only through the node index.
            return;
        }

        // A fresh list per branch gives each stored ancestor path its own copy, so sibling
        // subtrees never share or extend each other's path.
        var descending = new List<ContentTreeNode>(ancestors) { node };
        foreach (var child in node.Children)
            IndexNodes(child, descending);
    }

    /// <summary>Brings the node for the current external selection into view without changing the external selection.</summary>
    void RevealSelectedItem()
    {
        if (string.IsNullOrEmpty(SelectedItemId))
            return;

        if (!_itemIndex.TryGetValue(SelectedItemId, out var located))
        {
            // The external selection is on an item that is not in the tree; clear the tree selection.
            SelectedNode = null;
            return;
        }

        foreach (var ancestor in located.Ancestors)
            ancestor.IsExpanded = true;

        SelectedNode = located.Node;
        // The path is ordered from the root down and ends with the node itself.
        NodeRevealRequested?.Invoke([..located.Ancestors, located.Node]);
    }

    /// <summary>
    /// Hands the user an open hierarchy the first time the pane opens, when the external selection names
    /// nothing, by selecting the first top-level branch.
    /// </summary>
    protected void SelectFirstBranchOnOpen()
    {
        // Runs only while the tree is showing and nothing is selected on either side, so it never
        // overrides an existing selection.
        if (!IsTreeView || SelectedItemId is not null || SelectedNode is not null)
            return;

        var first = TreeRoots.FirstOrDefault(node => node.IsBranch);
        if (first is not null)
            SelectedNode = first;
    }

    #endregion
    #region handlers

    /// <summary>
    /// One node was clicked: its ancestors (and the node itself, if a branch) are expanded and it becomes the selection.
    /// </summary>
    [RelayCommand]
    void RevealNode(ContentTreeNode? node)
    {
        // The lookup is by id, so a node from a tree that has since been rebuilt still resolves to
        // its current instance.
        if (node is null || !_nodeIndex.TryGetValue(node.Id, out var located))
            return;

        foreach (var ancestor in located.Ancestors)
            ancestor.IsExpanded = true;

        if (located.Node.IsBranch)
            located.Node.IsExpanded = true;

        SelectedNode = located.Node;
        NodeRevealRequested?.Invoke([..located.Ancestors, located.Node]);
    }

    [RelayCommand]
    void ShowTree() => IsTreeViewPreferred = true;

    [RelayCommand]
    void ShowList() => IsTreeViewPreferred = false;

    [RelayCommand]
    void ExpandAll() => SetExpansion(true);

    [RelayCommand]
    void CollapseAll() => SetExpansion(false);

    void SetExpansion(bool expanded)
    {
        foreach (var root in TreeRoots)
        foreach (var node in root.DescendantsAndSelf())
        {
            if (node.IsBranch)
                node.IsExpanded = expanded;
        }
    }

    /// <summary>
    /// Applies the coupling: search replaces the tree with the list, and the persisted preference
    /// governs everything else.
    /// </summary>
    void OnSelfPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // For example, preferring the tree while the search text is "ab" still shows the list.
        // Clearing the text returns to the tree.
        if (e.PropertyName is nameof(SearchText) or nameof(IsTreeViewPreferred))
            IsTreeView = IsTreeViewPreferred && string.IsNullOrWhiteSpace(SearchText);
    }

    /// <summary>
    /// Reconciles the tree toward the external channel. This is the only place the channel drives the tree.
    /// </summary>
    partial void OnSelectedItemIdChanged(string? value)
    {
        if (_reconciling)
            return;

        // While set, the SelectedNode assignment inside RevealSelectedItem still moves the marker
        // but skips OnItemNodeSelected. That keeps a channel-driven change from being written back
        // to the channel.
        _reconciling = true;
        try
        {
            if (value is null)
            {
                // The channel was cleared. A branch selection is allowed to survive that, because a branch
                // never reached the channel in the first place.
                if (SelectedNode is { IsBranch: false })
                    SelectedNode = null;
                // A branch selection is left in place, which is what keeps HasBranchSelection true
                // afterwards.
                return;
            }

            RevealSelectedItem();
        }
        finally
        {
            _reconciling = false;
        }
    }

    /// <summary>
    /// Moves the selection marker to the new node and, unless the change came from reconciliation,
    /// reports the node's item id (null for anything but an item) to the subclass.
    /// </summary>
    partial void OnSelectedNodeChanged(ContentTreeNode? value)
    {
        // The marker moves before the null and reconciling checks, so it tracks every selection
        // change, including a cleared one.
        if (!ReferenceEquals(_markedNode, value))
        {
            if (_markedNode is not null)
                _markedNode.IsSelected = false;

            _markedNode = value;

            if (value is not null)
                value.IsSelected = true;
        }

        if (value is null || _reconciling)
            return;

        // Guards the other direction: if the subclass writes SelectedItemId from
        // OnItemNodeSelected, OnSelectedItemIdChanged returns at once instead of revealing again.
        _reconciling = true;
        try
        {
            // Any node that is not an Item, even one with an ItemId, reports null.
            OnItemNodeSelected(value.Kind == ContentTreeNodeKind.Item ? value.ItemId : null);
        }
        finally
        {
            _reconciling = false;
        }
    }

    /// <summary>Called when the user selects a node. A branch node has no item and should not move the external selection.</summary>
    /// <param name="itemId">The selected node's item id, or null for a branch.</param>
    protected abstract void OnItemNodeSelected(string? itemId);

    #endregion
    #region overrides
    /// <inheritdoc />
    public override void Dispose()
    {
        // The tree source can outlive this pane, and its event would otherwise keep this instance
        // reachable and rebuilding.
        PropertyChanged -= OnSelfPropertyChanged;

        if (_treeChanges is not null)
            _treeChanges.TreeChanged -= OnTreeChanged;

        base.Dispose();
    }
    #endregion
}
