using System.Collections.Concurrent;
using System.Reflection;
using System.Xml;
using Mimebex.Excel.Functions.Core.Services;
using Mimebex.Operations.Core;

// ReSharper disable CheckNamespace
namespace Mimebex.Excel.Functions.Core;
#pragma warning restore CheckNamespace

#region Attributes

/// <summary>
/// Marks a method as a spreadsheet function. GetFromMethodInfo fills in the names, category and
/// parameter list from reflection and, when needed, from XML documentation.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class ExcelUDF : Attribute
{
    /// <summary>
    /// This is static, so one provider is shared by every lookup in the process until
    /// ResetXmlDocumentationProvider clears it.
    /// </summary>
    public static IXmlDocumentationProvider? XmlDocumentationProvider { get; set; }
    
    public static void ResetXmlDocumentationProvider()
    {
        XmlDocumentationProvider = null;
    }

    public string FunctionName { get; private set; } = null!;

    /// <summary>
    /// This stays null until it is set, and GetFromMethodInfo relies on that to fall back to the
    /// method name.
    /// </summary>
    string? _unicodeName;

    public string UnicodeName
    {
        get => _unicodeName!;
        set => _unicodeName = value;
    }

    /// <summary>
    /// A string containing the category name for this function in the Function Wizard. For example, "Engineering". See this C++ example on https://msdn.microsoft.com/en-us/library/office/bb687900.aspx.
    /// </summary>
    public string CategoryName { get; set; } = null!;

    /// <summary>
    /// Description of the Excel function. This may be optionally inferred from an XML member definition instead.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// A string specifying the custom help file and context ID of a pop-up Help topic to be associated with the Function Wizard entry for this function. See this C++ example on https://msdn.microsoft.com/en-us/library/office/bb687900.aspx.
    /// </summary>
    public string? HelpTopicId { get; set; }

    /// <summary>
    /// Indicates whether the function is hidden from showing in the Excel Insert Function dialog. When this is false, the function wizard dialog will list this function under it's category.
    /// </summary>
    public bool IsHidden { get; set; }

    /// <summary>
    /// Indicates whether this is a macro type registration. Usually set in conjunction with XlCommand.
    /// Functions registered as macro type do not appear in the Excel Insert Function dialog.
    /// </summary>
    public bool IsMacro { get; set; }

    /// <summary>
    /// Indicates whether this function is thread safe. When it is, Excel may call this function on a background thread. Excel will pass a certain invalid handle to the XlCall.Excel function (xlGetHwnd) which must be handled in a special way. Set to true by default.
    /// </summary>
    public bool IsThreadSafe { get; set; }

    /// <summary>
    /// Indicates whether this function is volatile - which, if true, means Excel will recalculate this functions every time the worksheet is calculated!
    /// </summary>
    public bool IsVolatile { get; set; }

    /// <summary>
    /// This property causes IntelliSense to show the .NET return type of the function when the function is used as an Excel formula! 
    /// </summary>
    public Type? LogicalReturnType { get; set; }

    /// <summary>
    /// Indicates how an array result of this function should be spilled across cells in Microsoft Excel.
    /// </summary>
    public SpillOrientation Spill { get; set; }

    public List<ExcelUDFParameter> ExcelUdfParameters { get; private set; } = null!;

    public ExcelUDF()
    {
        // Functions are thread safe unless an attribute sets this to false.
        IsThreadSafe = true;
    }

    public static ExcelUDF GetFromMethodInfo(MethodInfo methodInfo)
    {
        var excelUdfAttribute = GetAttribute<ExcelUDF>(methodInfo);
        // After these two lines FunctionName and UnicodeName are both set. A method Pmt without a
        // UnicodeName gets "Pmt" for both.
        excelUdfAttribute.FunctionName = excelUdfAttribute.UnicodeName ?? methodInfo.Name;
        excelUdfAttribute.UnicodeName ??= excelUdfAttribute.FunctionName;

        // An unset category becomes an empty string, so callers never see null.
        excelUdfAttribute.CategoryName ??= string.Empty;

        // The parameter list is rebuilt on each call, so calling this again does not add duplicate
        // entries.
        excelUdfAttribute.ExcelUdfParameters = new List<ExcelUDFParameter>();

        foreach (var parameterInfo in methodInfo.GetParameters())
        {
            var excelFunctionParameterAttribute = Attribute.GetCustomAttributes(parameterInfo, typeof(ExcelUDFParameter), true)
                .OfType<ExcelUDFParameter>()
                .FirstOrDefault();

            // ParameterName takes the attribute's UnicodeName when there is one. XML param
            // elements are matched against this name, so a renamed parameter does not pick up a
            // param written under its CLR name.
            var name = excelFunctionParameterAttribute?.UnicodeName ?? parameterInfo.Name;

            var excelUdfParameter = new ExcelUDFParameter
            {
                ParameterName = name!,
                UnicodeName = name!,
                Description = excelFunctionParameterAttribute?.Description,
                LogicalType = excelFunctionParameterAttribute?.LogicalType
            };

            excelUdfAttribute.ExcelUdfParameters.Add(excelUdfParameter);
        }

        // XML is read only when the attribute has no Description. In that case the parameter
        // descriptions also come only from the attributes.
        if (excelUdfAttribute.Description == null)
        {
            var xmlElement = GetXmlDocumentation(methodInfo);

            if (xmlElement is not null)
            {
                PopulateFromXml(excelUdfAttribute, xmlElement);
            }
        }

        return excelUdfAttribute;
    }

    static void PopulateFromXml(ExcelUDF excelUDF, XmlElement xmlElement)
    {
        foreach (XmlElement childNode in xmlElement.ChildNodes)
        {
            var nodeText = childNode.InnerText.Trim();

            // replace whitespaces (tabs, newlines, etc) with a single space
            nodeText = System.Text.RegularExpressions.Regex.Replace(nodeText, @"\s+", " ");

            // Tag names are matched without regard to case. Every tag other than summary and param
            // is ignored.
            switch (childNode.Name.ToLower())
            {
                case "summary":
                    // Only the first summary is used; any later summary element is skipped.
                    if (excelUDF.Description is not null) continue;

                    excelUDF.Description = nodeText;
                    break;

                case "param":

                    var paramName = childNode.GetAttribute("name");
                    var parameter = excelUDF.ExcelUdfParameters.FirstOrDefault(p => p.ParameterName == paramName);
                    // A description from a parameter attribute takes precedence over the XML text.
                    if (parameter is not null && parameter.Description is null)
                    {
                        parameter.Description = nodeText;
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Inherited attributes are included and only the first match is returned.
    /// </summary>
    static T? GetAttribute<T>(MethodInfo methodInfo) where T : Attribute
    {
        return Attribute.GetCustomAttributes(methodInfo, typeof(T), true).OfType<T>().FirstOrDefault();
    }

    static XmlElement? GetXmlDocumentation(MethodInfo methodInfo)
    {
        return XmlDocumentationProvider == null
            ? null
            : XmlDocumentationProvider.GetXmlFromMember(methodInfo);
    }
}

[AttributeUsage(AttributeTargets.Parameter)]
public class ExcelUDFParameter : Attribute
{
    public string ParameterName { get; set; } = null!;
    public string UnicodeName { get; set; } = null!;
    public string? Description { get; set; } = null!;
    public Type? LogicalType { get; set; }

    /// <summary>
    /// Maps a Sandcastle/Microsoft parameter XML element to an <c>ExcelUDFParameter</c>.
    /// </summary>
    /// <example>&lt;param name="Payment"&gt;Text for a tool tip.&lt;/param&gt;</example>
    public static ExcelUDFParameter GetFromXml(XmlElement xmlElement)
    {
        var parameterName = xmlElement.GetAttribute("name");
        // Only the ends are trimmed here; inner runs of whitespace are not collapsed as they are
        // in PopulateFromXml.
        var description = xmlElement.InnerText.Trim();

        return new ExcelUDFParameter
        {
            ParameterName = parameterName,
            Description = description,
            UnicodeName = parameterName
        };
    }
}
#endregion

#region Host and services

public class FunctionService : IFunctionService
{
    private readonly Mimebex.Calc.Core.IFormulaCalculationEngine _formulaEngine;
    private readonly Dictionary<string, Mimebex.Calc.Core.CalcFunction> _functionsByName;

    public FunctionService(IEnumerable<Mimebex.Calc.Core.CalcFunction> calcFunctions, Mimebex.Calc.Core.IFormulaCalculationEngine formulaEngine)
    {
        ArgumentNullException.ThrowIfNull(calcFunctions);
        _formulaEngine = formulaEngine ?? throw new ArgumentNullException(nameof(formulaEngine));
        // Names are looked up without regard to case. ToDictionary throws if two functions share a
        // name that differs only in case.
        _functionsByName = calcFunctions.ToDictionary(f => f.Name, StringComparer.OrdinalIgnoreCase);
    }

    public Task<Result<Dtos.CalcFormulaResult>> CalculateFunction(
        string functionName,
        Dictionary<string, object?> parameters,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(functionName))
        {
            return Task.FromResult(
                Result<Dtos.CalcFormulaResult>.Fail("Function name is required") with { ErrorCode = "invalid_argument" });
        }

        if (!_functionsByName.TryGetValue(functionName, out var fn))
        {
            return Task.FromResult(
                Result<Dtos.CalcFormulaResult>.Fail($"Function '{functionName}' not found") with { ErrorCode = "not_found" });
        }

        try
        {
            var ctx = new Mimebex.Calc.Core.CalcFunctionContext { Cancellation = ct };
            // A ReflectionCalcFunction receives its arguments by name. Any other function receives
            // them by position, in the order the dictionary enumerates them, and the keys are
            // dropped.
            Mimebex.Calc.Core.CalcResult computed = fn is ReflectionCalcFunction openSerial
                ? openSerial.ExecuteByName(parameters, ctx)
                : fn.Execute(MapDictToPositional(parameters), ctx);

            if (!computed.Success)
            {
                // For the failure text, Message is used first, then Error, then a generic message.
                return Task.FromResult(
                    Result<Dtos.CalcFormulaResult>.Fail(computed.Message ?? computed.Error ?? "Calculation failed") with
                    {
                        Exception = computed.Exception,
                        ErrorCode = computed.Code
                    });
            }

            return Task.FromResult(Result<Dtos.CalcFormulaResult>.Ok(ToDto(computed)));
        }
        catch (OperationCanceledException)
        {
            // The method is not async, so cancellation propagates straight to the caller as an
            // exception instead of being wrapped in an "internal" failure.
            throw;
        }
        catch (Exception ex)
        {
            return Task.FromResult(
                Result<Dtos.CalcFormulaResult>.Fail($"Calculation error: {ex.Message}", ex) with { ErrorCode = "internal" });
        }
    }

    public Task<Result<Dtos.CalcFormulaResult>> CalculateFormula(string formula, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(formula))
        {
            return Task.FromResult(
                Result<Dtos.CalcFormulaResult>.Fail("Formula is required") with { ErrorCode = "invalid_argument" });
        }

        try
        {
            // The formula is evaluated against an empty workbook context, not against any caller
            // workbook.
            var computed = _formulaEngine.Calculate(formula, Mimebex.Calc.Core.CalcWorkbookContext.Empty, ct);
            if (!computed.Success)
            {
                return Task.FromResult(
                    Result<Dtos.CalcFormulaResult>.Fail(computed.Message ?? computed.Error ?? "Calculation failed") with
                    {
                        Exception = computed.Exception,
                        ErrorCode = computed.Code
                    });
            }

            return Task.FromResult(Result<Dtos.CalcFormulaResult>.Ok(ToDto(computed)));
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            return Task.FromResult(
                Result<Dtos.CalcFormulaResult>.Fail($"Calculation error: {ex.Message}", ex) with { ErrorCode = "internal" });
        }
    }

    private static Dtos.CalcFormulaResult ToDto(Mimebex.Calc.Core.CalcResult result)
    {
        // Any array counts as an array result, whether it is a two-dimensional range or a
        // one-dimensional array.
        var isArray = result.Value is object?[,] or Array;
        var display = CalcValueFormatter.Format(result.Value);
        return new Dtos.CalcFormulaResult(result.Value, display, isArray, null);
    }

    private static IReadOnlyList<Mimebex.Calc.Core.CalcFunctionArg> MapDictToPositional(IReadOnlyDictionary<string, object?> parameters)
    {
        var args = new Mimebex.Calc.Core.CalcFunctionArg[parameters.Count];
        var i = 0;
        foreach (var (_, value) in parameters)
        {
            // A null value becomes Missing and a two-dimensional object grid becomes Range.
            // Everything else, including a one-dimensional array, is passed as a Scalar.
            args[i++] = value switch
            {
                null => new Mimebex.Calc.Core.CalcFunctionArg.Missing(),
                object?[,] grid => new Mimebex.Calc.Core.CalcFunctionArg.Range(grid),
                _ => new Mimebex.Calc.Core.CalcFunctionArg.Scalar(value)
            };
        }

        return args;
    }
}
#endregion
