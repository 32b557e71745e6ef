using System.Windows;
using System.Windows.Controls;

using Mimebex.XllExpress.Extensibility.Contracts;
using Mimebex.XllExpress.Module.Functions.ViewModels;

namespace Mimebex.XllExpress.Module.Functions.Views;

/// <summary>
/// The content of the docked Function Browser tool. Selection changes in the function
/// tree are forwarded to the <see cref="FunctionBrowserViewModel"/>.
/// </summary>
public partial class FunctionBrowserView : UserControl
{
    /// <summary>
    /// Holds a type reference into the Markdown control's assembly from this view.
    /// </summary>
    private static readonly Type _markdownAssemblyRef = typeof(Wpf.Markdown.Markdig.Controls.MarkdownView);

    public FunctionBrowserView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribes so this handler runs at most once, even if the control is loaded again.
        Loaded -= OnLoaded;
    }

    private void OnTreeSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        if (DataContext is FunctionBrowserViewModel viewModel)
        {
            // The "as" cast yields null when the selection is cleared or is not a ContentTreeNode,
            // which clears SelectedNode.
            viewModel.SelectedNode = e.NewValue as ContentTreeNode;
        }
    }
}
