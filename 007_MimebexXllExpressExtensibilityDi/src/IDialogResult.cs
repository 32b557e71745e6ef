/*
 * What a closed dialog reports: button, output parameters, or failure exception.
 */
namespace Mimebex.XllExpress.Extensibility.Dialogs;

public interface IDialogResult
{
    ButtonResult Result { get; }
    IDialogParameters Parameters { get; }
	Exception? Exception { get; }
}
