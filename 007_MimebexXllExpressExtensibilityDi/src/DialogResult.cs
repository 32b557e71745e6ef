/*
 * Pairs the button a dialog closed with and its output parameters, or carries an exception in
 * place of a result.
 */
namespace Mimebex.XllExpress.Extensibility.Dialogs;

public class DialogResult : IDialogResult
{
    public DialogResult()
    {
        // Parameters is never null: constructors that take none create an empty set.
        Parameters = new DialogParameters();
        Result = ButtonResult.None;
    }

    public DialogResult(ButtonResult result)
    {
        Parameters = new DialogParameters();
        Result = result;
    }

	public DialogResult(ButtonResult result, IDialogParameters parameters)
	{
		ArgumentNullException.ThrowIfNull(parameters);

		Parameters = parameters;
		Result = result;
	}

    public DialogResult(Exception exception)
    {
        Parameters = new DialogParameters();
        // Failure results report None; DialogCallback checks Exception first.
        Result = ButtonResult.None;
        Exception = exception;
    }

    public ButtonResult Result { get; }
	public IDialogParameters Parameters { get; }
	public Exception? Exception { get; }
}
