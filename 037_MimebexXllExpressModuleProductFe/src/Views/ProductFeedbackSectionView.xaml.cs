/*
 * Code-behind for the feedback panel view that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Mimebex.XllExpress.Module.ProductFeedback.Views
{
    public partial class ProductFeedbackSectionView : UserControl
    {
        public ProductFeedbackSectionView()
        {
            InitializeComponent();
        }
    }
}
