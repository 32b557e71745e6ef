/*
 * Code-behind that only loads the licensing section's XAML layout.
 */
using System.Windows.Controls;

namespace Mimebex.XllExpress.Module.Licensing.Views;

public partial class LicensingSectionView : UserControl
{
    public LicensingSectionView()
    {
        InitializeComponent();
    }
}
