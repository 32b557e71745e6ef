using System.Windows;
using System.Windows.Controls;

using Mimebex.XllExpress.Extensibility.Contracts;
using Mimebex.XllExpress.Module.Lambdas.ViewModels;

namespace Mimebex.XllExpress.Module.Lambdas.Views;

/// <summary>
/// The content of the docked Lambdas tool. Selection changes in the lambda tree are forwarded
/// to the <see cref="LambdaManagerViewModel"/>.
/// </summary>
public partial class LambdaManagerView : UserControl
{
    public LambdaManagerView()
    {
        InitializeComponent();
    }

    private void OnTreeSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        if (DataContext is LambdaManagerViewModel viewModel)
        {
            // A cleared selection, or one that is not a ContentTreeNode, clears SelectedNode.
            viewModel.SelectedNode = e.NewValue as ContentTreeNode;
        }
    }
}
