/*
 * WPF window that hosts dialogs, exposing its inherited members through explicit IDialogWindow
 * implementations that forward directly to the Window base. DialogService's close listener writes
 * Result, and the Closed handler reads it.
 */
using System.ComponentModel;
using System.Windows;
using Mimebex.XllExpress.Extensibility.Dialogs;

namespace Mimebex.XllExpress.Dialogs
{
    public partial class DialogWindow : Window, IDialogWindow
    {
        public DialogWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is a plain property without change notification. It stays null unless assigned, and
        /// DialogService then falls back to ButtonResult.None.
        /// </summary>
        public IDialogResult? Result { get; set; }

        event CancelEventHandler? IDialogWindow.Closing
        {
            add => base.Closing += value;
            remove => base.Closing -= value;
        }

        object? IDialogWindow.Content
        {
            get => base.Content;
            set => base.Content = value;
        }

        object? IDialogWindow.DataContext
        {
            get => base.DataContext;
            set => base.DataContext = value;
        }

        Window? IDialogWindow.Owner
        {
            get => base.Owner;
            set => base.Owner = value;
        }

        Style? IDialogWindow.Style
        {
            get => base.Style;
            set => base.Style = value;
        }

        event RoutedEventHandler? IDialogWindow.Loaded
        {
            add => base.Loaded += value;
            remove => base.Loaded -= value;
        }

        event EventHandler? IDialogWindow.Closed
        {
            add => base.Closed += value;
            remove => base.Closed -= value;
        }

        void IDialogWindow.Show() => base.Show();

        /// <summary>
        /// This call returns only after the window closes, running a nested dispatcher loop in the
        /// meantime.
        /// </summary>
        bool? IDialogWindow.ShowDialog() => base.ShowDialog();

        void IDialogWindow.Close() => base.Close();
    }
}
