/*
 * Wraps one callback that a dialog calls to report its close, turning a button or parameters into
 * a DialogResult.
 */
namespace Mimebex.XllExpress.Extensibility.Dialogs;

public readonly struct DialogCloseListener
{
	private readonly Action<IDialogResult> _callback;

	public DialogCloseListener(Action<IDialogResult> callback)
	{
		_callback = callback ?? throw new ArgumentNullException(nameof(callback));
	}

	public void Invoke()
	{
		Invoke(new DialogResult());
	}

	public void Invoke(ButtonResult result)
	{
		Invoke(new DialogResult(result));
	}

	public void Invoke(IDialogParameters parameters, ButtonResult result = ButtonResult.None)
	{
		Invoke(new DialogResult(result, parameters));
	}

	public void Invoke(IDialogResult dialogResult)
	{
		// The null check covers default(DialogCloseListener), which skips the constructor.
		_callback?.Invoke(dialogResult);
	}
}
