namespace Mimebex.Calc.Core;

/// <summary>Argument passed to a native function at registry level — scalar value or range view.</summary>
public abstract record CalcFunctionArg
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so every argument is
    /// exactly one of Scalar, Range or Missing.
    /// </summary>
    private CalcFunctionArg() { }
    /// <summary>Scalar value (number, string, boolean, error, blank).</summary>
    public sealed record Scalar(object Value) : CalcFunctionArg;
    /// <summary>Range of values (1D or 2D).</summary>
    public sealed record Range(object[,] Values) : CalcFunctionArg;
    /// <summary>Optional argument omitted by the formula (e.g. <c>f(x,,z)</c>): the parameter still has a slot, but its value is "no value".</summary>
    public sealed record Missing : CalcFunctionArg;
}
