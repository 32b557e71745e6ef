// Stand-in for Excel-DNA (ExcelDna.Registration.ExcelFunctionRegistration and friends), which no
// registry here serves; Excel cannot run here. A registration pairs the lambda Excel calls with
// the function's and its arguments' descriptions.
using System.Linq.Expressions;
using ExcelDna.Integration;

namespace ExcelDna.Registration;

/// <summary>What a handler selector may ask about the function it chooses a handler for.</summary>
public interface IExcelFunctionInfo
{
    List<object> CustomAttributes { get; }
}

public class ExcelFunctionRegistration : IExcelFunctionInfo
{
    public ExcelFunctionRegistration(
        LambdaExpression functionLambda,
        ExcelFunctionAttribute functionAttribute,
        IEnumerable<ExcelParameterRegistration> parameterRegistrations)
    {
        FunctionLambda = functionLambda ?? throw new ArgumentNullException(nameof(functionLambda));
        FunctionAttribute = functionAttribute ?? throw new ArgumentNullException(nameof(functionAttribute));
        ParameterRegistrations = parameterRegistrations?.ToList() ?? throw new ArgumentNullException(nameof(parameterRegistrations));
    }

    /// <summary>The lambda Excel calls; wrapping it (execution handlers) replaces it.</summary>
    public LambdaExpression FunctionLambda { get; set; }

    public ExcelFunctionAttribute FunctionAttribute { get; }

    /// <summary>One entry a lambda parameter, in the lambda's parameter order.</summary>
    public List<ExcelParameterRegistration> ParameterRegistrations { get; }

    /// <summary>Attributes carried for handler selectors; none unless added.</summary>
    public List<object> CustomAttributes { get; } = [];

    /// <summary>The name the function is registered under in Excel.</summary>
    internal string Name =>
        string.IsNullOrEmpty(FunctionAttribute.Name) ? FunctionLambda.Name ?? string.Empty : FunctionAttribute.Name;
}

public class ExcelParameterRegistration
{
    public ExcelParameterRegistration(ExcelArgumentAttribute argumentAttribute) =>
        ArgumentAttribute = argumentAttribute ?? throw new ArgumentNullException(nameof(argumentAttribute));

    public ExcelArgumentAttribute ArgumentAttribute { get; }
}
