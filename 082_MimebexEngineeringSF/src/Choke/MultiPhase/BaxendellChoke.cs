namespace Mimebex.Engineering.SF.Choke.MultiPhase;

/// <summary>
/// Baxendell critical multiphase choke correlation.
/// </summary>
public class BaxendellChoke : GilbertTypeChokeBase
{
    /// <summary>
    /// Divisor of the correlation's original form; CoefficientC folds it into the shared power law.
    /// </summary>
    private const double OriginalCoefficient = 417.0;

    /// <summary>
    /// Correlation name.
    /// </summary>
    public override string Name => "Baxendell";

    /// <summary>
    /// Rewrites q = p·S^P / (417·(R/1000)^n) with R as given: 1000^0.546 ≈ 43.5, so C ≈ 0.104.
    /// </summary>
    protected override double CoefficientC => Math.Pow(1000.0, ExponentN) / OriginalCoefficient;
    protected override double ExponentN => 0.546;
    protected override double ExponentP => 1.93;

    /// <summary>
    /// Calculates liquid flow rate in bbl/day using Baxendell (4).
    /// </summary>
    public static double Rate(double wellheadPressure, double chokeDiameter, double gasLiquidRatio) =>
        new BaxendellChoke().FlowRate(wellheadPressure, chokeDiameter, gasLiquidRatio);

    /// <summary>
    /// Solves wellhead pressure in psia using Baxendell (5).
    /// </summary>
    public static double Pressure(double liquidRate, double chokeDiameter, double gasLiquidRatio) =>
        new BaxendellChoke().WellheadPressure(liquidRate, chokeDiameter, gasLiquidRatio);

    /// <summary>
    /// Solves actual choke diameter in inches using Baxendell (6).
    /// </summary>
    public static double Size(double wellheadPressure, double liquidRate, double gasLiquidRatio) =>
        new BaxendellChoke().ChokeDiameter(wellheadPressure, liquidRate, gasLiquidRatio);
}
