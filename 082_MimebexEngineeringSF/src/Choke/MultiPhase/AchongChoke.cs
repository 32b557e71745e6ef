namespace Mimebex.Engineering.SF.Choke.MultiPhase;

/// <summary>
/// Achong choke correlation for critical multiphase flow.
/// </summary>
/// <remarks>
/// The coefficient C used here is the reciprocal of the original coefficient 3.82.
/// </remarks>
public class AchongChoke : GilbertTypeChokeBase
{
    /// <summary>
    /// Stored as 3.82; CoefficientC returns its reciprocal, 1/3.82 ≈ 0.2618, so changing this value
    /// changes every result of the class.
    /// </summary>
    private const double OriginalCoefficient = 3.82;

    /// <inheritdoc />
    public override string Name => "Achong";

    /// <inheritdoc />
    protected override double CoefficientC => 1.0 / OriginalCoefficient;

    /// <inheritdoc />
    protected override double ExponentN => 0.65;

    /// <inheritdoc />
    protected override double ExponentP => 1.88;

    /// <summary>Calculates total liquid flow rate using the Achong correlation.</summary>
    /// <param name="wellheadPressure">Wellhead pressure in psia.</param>
    /// <param name="chokeDiameter">Choke (orifice) diameter in metres.</param>
    /// <param name="gasLiquidRatio">Gas-liquid ratio in sm³/sm³.</param>
    /// <returns>Total flow rate in sm³/day.</returns>
    public static double Rate(double wellheadPressure, double chokeDiameter, double gasLiquidRatio)
    {
        // Each static helper builds a fresh instance. The class has no fields, so nothing carries
        // over between calls.
        return new AchongChoke().FlowRate(wellheadPressure, chokeDiameter, gasLiquidRatio);
    }

    /// <summary>Calculates wellhead pressure using the Achong correlation.</summary>
    /// <param name="liquidRate">Liquid flow rate in sm³/day.</param>
    /// <param name="chokeDiameter">Choke (orifice) diameter in metres.</param>
    /// <param name="gasLiquidRatio">Gas-liquid ratio in sm³/sm³.</param>
    /// <returns>Wellhead pressure in psia.</returns>
    public static double Pressure(double liquidRate, double chokeDiameter, double gasLiquidRatio)
    {
        return new AchongChoke().WellheadPressure(liquidRate, chokeDiameter, gasLiquidRatio);
    }

    /// <summary>Calculates required choke diameter using the Achong correlation.</summary>
    /// <param name="wellheadPressure">Wellhead pressure in psia.</param>
    /// <param name="liquidRate">Liquid flow rate in sm³/day.</param>
    /// <param name="gasLiquidRatio">Gas-liquid ratio in sm³/sm³.</param>
    /// <returns>Choke diameter in metres.</returns>
    public static double Size(double wellheadPressure, double liquidRate, double gasLiquidRatio)
    {
        return new AchongChoke().ChokeDiameter(wellheadPressure, liquidRate, gasLiquidRatio);
    }
}
