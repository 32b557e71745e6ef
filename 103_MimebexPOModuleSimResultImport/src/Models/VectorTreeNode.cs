/*
 * Models one node of the checkable vector tree. Adding a child to Children sets its Parent, and
 * removing one clears it. The tri-state IsChecked propagates both ways: a definite value is pushed
 * down to descendants, then each ancestor is recomputed as true, false or null for mixed. A guard
 * flag stops these internal writes from re-propagating, so the owning view model, when one is set,
 * is notified only by the node whose change started the cascade.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Mimebex.PO.Module.SimResultImport.Simulation;
using Mimebex.PO.Module.SimResultImport.ViewModels;

namespace Mimebex.PO.Module.SimResultImport.Models;

public enum VectorNodeType
{
    File,
    Group,
    Vector
}

public partial class VectorTreeNode : ObservableObject
{
    /// <summary>
    /// True only while SetIsCheckedWithoutRecursion is writing IsChecked, so OnIsCheckedChanged
    /// returns early for those internal updates.
    /// </summary>
    private bool _isUpdatingIsChecked;

    private readonly SimResultImportViewModel? _owner;

    public VectorTreeNode()
    {
        Children.CollectionChanged += OnChildrenCollectionChanged;
    }

    public VectorTreeNode(SimResultImportViewModel owner)
        : this()
    {
        _owner = owner;
    }

    private void OnChildrenCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (e.OldItems is not null)
        {
            foreach (VectorTreeNode child in e.OldItems)
                child.Parent = null;
        }
        if (e.NewItems is not null)
        {
            foreach (VectorTreeNode child in e.NewItems)
                child.Parent = this;
        }
    }

    public VectorNodeType NodeType { get; init; }

    public string Unit { get; init; }
    public string Meaning { get; init; }
    public int Num { get; init; }
    public int Steps { get; init; }
    public bool IsZero { get; init; }
    public bool IsConstant { get; init; }

    public SimulationDataVector? Vector { get; init; }

    public ObservableCollection<VectorTreeNode> Children { get; } = [];

    public VectorTreeNode? Parent { get; private set; }

    /// <summary>
    /// For example, an empty Identifier with Num 3 gives "3", with Num 0 gives "", and any
    /// non-empty Identifier wins over Num.
    /// </summary>
    public string IdOrNum => string.IsNullOrEmpty(Identifier) ? (Num > 0 ? Num.ToString() : "") : Identifier;
    public bool HasChildren => Children.Count > 0;

    #region Observables

    [ObservableProperty]
    private string _name = "";

    [ObservableProperty]
    private string _identifier = "";

    [ObservableProperty]
    private bool _isExpanded = false;

    [ObservableProperty]
    private bool _isSelected = false;

    /// <summary>
    /// Null means the children are mixed; new nodes start checked.
    /// </summary>
    [ObservableProperty]
    private bool? _isChecked = true;

    partial void OnIsCheckedChanged(bool? value)
    {
        if (_isUpdatingIsChecked)
            return;

        // A null value is not pushed down, because it only summarizes the children.
        if (value is not null)
        {
            foreach (var child in Children)
            {
                ApplyRecursiveDown(child, value);
            }
        }

        // Example: a group whose children are true and false becomes null, and its parent then
        // sees a null child and also becomes null.
        for (VectorTreeNode? node = Parent; node != null; node = node.Parent)
        {
            bool allChecked = true;
            bool allUnchecked = true;

            foreach(var child in node.Children)
            {
                if (child.IsChecked == true)
                {
                    allUnchecked = false;

                }
                else if (child.IsChecked == false)
                {
                    allChecked = false;
                }
                else
                {
                    allChecked = false;
                    allUnchecked = false;
                }
            }

            node.SetIsCheckedWithoutRecursion(
                allChecked ? true :
                allUnchecked ? false : null);
        }

        _owner?.OnCheckStateChanged();
    }

    /// <summary>
    /// Stops at a node that already holds the value, so that node's subtree is not visited.
    /// </summary>
    private static void ApplyRecursiveDown(VectorTreeNode node, bool? newValue)
    {
        if (node.IsChecked != newValue)
        {
            node.SetIsCheckedWithoutRecursion(newValue);

            foreach (var child in node.Children)
            {
                ApplyRecursiveDown(child, newValue);
            }
        }
    }

    /// <summary>
    /// The finally block clears the flag even if a change handler throws, so later user changes
    /// still propagate.
    /// </summary>
    private void SetIsCheckedWithoutRecursion(bool? newValue)
    {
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

    #endregion
}
