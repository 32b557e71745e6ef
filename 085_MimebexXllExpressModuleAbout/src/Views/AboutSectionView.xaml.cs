/*
 * Code-behind for the About panel's WPF view; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Mimebex.XllExpress.Module.About.Views;

public partial class AboutSectionView : UserControl
{
    public AboutSectionView() => InitializeComponent();
}
