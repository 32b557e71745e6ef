/*
 * Passes the tree's selected item to the BlueprintManagerViewModel held in DataContext by setting
 * its SelectedNode each time the selection changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mimebex.Wpf.Markdown.Markdig.Controls;
using Mimebex.XllExpress.Extensibility.Contracts;
using Mimebex.XllExpress.Module.Blueprints.ViewModels;

namespace Mimebex.XllExpress.Module.Blueprints.Views;

/// <summary>
/// Interaction logic for <see cref="BlueprintManagerView" />.
/// </summary>
public partial class BlueprintManagerView : UserControl
{
    private static readonly Type _markdownAssemblyRef = typeof(MarkdownView);

    public BlueprintManagerView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Detaching the handler here means it runs at most once per view instance.
        Loaded -= OnLoaded;
    }

    private void OnTreeSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        if (DataContext is BlueprintManagerViewModel vm)
        {
            // A selected item that is not a ContentTreeNode clears SelectedNode to null. If
            // DataContext is not the view model, the change is ignored.
            vm.SelectedNode = e.NewValue as ContentTreeNode;
        }
    }
}
