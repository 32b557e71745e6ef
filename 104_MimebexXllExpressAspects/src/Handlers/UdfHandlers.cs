namespace Mimebex.XllExpress.Aspects.Handlers;

using ExcelDna.Registration;
using ExcelDna.Integration;
using Mimebex.Excel.Functions.Core;

/// <summary>
/// Central registry for all function execution handlers in the algorithms library.
/// Provides selector-based handler assignment (standard vs memoized).
/// </summary>
public static class UdfHandlers
{
    /// <summary>
    /// Standard handler for regular functions with logging, validation, and error mapping.
    /// </summary>
    public static IFunctionExecutionHandler Standard { get; } = new FunctionExecutionHandlerBuilder()
        .WithLogging()
        .WithValidation()
        .WithErrorMapping()
        .Build();

    /// <summary>
    /// Memoized handler for functions requiring caching with logging, validation, and error mapping.
    /// </summary>
    public static IFunctionExecutionHandler Memoized { get; } = new FunctionExecutionHandlerBuilder()
        .WithLogging()
        .WithValidation()
        .WithErrorMapping()
        .WithCaching()
        .Build();

    /// <summary>
    /// Handler selector method. Returns memoized handler for [Memoized] attributes, standard handler otherwise.
    /// </summary>
    [ExcelFunctionExecutionHandlerSelector]
    public static IFunctionExecutionHandler Selector(IExcelFunctionInfo functionInfo)
    {
        // Only the presence of MemoizedAttribute decides the chain. The attribute's values are not
        // read.
        var isMemoized = functionInfo.CustomAttributes.OfType<MemoizedAttribute>().Any();
        // Both chains are single instances, built once during static initialization and shared by
        // every function.
        return isMemoized ? Memoized : Standard;
    }
}
