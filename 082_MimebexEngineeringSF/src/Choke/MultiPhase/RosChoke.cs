namespace Mimebex.Engineering.SF.Choke.MultiPhase;

/// <summary>
/// Ros critical multiphase choke correlation.
/// </summary>
public class RosChoke : GilbertTypeChokeBase
{
    private const double OriginalCoefficient = 17.4;

    /// <summary>
    /// Correlation name.
    /// </summary>
    public override string Name => "Ros";

    /// <summary>
    /// q = p·S² / (17.4·√R), so the rate grows with choke area and falls with the square root of
    /// GLR.
    /// </summary>
    protected override double CoefficientC => 1.0 / OriginalCoefficient;
    protected override double ExponentN => 0.5;
    protected override double ExponentP => 2.0;

    /// <summary>
    /// Calculates liquid flow rate in bbl/day using Ros (16).
    /// </summary>
    public static double Rate(double wellheadPressure, double chokeDiameter, double gasLiquidRatio) =>
        new RosChoke().FlowRate(wellheadPressure, chokeDiameter, gasLiquidRatio);

    /// <summary>
    /// Solves wellhead pressure in psia using Ros (17).
    /// </summary>
    public static double Pressure(double liquidRate, double chokeDiameter, double gasLiquidRatio) =>
        new RosChoke().WellheadPressure(liquidRate, chokeDiameter, gasLiquidRatio);

    /// <summary>
    /// Solves actual choke diameter in inches using Ros (18).
    /// </summary>
    public static double Size(double wellheadPressure, double liquidRate, double gasLiquidRatio) =>
        new RosChoke().ChokeDiameter(wellheadPressure, liquidRate, gasLiquidRatio);
}
