namespace Mimebex.XllExpress.Aspects.Handlers;

using ExcelDna.Registration;

/// <summary>
/// Fluent builder for constructing composite function execution handlers.
/// Similar to PostSharp's OnMethodBoundaryAspect composition.
/// </summary>
public class FunctionExecutionHandlerBuilder
{
    /// <summary>
    /// Handlers are kept in the order they are added, and Build passes them to the composite in
    /// that order. Duplicates are kept.
    /// </summary>
    private readonly List<IFunctionExecutionHandler> _handlers = [];

    /// <summary>
    /// Add comprehensive logging handler that logs all UDF calls, errors, and cache operations.
    /// Automatically tracks performance, cache hits/misses, and errors.
    /// </summary>
    public FunctionExecutionHandlerBuilder WithLogging()
    {
        return With(LoggingHandler.Instance);
    }

    /// <summary>
    /// Add validation handler.
    /// </summary>
    public FunctionExecutionHandlerBuilder WithValidation()
    {
        return With(ParameterValidationHandler.Instance);
    }

    /// <summary>
    /// Add error mapping handler.
    /// </summary>
    public FunctionExecutionHandlerBuilder WithErrorMapping()
    {
        return With(ErrorMappingHandler.Instance);
    }

    /// <summary>
    /// Add caching handler.
    /// </summary>
    public FunctionExecutionHandlerBuilder WithCaching()
    {
        return With(CachingHandler.Instance);
    }

    /// <summary>
    /// Add custom handler.
    /// </summary>
    public FunctionExecutionHandlerBuilder With(IFunctionExecutionHandler handler)
    {
        // Null is rejected here so the composite never receives a null handler. Each call returns
        // this builder so calls can be chained.
        _handlers.Add(handler ?? throw new ArgumentNullException(nameof(handler)));
        return this;
    }

    /// <summary>
    /// Build composite handler from registered handlers.
    /// </summary>
    public IFunctionExecutionHandler Build()
    {
        // ToArray copies the list, so handlers added after Build do not change a composite that
        // was already built.
        return new CompositeFunctionExecutionHandler(_handlers.ToArray());
    }

    /// <summary>
    /// Get count of registered handlers.
    /// </summary>
    public int Count => _handlers.Count;
}
