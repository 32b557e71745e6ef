using System.ComponentModel;
using System.Windows;
using Mimebex.XllExpress.Extensibility.Dialogs;

namespace Mimebex.XllExpress.Dialogs
{
    /// <summary>
    /// The window a dialog is shown in, as <see cref="DialogService"/> uses it.
    /// </summary>
    public interface IDialogWindow
    {
        /// <summary>The result reported when the window closes.</summary>
        IDialogResult? Result { get; set; }

        object? Content { get; set; }

        object? DataContext { get; set; }

        Window? Owner { get; set; }

        Style? Style { get; set; }

        event RoutedEventHandler? Loaded;

        event CancelEventHandler? Closing;

        event EventHandler? Closed;

        void Show();

        bool? ShowDialog();

        void Close();
    }
}
