namespace Mimebex.Engineering.SF.Pipeline.TwoPhase;

/// <summary>
/// Immutable Dukler (1964) two-phase flow state at one point of a pipe segment.
/// </summary>
public sealed record DuklerFlowState
{
    /// <summary>
    /// Validation happens once here, so a state that exists always satisfies DuklerCorrelation's
    /// input rules. Diameter is in inches, densities are in lb/ft³, and viscosities are in
    /// centipoise.
    /// </summary>
    public DuklerFlowState(
        double gasRate,
        double gasSpecificGravity,
        double liquidRate,
        double pipeDiameter,
        double gasDensity,
        double liquidDensity,
        double gasViscosity,
        double liquidViscosity)
    {
        DuklerCorrelation.ValidateInputs(
            gasRate, gasSpecificGravity, liquidRate, pipeDiameter,
            gasDensity, liquidDensity, gasViscosity, liquidViscosity);

        // Values are stored as given; derived quantities such as holdup are recomputed by each
        // caller.
        GasRate = gasRate;
        GasSpecificGravity = gasSpecificGravity;
        LiquidRate = liquidRate;
        PipeDiameter = pipeDiameter;
        GasDensity = gasDensity;
        LiquidDensity = liquidDensity;
        GasViscosity = gasViscosity;
        LiquidViscosity = liquidViscosity;
    }

    /// <summary>
    /// Gas rate — storage basis.
    /// </summary>
    public double GasRate { get; }

    /// <summary>
    /// Gas specific gravity (–).
    /// </summary>
    public double GasSpecificGravity { get; }

    /// <summary>
    /// Liquid rate — storage basis.
    /// </summary>
    public double LiquidRate { get; }

    /// <summary>
    /// Pipe inside diameter (inches) — storage basis.
    /// </summary>
    public double PipeDiameter { get; }

    /// <summary>
    /// Gas density (lb/ft³).
    /// </summary>
    public double GasDensity { get; }

    /// <summary>
    /// Liquid density (lb/ft³).
    /// </summary>
    public double LiquidDensity { get; }

    /// <summary>
    /// Gas viscosity (centipoise) — storage basis.
    /// </summary>
    public double GasViscosity { get; }

    /// <summary>
    /// Liquid viscosity (centipoise) — storage basis.
    /// </summary>
    public double LiquidViscosity { get; }
}
