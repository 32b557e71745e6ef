namespace Mimebex.Engineering.MBE;

/// <summary>
/// A material-balance straight-line fit together with its precision: the volume read from the
/// line (for the p/z plot, the gas initially in place at the Gp intercept), the line's slope and
/// intercept, the standard error of each, R² and the number of surveys fitted.
/// </summary>
public sealed record MaterialBalanceFitDiagnostics
{
    public required double FittedValue { get; init; }
    public required double FittedValueStandardError { get; init; }
    public required double Slope { get; init; }
    public required double SlopeStandardError { get; init; }
    public required double Intercept { get; init; }
    public required double InterceptStandardError { get; init; }
    public required double RSquared { get; init; }
    public required int SurveyCount { get; init; }
}
