using System.Windows;
using Mimebex.Wpf.Markdown.Markdig.Controls;
using Mimebex.XllExpress.Module.Blueprints.ViewModels;

namespace Mimebex.XllExpress.Module.Blueprints.Views;

/// <summary>
/// Dialog window that hosts the blueprint catalog tree view.
/// </summary>
public partial class BlueprintManagerWindow : Window
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BlueprintManagerWindow" /> class.
    /// </summary>
    /// <param name="viewModel">The view model.</param>
    public BlueprintManagerWindow(BlueprintManagerViewModel viewModel)
    {
        // Assigned before InitializeComponent so the hosted view inherits this view model from its
        // first binding.
        DataContext = viewModel;
        // Touches the MarkdownView assembly before InitializeComponent builds the window content.
        var _markdownAssemblyRef = typeof(MarkdownView).Assembly;

        InitializeComponent();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
    }
}
