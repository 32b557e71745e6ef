/*
 * Wraps a calculation outcome as either a typed value or an Excel-style error carrying a code and
 * a readable message. FromValue sorts the runtime type into a type tag and turns recognized error
 * strings into error results. FromError builds errors directly, and FromWarning adds a warning on
 * top of FromValue's result.
 */
using System.Text.Json.Serialization;

namespace Mimebex.Calc.Core;

public sealed record CalcResult
{
    public object? Value { get; init; }
    public string? Type { get; init; }
    public string? Error { get; init; }
    public string? Code { get; init; }
    public string? Message { get; init; }
    public string? Warning { get; init; }

    /// <summary>
    /// Kept off the JSON output; it is for in-process use only.
    /// </summary>
    [JsonIgnore]
    public Exception? Exception { get; init; }

    /// <summary>
    /// A warning does not affect this, so a result that carries only a warning still counts as
    /// successful.
    /// </summary>
    public bool Success => Error == null;

    public static CalcResult FromValue(object? value)
    {
        // For example, 3.5 maps to "number", "#DIV/0!" to "error", and "#ABC" to "string" because
        // it is not in the known list.
        var type = value switch
        {
            double or int or long or float or decimal => "number",
            object[,] or object[] => "array",
            string s when IsExcelError(s) => "error",
            string => "string",
            bool => "boolean",
            null => "null",
            _ => "unknown"
        };

        // Error strings go into Error rather than Value, so Value stays null.
        if (type == "error" && value is string errStr)
            return new CalcResult { Error = errStr, Code = CalcErrorCodes.OfError(errStr), Message = DescribeError(errStr), Type = "error" };

        return new CalcResult { Value = value, Type = type };
    }

    public static CalcResult FromError(string error, string? message = null)
        => new()
        {
            Error = error,
            Code = CalcErrorCodes.OfError(error),
            Message = message ?? DescribeError(error),
            Type = "error"
        };

    /// <summary>
    /// If value is an error string, the result is an error that also carries the warning, so
    /// Success is false.
    /// </summary>
    public static CalcResult FromWarning(object? value, string warning)
        => FromValue(value) with { Warning = warning };

    /// <summary>
    /// Only an exact match of one of these codes counts as an error.
    /// </summary>
    private static bool IsExcelError(string value) =>
        value.StartsWith("#") && (value == "#VALUE!" || value == "#DIV/0!" || value == "#NAME?" ||
        value == "#REF!" || value == "#NUM!" || value == "#N/A" || value == "#NULL!" ||
        value == "#ERROR" || value == "#CALC!");

    public static string DescribeError(string error) => error switch
    {
        "#VALUE!" => "Invalid value in calculation",
        "#DIV/0!" => "Division by zero",
        "#NAME?" => "Unrecognized function or name",
        "#REF!" => "Invalid cell reference",
        "#NUM!" => "Invalid numeric value",
        "#N/A" => "Value not available",
        "#NULL!" => "Incorrect range operator",
        "#CALC!" => "Calculation error",
        "#ERROR" => "General calculation error",
        _ => "Unknown error"
    };
}
