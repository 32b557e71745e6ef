// Stand-in for Excel-DNA (ExcelDna.Integration.ExcelIntegration), which no registry here serves.
// Excel cannot run here. The handler registered here turns an exception escaping a worksheet
// function into the value the cell shows; the function registry (ExcelDna.Registration stand-in)
// and async observation use it the way Excel-DNA would.
namespace ExcelDna.Integration;

public delegate object UnhandledExceptionHandler(object exceptionObject);

public static class ExcelIntegration
{
    private static UnhandledExceptionHandler? _unhandledExceptionHandler;

    public static void RegisterUnhandledExceptionHandler(UnhandledExceptionHandler exceptionHandler) =>
        _unhandledExceptionHandler = exceptionHandler;

    /// <summary>The cell value for an exception no function handled: the registered handler's answer, else #VALUE!.</summary>
    internal static object HandleUnhandledException(Exception exception) =>
        _unhandledExceptionHandler is { } handler ? handler(exception) : ExcelError.ExcelErrorValue;
}
