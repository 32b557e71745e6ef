// Stand-in for Excel-DNA (ExcelDna.Registration.ExcelRegistration), which no registry here serves.
// Excel cannot run here, so registering a function records it instead of handing it to Excel:
// ExcelRegistration.Registered lists what was registered, for a host program that plays Excel's
// part, and RegisteredFunction.Invoke calls one the way Excel-DNA would (arguments coerced to the
// declared parameter types, an escaping exception turned into a cell value by the handler
// registered with ExcelIntegration).
using System.Globalization;
using System.Linq.Expressions;
using ExcelDna.Integration;

namespace ExcelDna.Registration;

public static class ExcelRegistration
{
    private static readonly Lock Gate = new();
    private static readonly List<RegisteredFunction> Functions = [];

    /// <summary>Every function registered so far, in registration order (host-facing).</summary>
    public static IReadOnlyList<RegisteredFunction> Registered
    {
        get
        {
            using (Gate.EnterScope())
            {
                return Functions.ToArray();
            }
        }
    }

    /// <summary>Records each registration; a name registered again replaces the earlier function (names ignore case, as in Excel).</summary>
    public static void RegisterFunctions(IEnumerable<ExcelFunctionRegistration> registrationEntries)
    {
        foreach (var entry in registrationEntries)
        {
            var lambda = entry.FunctionLambda;
            var argumentNames = lambda.Parameters
                .Select((p, i) => i < entry.ParameterRegistrations.Count && !string.IsNullOrEmpty(entry.ParameterRegistrations[i].ArgumentAttribute.Name)
                    ? entry.ParameterRegistrations[i].ArgumentAttribute.Name!
                    : p.Name ?? $"arg{i + 1}")
                .ToArray();
            var function = new RegisteredFunction(
                entry.Name,
                entry.FunctionAttribute.Category ?? string.Empty,
                entry.FunctionAttribute.Description ?? string.Empty,
                argumentNames,
                lambda.Compile(),
                lambda.Parameters.Select(p => p.Type).ToArray());

            using (Gate.EnterScope())
            {
                Functions.RemoveAll(f => string.Equals(f.Name, function.Name, StringComparison.OrdinalIgnoreCase));
                Functions.Add(function);
            }
        }
    }
}

/// <summary>A function as registered: its description and the delegate Excel would call.</summary>
public sealed class RegisteredFunction
{
    private readonly Type[] _parameterTypes;

    internal RegisteredFunction(string name, string category, string description, IReadOnlyList<string> argumentNames, Delegate function, Type[] parameterTypes)
    {
        Name = name;
        Category = category;
        Description = description;
        ArgumentNames = argumentNames;
        Function = function;
        _parameterTypes = parameterTypes;
    }

    public string Name { get; }

    public string Category { get; }

    public string Description { get; }

    public IReadOnlyList<string> ArgumentNames { get; }

    private Delegate Function { get; }

    /// <summary>
    /// Calls the function with worksheet-style values (numbers as double, text, bool, object[,]
    /// ranges, ExcelError). Omitted trailing arguments arrive as ExcelMissing. An argument that
    /// cannot become its parameter's type gives #VALUE! without calling the function; an error
    /// value given for a typed parameter is the result, as in Excel.
    /// </summary>
    public object? Invoke(params object?[] arguments)
    {
        var converted = new object?[_parameterTypes.Length];
        for (int i = 0; i < _parameterTypes.Length; i++)
        {
            object value = i < arguments.Length ? arguments[i] ?? ExcelEmpty.Value : ExcelMissing.Value;
            Type type = _parameterTypes[i];
            if (type == typeof(object))
            {
                converted[i] = value;
                continue;
            }

            if (value is ExcelError error)
            {
                return error;
            }

            try
            {
                if (!TryCoerce(value, type, out converted[i]))
                {
                    return ExcelError.ExcelErrorValue;
                }
            }
            catch (Exception ex) when (ex is InvalidCastException or FormatException or OverflowException)
            {
                return ExcelError.ExcelErrorValue;
            }
        }

        try
        {
            return Function.DynamicInvoke(converted);
        }
        catch (System.Reflection.TargetInvocationException ex) when (ex.InnerException is not null)
        {
            return ExcelIntegration.HandleUnhandledException(ex.InnerException);
        }
    }

    private static bool TryCoerce(object value, Type type, out object? result)
    {
        result = null;
        bool blank = value is ExcelMissing or ExcelEmpty;
        if (type.IsInstanceOfType(value))
        {
            result = value;
            return true;
        }

        if (type == typeof(double))
        {
            result = blank ? 0d
                : value is bool flag ? (flag ? 1d : 0d)
                : value is string text ? (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) ? parsed : null)
                : value is IConvertible ? Convert.ToDouble(value, CultureInfo.InvariantCulture)
                : null;
            return result is not null;
        }

        if (type == typeof(string))
        {
            result = blank ? string.Empty
                : value is bool flag ? (flag ? "TRUE" : "FALSE")
                : Convert.ToString(value, CultureInfo.InvariantCulture);
            return result is not null;
        }

        if (type == typeof(bool))
        {
            result = blank ? false
                : value is string text ? (bool.TryParse(text, out bool parsed) ? parsed : null)
                : value is IConvertible ? Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0
                : null;
            return result is not null;
        }

        if (type == typeof(object[,]))
        {
            result = new[,] { { value } };
            return true;
        }

        if (value is IConvertible && !blank)
        {
            result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            return true;
        }

        return false;
    }
}
