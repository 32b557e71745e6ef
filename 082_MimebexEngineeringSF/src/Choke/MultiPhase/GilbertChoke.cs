namespace Mimebex.Engineering.SF.Choke.MultiPhase;

/// <summary>
/// Gilbert critical multiphase choke correlation.
/// </summary>
public class GilbertChoke : GilbertTypeChokeBase
{
    /// <summary>
    /// Divisor of the correlation's original form; CoefficientC folds it into the shared power law.
    /// </summary>
    private const double OriginalCoefficient = 435.0;

    /// <summary>
    /// Correlation name.
    /// </summary>
    public override string Name => "Gilbert";

    /// <summary>
    /// Rewrites q = p·S^P / (435·(R/1000)^n) with R as given: 1000^0.546 ≈ 43.5, so C ≈ 0.100,
    /// about 4% below Baxendell's for equal inputs.
    /// </summary>
    protected override double CoefficientC => Math.Pow(1000.0, ExponentN) / OriginalCoefficient;
    protected override double ExponentN => 0.546;
    protected override double ExponentP => 1.89;

    /// <summary>
    /// Calculates liquid flow rate in bbl/day using Gilbert (1).
    /// </summary>
    public static double Rate(double wellheadPressure, double chokeDiameter, double gasLiquidRatio) =>
        new GilbertChoke().FlowRate(wellheadPressure, chokeDiameter, gasLiquidRatio);

    /// <summary>
    /// Solves wellhead pressure in psia using Gilbert (2).
    /// </summary>
    public static double Pressure(double liquidRate, double chokeDiameter, double gasLiquidRatio) =>
        new GilbertChoke().WellheadPressure(liquidRate, chokeDiameter, gasLiquidRatio);

    /// <summary>
    /// Solves actual choke diameter in inches using Gilbert (3).
    /// </summary>
    public static double Size(double wellheadPressure, double liquidRate, double gasLiquidRatio) =>
        new GilbertChoke().ChokeDiameter(wellheadPressure, liquidRate, gasLiquidRatio);

    /// <summary>
    /// Rounds up to the next 1/64 inch.
    /// </summary>
    public static int SizeIn64ths(double wellheadPressure, double liquidRate, double gasLiquidRatio) =>
        new GilbertChoke().ChokeSizeIn64ths(wellheadPressure, liquidRate, gasLiquidRatio);
}
