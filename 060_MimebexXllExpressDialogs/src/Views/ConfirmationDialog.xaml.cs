/*
 * Code-behind for the confirmation view, which only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mimebex.XllExpress.Dialogs.Views
{
    public partial class ConfirmationDialog : UserControl
    {
        public ConfirmationDialog()
        {
            InitializeComponent();
        }
    }
}
