namespace Mimebex.Engineering.SF.Choke.MultiPhase;

/// <summary>
/// Pilehvari critical multiphase choke correlation.
/// </summary>
public class PilehvariChoke : GilbertTypeChokeBase
{
    private const double OriginalCoefficient = 46.67;

    /// <summary>
    /// Correlation name.
    /// </summary>
    public override string Name => "Pilehvari";

    /// <summary>
    /// No 1000 scaling here, so GLR enters as given: q = p·S^2.11 / (46.67·R^0.313).
    /// </summary>
    protected override double CoefficientC => 1.0 / OriginalCoefficient;
    protected override double ExponentN => 0.313;
    protected override double ExponentP => 2.11;

    /// <summary>
    /// Calculates liquid flow rate in bbl/day using Pilehvari (19).
    /// </summary>
    public static double Rate(double wellheadPressure, double chokeDiameter, double gasLiquidRatio) =>
        new PilehvariChoke().FlowRate(wellheadPressure, chokeDiameter, gasLiquidRatio);

    /// <summary>
    /// Solves wellhead pressure in psia using Pilehvari (20).
    /// </summary>
    public static double Pressure(double liquidRate, double chokeDiameter, double gasLiquidRatio) =>
        new PilehvariChoke().WellheadPressure(liquidRate, chokeDiameter, gasLiquidRatio);

    /// <summary>
    /// Solves actual choke diameter in inches using Pilehvari (21).
    /// </summary>
    public static double Size(double wellheadPressure, double liquidRate, double gasLiquidRatio) =>
        new PilehvariChoke().ChokeDiameter(wellheadPressure, liquidRate, gasLiquidRatio);
}
