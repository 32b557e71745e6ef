using System.Windows;

using Mimebex.XllExpress.Module.Functions.ViewModels;

namespace Mimebex.XllExpress.Module.Functions.Views;

/// <summary>
/// The code-behind for the standalone <c>FunctionBrowserWindow</c>, a floating window
/// bound to a <see cref="FunctionBrowserViewModel"/>.
/// </summary>
public partial class FunctionBrowserWindow : Window
{
    private readonly FunctionBrowserViewModel _viewModel;

    /// <summary>
    /// Constructs the window bound to the given <see cref="FunctionBrowserViewModel"/>. Wires
    /// <see cref="FunctionBrowserViewModel.CloseRequested"/> → <see cref="Window.Close"/> so the
    /// view model can dismiss the window.
    /// </summary>
    public FunctionBrowserWindow(FunctionBrowserViewModel viewModel)
    {
        _viewModel = viewModel;

        // Set before InitializeComponent so bindings created by the XAML see the view model
        // immediately.
        DataContext = viewModel;
        // The window closes itself whenever the view model raises CloseRequested.
        _viewModel.CloseRequested += OnCloseRequested;

        // Force-load the Markdown assembly BEFORE InitializeComponent runs so the
        // XAML loader can resolve MarkdownView.
        var _ = typeof(Wpf.Markdown.Markdig.Controls.MarkdownView).Assembly;

        InitializeComponent();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Invoke runs Close on the window's dispatcher thread, whichever thread raised the event. The
    /// raising thread waits until Close returns.
    /// </summary>
    private void OnCloseRequested() => Dispatcher.Invoke(Close);
}
