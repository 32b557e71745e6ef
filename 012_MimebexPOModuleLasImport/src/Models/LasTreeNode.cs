using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Mimebex.PO.Module.LasImport.Models;

public partial class LasTreeNode : ObservableObject
{
    /// <summary>
    /// This is set while IsChecked is changed internally, so the change handler does not cascade
    /// again.
    /// </summary>
    private bool _isUpdatingIsChecked;

    /// <summary>Node type: File, WellHeader, Header, Curves, or Curve</summary>
    public LasNodeType NodeType { get; init; }

    /// <summary>Name of the node (mnemonic for headers/curves, file name for file node, etc.)</summary>
    public string Name { get; init; } = "";

    /// <summary>Unit of measurement for headers and curves</summary>
    public string Unit { get; init; } = "";

    /// <summary>Description/value for headers and curves</summary>
    public string Description { get; init; } = "";

    /// <summary>Reference to the curve model if NodeType == Curve</summary>
    public LasCurveModel? CurveModel { get; init; }

    /// <summary>Parent node in the tree</summary>
    public LasTreeNode? Parent { get; private set; }

    [ObservableProperty]
    private bool _isExpanded = true;

    [ObservableProperty]
    private bool? _isChecked = true;

    /// <summary>Whether this node can be checked/unchecked (Curves/Curve nodes only)</summary>
    public bool HasCheckbox => NodeType is LasNodeType.Curves or LasNodeType.Curve;

    /// <summary>Whether this is a grouping node (File/WellHeader/Curves)</summary>
    public bool IsGroupNode => NodeType is LasNodeType.File or LasNodeType.WellHeader or LasNodeType.Curves;

    /// <summary>Child nodes in the tree</summary>
    public ObservableCollection<LasTreeNode> Children { get; }

    public LasTreeNode()
    {
        Children = new ObservableCollection<LasTreeNode>();
        // Parent is set only through Children changes, so a node gets its Parent by being added to
        // a parent's collection.
        Children.CollectionChanged += OnChildrenChanged;
    }

    /// <summary>Update parent references when children are added/removed</summary>
    private void OnChildrenChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (e.OldItems != null)
        {
            foreach (LasTreeNode node in e.OldItems)
                node.Parent = null;
        }
        if (e.NewItems != null)
        {
            foreach (LasTreeNode node in e.NewItems)
                node.Parent = this;
        }
    }

    partial void OnIsCheckedChanged(bool? value)
    {
        // Changes made by the cascade or the parent recomputation stop here. This prevents
        // re-entry between a node and its ancestors.
        if (_isUpdatingIsChecked) return;

        // Update curve selection
        if (NodeType == LasNodeType.Curve && CurveModel != null)
            CurveModel.IsSelected = value ?? false;

        // Cascade to descendants
        if (value.HasValue)
        {
            foreach (var child in Children)
                ApplyRecursiveDown(child, value);
        }

        // Update parent indeterminate state
        var parent = Parent;
        // Each ancestor up to the root is recomputed from all its children: all true gives true,
        // all false gives false, anything mixed gives null. For example, 2 of 3 curves checked
        // makes the Curves group null. The WellHeader node stays true, so the File node is only
        // ever true or null.
        while (parent != null)
        {
            bool allChecked = true;
            bool allUnchecked = true;
            foreach (var sibling in parent.Children)
            {
                var childChecked = sibling.IsChecked;
                if (childChecked == true)
                    allUnchecked = false;
                else if (childChecked == false)
                    allChecked = false;
                else
                {
                    allChecked = false;
                    allUnchecked = false;
                }
            }
            parent.SetIsCheckedWithoutRecursion(
                allChecked ? true : allUnchecked ? false : null);
            parent = parent.Parent;
        }
    }

    /// <summary>
    /// Apply the given check state to this node and all descendants,
    /// updating CurveModel.IsSelected for Curve nodes.
    /// </summary>
    private static void ApplyRecursiveDown(LasTreeNode node, bool? newValue)
    {
        // The walk stops at nodes already in the target state, which relies on each parent's state
        // summarising its children.
        if (node.IsChecked == newValue) return;
        node.SetIsCheckedWithoutRecursion(newValue);
        // Curve selection is updated here because SetIsCheckedWithoutRecursion suppresses the
        // handler that would otherwise do it.
        if (node.NodeType == LasNodeType.Curve && node.CurveModel != null)
            node.CurveModel.IsSelected = newValue ?? false;
        foreach (var child in node.Children)
            ApplyRecursiveDown(child, newValue);
    }

    /// <summary>Set IsChecked without triggering recursive update (avoids infinite loop)</summary>
    private void SetIsCheckedWithoutRecursion(bool? newValue)
    {
        // The finally block resets the flag even if a property-changed handler throws; otherwise
        // later checkbox clicks would be ignored.
        try
        {
            _isUpdatingIsChecked = true;
            IsChecked = newValue;
        }
        finally
        {
            _isUpdatingIsChecked = false;
        }
    }
}
