using System.Windows.Controls;

namespace Mimebex.PO.Common.Views
{
    /// <summary>
    /// Interaction logic for AboutSectionView.xaml
    /// </summary>
    public partial class AboutSectionView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; no DataContext is set here.
        /// </summary>
        public AboutSectionView()
        {
            InitializeComponent();
        }
    }
}
