using System.Windows.Controls;

namespace Mimebex.XllExpress.Module.ContentRefresh.Views;

/// <summary>
/// Interaction logic for ContentRefreshSectionView.xaml.
/// </summary>
public partial class ContentRefreshSectionView : UserControl
{
    /// <summary>Initializes a new instance of the <see cref="ContentRefreshSectionView"/> class.</summary>
    public ContentRefreshSectionView()
    {
        // Builds the visual tree declared in ContentRefreshSectionView.xaml; no DataContext is set
        // here.
        InitializeComponent();
    }
}
