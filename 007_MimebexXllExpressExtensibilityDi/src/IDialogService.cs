/*
 * Opens a dialog by name, such as a StandardDialogs constant, and reports its close through a
 * DialogCallback or an awaited result.
 */
namespace Mimebex.XllExpress.Extensibility.Dialogs;

public interface IDialogService
{
    void ShowDialog(string name, DialogCallback callback);
    void ShowDialog(string name, IDialogParameters parameters, DialogCallback callback);
    Task<IDialogResult> ShowDialogAsync(string name);
    Task<IDialogResult> ShowDialogAsync(string name, IDialogParameters parameters);
}
