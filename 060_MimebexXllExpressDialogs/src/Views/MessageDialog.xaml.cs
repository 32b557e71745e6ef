using System.Windows.Controls;

namespace Mimebex.XllExpress.Dialogs.Views
{
    public partial class MessageDialog : UserControl
    {
        /// <summary>
        /// Created by the container as a transient, with MessageDialogViewModel as its data context.
        /// </summary>
        public MessageDialog()
        {
            InitializeComponent();
        }
    }
}
