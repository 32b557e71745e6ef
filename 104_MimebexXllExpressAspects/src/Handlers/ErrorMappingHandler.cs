using ExcelDna.Registration;

namespace Mimebex.XllExpress.Aspects.Handlers;

/// <summary>
/// A handler that maps exceptions to specific Excel error results.
/// </summary>
/// <remarks>
/// Register exception type → Excel error mappings using the AddMapping method.
/// When an exception of a registered type is thrown, the handler will set the return value
/// to the corresponding Excel error.
/// </remarks>
public sealed class ErrorMappingHandler : FunctionExecutionHandler
{
    /// <summary>
    /// Maps exception types to Excel error values.
    /// </summary>
    public static Dictionary<Type, object> ErrorMap { get; set; } = new();

    /// <summary>
    /// Singleton instance of the error mapping handler.
    /// </summary>
    public static ErrorMappingHandler Instance { get; } = new();

    private ErrorMappingHandler()
    {
    }

    /// <summary>
    /// Clears all registered error mappings.
    /// </summary>
    public static void ClearErrorMap() => ErrorMap.Clear();

    /// <summary>
    /// Adds a mapping from an exception type to an Excel error value.
    /// </summary>
    /// <param name="exceptionType">The exception type to map.</param>
    /// <param name="excelError">The Excel error value to return (e.g., ExcelError.ExcelErrorValue).</param>
    public static void AddMapping(Type exceptionType, object excelError)
    {
        // A second mapping for the same type replaces the first.
        ErrorMap[exceptionType] = excelError;
    }

    /// <summary>
    /// Adds a mapping from an exception type to an Excel error value.
    /// </summary>
    /// <typeparam name="TException">The exception type to map.</typeparam>
    /// <param name="excelError">The Excel error value to return.</param>
    public static void AddMapping<TException>(object excelError)
        where TException : Exception
    {
        ErrorMap[typeof(TException)] = excelError;
    }

    /// <summary>
    /// Called when an unhandled exception occurs. Maps the exception to an Excel error if registered.
    /// </summary>
    /// <param name="args">The function execution arguments.</param>
    public override void OnException(FunctionExecutionArgs args)
    {
        // An exception can map only to a non-null entry here; without an exception nothing is
        // changed.
        if (args.Exception == null)
            return;

        var exceptionType = args.Exception.GetType();

        // Exact type match only. A mapping for ArgumentException does not apply to an
        // ArgumentNullException.
        if (ErrorMap.TryGetValue(exceptionType, out var excelError))
        {
            args.ReturnValue = excelError;
            // Return makes the mapped error the cell result instead of rethrowing. Unmapped
            // exceptions are left to other handlers.
            args.FlowBehavior = FlowBehavior.Return;
        }
    }
}
