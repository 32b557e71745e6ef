/*
 * Dialog names to pass to IDialogService.ShowDialog or ShowDialogAsync.
 */
namespace Mimebex.XllExpress.Extensibility.Dialogs;

public static class StandardDialogs
{
	public const string Confirmation = "ConfirmationDialog";
	public const string Message = "MessageDialog";
}
