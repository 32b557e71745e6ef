using ExcelDna.Registration;

namespace Mimebex.XllExpress.Aspects.Handlers;

/// <summary>
/// A function execution handler that chains multiple handlers together.
/// Handlers are executed in order for OnEntry and OnSuccess, and in reverse order for OnExit.
/// </summary>
/// <remarks>
/// This handler allows combining multiple execution behaviors (logging, caching, error handling)
/// into a single handler that can be attached to function registrations.
/// </remarks>
public class CompositeFunctionExecutionHandler : FunctionExecutionHandler
{
    private readonly IFunctionExecutionHandler[] _handlers;

    /// <summary>
    /// Creates a new composite handler that chains the specified handlers.
    /// </summary>
    /// <param name="handlers">The handlers to chain together, executed in order for OnEntry/OnSuccess.</param>
    /// <exception cref="ArgumentNullException">Thrown when handlers is null.</exception>
    public CompositeFunctionExecutionHandler(params IFunctionExecutionHandler[] handlers)
    {
        // An empty array is allowed and makes every callback a no-op.
        _handlers = handlers ?? throw new ArgumentNullException(nameof(handlers));
    }

    /// <summary>
    /// Gets the number of handlers in this composite.
    /// </summary>
    public int HandlerCount => _handlers.Length;

    /// <inheritdoc />
    public override void OnEntry(FunctionExecutionArgs args)
    {
        // Stops at the first handler that sets Return, such as a cache hit. Handlers after it get
        // no OnEntry call.
        foreach (var handler in _handlers)
        {
            handler.OnEntry(args);

            if (args.FlowBehavior == FlowBehavior.Return)
            {
                break;
            }
        }
    }

    /// <inheritdoc />
    public override void OnSuccess(FunctionExecutionArgs args)
    {
        // Every handler runs here; Return does not stop the loop.
        foreach (var handler in _handlers)
        {
            handler.OnSuccess(args);
        }
    }

    /// <inheritdoc />
    public override void OnException(FunctionExecutionArgs args)
    {
        // The first handler that handles the exception wins, and later handlers do not see it.
        foreach (var handler in _handlers)
        {
            handler.OnException(args);

            if (args.FlowBehavior == FlowBehavior.Return)
            {
                break;
            }
        }
    }

    /// <inheritdoc />
    public override void OnExit(FunctionExecutionArgs args)
    {
        // Reversed so exits unwind in the opposite order to entry, like nested scopes.
        for (var i = _handlers.Length - 1; i >= 0; i--)
        {
            _handlers[i].OnExit(args);
        }
    }
}
