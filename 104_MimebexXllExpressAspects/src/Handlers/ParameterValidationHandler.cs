namespace Mimebex.XllExpress.Aspects.Handlers;

using ExcelDna.Registration;

/// <summary>
/// Handler that validates parameter types before UDF execution.
/// Uses FunctionParameterTypeMap for explicit type validation.
/// </summary>
public sealed class ParameterValidationHandler : FunctionExecutionHandler
{
    /// <summary>
    /// This map is static and shared by every chain. Keys are exact function names compared
    /// ordinally, so the match is case-sensitive.
    /// </summary>
    private static readonly Dictionary<string, Type[]> _parameterTypes = [];

    /// <summary>
    /// Gets the singleton instance of ParameterValidationHandler.
    /// </summary>
    public static ParameterValidationHandler Instance { get; } = new();

    private ParameterValidationHandler()
    {
    }

    /// <summary>
    /// Register explicit parameter types for a function.
    /// </summary>
    /// <param name="functionName">Name of the function.</param>
    /// <param name="logicalTypes">Logical C# types for validation.</param>
    public static void Register(string functionName, Type[] logicalTypes)
    {
        // Registering the same name again replaces its earlier types.
        _parameterTypes[functionName] = logicalTypes;
    }

    /// <summary>
    /// Check if a function has registered parameter types.
    /// </summary>
    /// <param name="functionName">Name of the function to check.</param>
    /// <returns>True if function has registered types.</returns>
    public static bool HasRegistration(string functionName) => _parameterTypes.ContainsKey(functionName);

    /// <summary>
    /// Clear all parameter registrations.
    /// </summary>
    public static void ClearRegistrations() => _parameterTypes.Clear();

    public override void OnEntry(FunctionExecutionArgs args)
    {
        // Functions with no registration, or with null Arguments, run without any checks.
        if (_parameterTypes.TryGetValue(args.FunctionName, out var expectedTypes) &&
            args.Arguments is not null)
        {
            ValidateParameters(args.FunctionName, args.Arguments, expectedTypes);
        }
    }

    private static void ValidateParameters(string funcName, object[] actual, Type[] expected)
    {
        // Only positions present in both arrays are checked. With 3 arguments and 2 types, only
        // indices 0 and 1 are checked.
        for (var i = 0; i < Math.Min(actual.Length, expected.Length); i++)
        {
            if (expected[i] is null)
            {
                // A null entry in the expected types accepts any value at that position.
                continue; // Accept anything
            }

            var value = actual[i];
            var expectedType = expected[i];

            if (!IsCompatible(value, expectedType, out var errorDetail))
            {
                throw new ArgumentException(
                    $"Parameter {i} of {funcName}: expected {GetTypeName(expectedType)}, " +
                    $"got {value?.GetType().Name ?? "null"}. {errorDetail}");
            }
        }
    }

    private static bool IsCompatible(object? actual, Type logicalType, out string errorDetail)
    {
        errorDetail = string.Empty;

        // Null always fails, even when the expected type is a reference type.
        if (actual is null)
        {
            errorDetail = "Value is null";
            return false;
        }

        if (logicalType == typeof(double[]))
        {
            // A logical double[] must arrive as a raw Excel range of type object[,], not as a
            // double[].
            if (actual is not object[,] range)
            {
                errorDetail = "Expected Excel range (object[,])";
                return false;
            }

            var rows = range.GetLength(0);
            var cols = range.GetLength(1);

            // Check if it's actually a 1D array (single row or single column)
            if (rows != 1 && cols != 1)
            {
                // 1x5, 5x1 and 1x1 ranges pass, but a 2x3 range fails here.
                errorDetail = $"Array must be 1D (single row or column), got {rows}x{cols}";
                return false;
            }

            for (var r = 0; r < rows; r++)
            {
                for (var c = 0; c < cols; c++)
                {
                    var cell = range[r, c];
                    // Every cell must be numeric. One text cell or any other type fails the whole
                    // range.
                    if (cell is not (double or int or float or decimal))
                    {
                        errorDetail = $"Array contains non-numeric value at [{r},{c}]";
                        return false;
                    }
                }
            }
            return true;
        }

        if (logicalType == typeof(double))
        {
            // int, float and decimal are accepted as well, and the value is not converted.
            if (actual is double or int or float or decimal)
            {
                return true;
            }
            errorDetail = "Expected numeric value";
            return false;
        }

        if (logicalType == typeof(string))
        {
            if (actual is string)
            {
                return true;
            }
            errorDetail = "Expected string value";
            return false;
        }

        // For other types, use standard assignment compatibility
        if (logicalType.IsInstanceOfType(actual))
        {
            // Subclasses and interface implementations of the expected type pass.
            return true;
        }

        errorDetail = "Type mismatch";
        return false;
    }

    private static string GetTypeName(Type type)
    {
        if (type == typeof(double[]))
        {
            return "1D numeric array";
        }
        if (type == typeof(double))
        {
            return "numeric value";
        }
        if (type == typeof(string))
        {
            return "string";
        }
        // Other types show only their short name, without a namespace.
        return type.Name;
    }
}
