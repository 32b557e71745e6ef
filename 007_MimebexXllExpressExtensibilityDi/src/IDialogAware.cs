/*
 * Implemented by dialog content: title, close listener, close check, open and close hooks.
 */
namespace Mimebex.XllExpress.Extensibility.Dialogs;

public interface IDialogAware
{
    string Title { get; }
    DialogCloseListener RequestClose { get; set; }
    bool CanCloseDialog();
    void OnDialogOpened(IDialogParameters parameters);
    void OnDialogClosed();
}
