using Mimebex.Engineering.PVT.Correlations;

namespace Mimebex.Engineering.PVT.Facades;

/// <summary>
/// Correlation selection for gas PVT calculations.
/// Pass to GasFluid constructor to override correlation defaults.
/// </summary>
public record GasCorrelationOptions
{
    /// <summary>
    /// Both members are required, so a custom option set must name both correlations.
    /// </summary>
    public required ZFactorCorrelation ZFactor { get; init; }
    public required GasViscosityCorrelation Viscosity { get; init; }

    /// <summary>DAK Z-factor + Lee/Gonzalez/Eakin gas viscosity.</summary>
    public static GasCorrelationOptions DranchukAbouKassem => new()
    {
        ZFactor = GasZFactor.ByDranchukAbouKassem,
        Viscosity = GasViscosity.ByLGE4
    };

    /// <summary>
    /// This builds a new instance on every read. Record value equality still makes the instances
    /// compare equal.
    /// </summary>
    public static GasCorrelationOptions Default => DranchukAbouKassem;
}
