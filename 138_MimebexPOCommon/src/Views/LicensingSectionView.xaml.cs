using System.Windows.Controls;

namespace Mimebex.PO.Common.Views
{
    /// <summary>
    /// Interaction logic for LicensingSectionView.xaml
    /// </summary>
    public partial class LicensingSectionView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; no DataContext is set here.
        /// </summary>
        public LicensingSectionView()
        {
            InitializeComponent();
        }
    }
}
