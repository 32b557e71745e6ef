namespace Mimebex.Engineering.Thermodynamics.Flash;

/// <summary>
/// Immutable configuration options for the flash calculation algorithm.
/// This follows the recommendation to use a record for configuration,
/// which makes it thread-safe and allows "with" expressions for modifications.
/// </summary>
/// <param name="Tolerance">Convergence tolerance</param>
/// <param name="MaxIterations">Maximum Rachford-Rice iterations (successive-substitution outer loop)</param>
/// <param name="PerformStabilityTest">Whether to perform stability analysis</param>
/// <param name="MaxStabilityIterations">
/// Maximum successive-substitution iterations spent driving each Michelsen trial
/// to stationarity in the stability analysis (earlier/internal revisions
/// conflated <c>Rachford-Rice</c> and <c>Michelsen</c> iteration counts the
/// same way).
/// </param>
public record FlashOptions(
    double Tolerance = 1e-8,
    int MaxIterations = 100,
    bool PerformStabilityTest = false,
    int MaxStabilityIterations = 200)
{
    /// <summary>
    /// Flash options suitable for production process simulation.
    /// </summary>
    public static FlashOptions Production { get; } = new(
        Tolerance: 1e-8,
        MaxIterations: 100,
        PerformStabilityTest: true
    );

    /// <summary>
    /// Flash options optimized for speed with acceptable accuracy.
    /// </summary>
    public static FlashOptions FastApproximate { get; } = new(
        Tolerance: 1e-4,
        MaxIterations: 20,
        PerformStabilityTest: false
    );

    /// <summary>
    /// Flash options suitable for fluid-property / PVT generation
    /// (experiments, CVD/CCE, black-oil export, multiflash). Single-phase
    /// states are accepted at their reported phase — no forced 50/50 two-phase
    /// split — so liquid-only/gas-only states from an experiment schedule keep
    /// their identity across the pressure sweep.
    /// </summary>
    public static FlashOptions TwoPhase { get; } = new(
        Tolerance: 1e-8,
        MaxIterations: 200,
        PerformStabilityTest: false
    );
}
