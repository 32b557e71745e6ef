/*
 * Immutable settings record with defaults for phase-envelope tracing: point count, starting and
 * maximum pressure, minimum temperature, convergence tolerance, iteration cap and an optional
 * critical-point solver.
 */
using Mimebex.Engineering.Thermodynamics.Abstractions;

namespace Mimebex.Engineering.Thermodynamics.Envelopes;

/// <summary>
/// Options controlling the Michelson method (or any other strategies).
/// </summary>
public sealed record PhaseEnvelopeOptions
{
    public int NumberOfPoints { get; init; } = 100;
    public double Pstart { get; init; } = 1e5;
    public double Pmax { get; init; } = 5e7;
    public double Tmin { get; init; } = 100;
    public double Tolerance { get; init; } = 1e-8;
    public int MaxIterations { get; init; } = 50;
    /// <summary>
    /// Unlike the other settings, this has no default, so it stays null unless set.
    /// </summary>
    public ICriticalPointSolver? CriticalPointSolver { get; init; }
}
