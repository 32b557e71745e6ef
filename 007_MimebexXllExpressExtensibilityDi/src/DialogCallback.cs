/*
 * Immutable builder for a dialog's close and error handlers: each OnClose, OnCloseAsync or OnError
 * call returns a copy with one handler replaced. Invoke or InvokeAsync then routes a result. A
 * result carrying an Exception goes only to the error handler. Otherwise the close handlers run,
 * and anything they throw goes to the error handler, or is dropped if none is set.
 */
namespace Mimebex.XllExpress.Extensibility.Dialogs;

public readonly struct DialogCallback
{
	private readonly Action<IDialogResult>? _onClose;
	private readonly Func<IDialogResult, Task>? _onCloseAsync;
	private readonly Action<Exception>? _onError;

	private DialogCallback(
		Action<IDialogResult>? onClose,
		Func<IDialogResult, Task>? onCloseAsync,
		Action<Exception>? onError)
	{
		_onClose = onClose;
		_onCloseAsync = onCloseAsync;
		_onError = onError;
	}

	public static DialogCallback Empty => new(null, null, null);

	public DialogCallback OnClose(Action action)
	{
		ArgumentNullException.ThrowIfNull(action);
		// Replaces, rather than adds to, any earlier synchronous close handler.
		return new DialogCallback(_ => action(), _onCloseAsync, _onError);
	}

	public DialogCallback OnClose(Action<IDialogResult> action)
	{
		ArgumentNullException.ThrowIfNull(action);
		return new DialogCallback(action, _onCloseAsync, _onError);
	}

	public DialogCallback OnCloseAsync(Func<IDialogResult, Task> func)
	{
		ArgumentNullException.ThrowIfNull(func);
		return new DialogCallback(_onClose, func, _onError);
	}

	public DialogCallback OnError(Action<Exception> action)
	{
		ArgumentNullException.ThrowIfNull(action);
		return new DialogCallback(_onClose, _onCloseAsync, action);
	}

	public DialogCallback OnError<TException>(Action<TException> action) where TException : Exception
	{
		ArgumentNullException.ThrowIfNull(action);

		// Captured so other exceptions fall through to the earlier handler:
		// OnError(log).OnError<IOException>(h) sends IOException to h and the rest to log.
		var previousOnError = _onError;

		return new DialogCallback(_onClose, _onCloseAsync, ex =>
		{
			if (ex is TException typed)
				action(typed);
			else
				previousOnError?.Invoke(ex);
		});
	}

	public void Invoke(IDialogResult result)
	{
		if (result.Exception is { } ex)
		{
			_onError?.Invoke(ex);
			return;
		}

		try
		{
			// Only the synchronous handler runs here; Invoke ignores an OnCloseAsync handler.
			_onClose?.Invoke(result);
		}
		catch (Exception error)
		{
			_onError?.Invoke(error);
		}
	}

	public async Task InvokeAsync(IDialogResult result)
	{
		if (result.Exception is { } ex)
		{
			_onError?.Invoke(ex);
			return;
		}

		try
		{
			_onClose?.Invoke(result);
            if (_onCloseAsync is not null)
            {
                await _onCloseAsync(result).ConfigureAwait(false);
            }
		}
		catch (Exception error)
		{
            _onError?.Invoke(error);
		}
	}
}
