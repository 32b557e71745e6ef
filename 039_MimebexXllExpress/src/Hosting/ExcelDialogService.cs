using System.Windows;
using System.Windows.Interop;
using ExcelDna.Integration;
using Mimebex.XllExpress.Dialogs;

namespace Mimebex.XllExpress.Services.ExcelDna;

/// <summary>
/// The dialog service bound to the Excel host: a dialog with no active WPF window to own it is
/// owned by Excel's main window, so it stays in front of Excel and centres on it.
/// </summary>
public class ExcelDialogService(IServiceProvider serviceProvider, IDialogRegistry dialogRegistry)
    : DialogService(serviceProvider, dialogRegistry)
{
    protected override void SetOwnerWindow(IDialogWindow window)
    {
        base.SetOwnerWindow(window);
        if (window is not Window wpfWindow || wpfWindow.Owner is not null)
            return;

        try
        {
            // Application.Hwnd is Excel's main window handle; read late-bound, as Excel-DNA hands
            // the application out as a plain object.
            dynamic? app = ExcelDnaUtil.Application;
            if (app is not null)
                new WindowInteropHelper(wpfWindow).Owner = new IntPtr((int)app.Hwnd);
        }
        catch (Exception)
        {
            // Without Excel's handle the dialog simply stays unowned.
        }
    }
}
