using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA.MathFunctions;

namespace Mimebex.Engineering.PTA.Models;

/// <summary>
/// A wellbore pressure model over the plain fluid, well and reservoir holders: it turns elapsed
/// time into tD, the storage coefficient into CD and a dimensionless drop into psi, all in oil
/// field units. The holders are mutable, so models validate them on every evaluation.
/// </summary>
public abstract class PtaModelBase
{
    protected PtaModelBase(Fluid fluid, Well well, Reservoir reservoir)
    {
        ArgumentNullException.ThrowIfNull(fluid);
        ArgumentNullException.ThrowIfNull(well);
        ArgumentNullException.ThrowIfNull(reservoir);
        Fluid = fluid;
        Well = well;
        Reservoir = reservoir;
    }

    public Fluid Fluid { get; }

    public Well Well { get; }

    public Reservoir Reservoir { get; }

    /// <summary>Wellbore pressure drop (psi) at <paramref name="time"/> hours of production at rate <paramref name="q"/> (STB/d).</summary>
    public abstract double PressureDrop(double time, double q);

    /// <summary>tD = 0.0002637·k·t/(φ·μ·ct·rw²).</summary>
    protected double Td(double time)
        => Dimensionless.Time(time, Reservoir.K, Reservoir.Porosity, Fluid.Ul, Reservoir.Ct, Well.Rw);

    /// <summary>CD = 0.8936·C/(φ·ct·h·rw²).</summary>
    protected double Cd()
        => Dimensionless.WellboreStorageCoefficient(Well.C, Reservoir.Porosity, Reservoir.Ct, Reservoir.H, Well.Rw);

    /// <summary>Δp = 141.2·q·B·μ·pD/(k·h). The rate keeps its sign, so injection gives a negative drop.</summary>
    protected double FromDimensionlessPressureDrop(double pd, double q)
        => Dimensionless.PressureGroup * q * Fluid.B * Fluid.Ul * pd / (Reservoir.K * Reservoir.H);

    /// <summary>Checks every property that enters tD, CD and the pressure scale.</summary>
    protected void ValidateProperties()
    {
        PermeabilityBounds.Positive.Validate(Reservoir.K, "reservoir.K");
        PorosityBounds.Positive.Validate(Reservoir.Porosity, "reservoir.Porosity");
        ReservoirLengthBounds.FormationThicknessPositive.Validate(Reservoir.H, "reservoir.H");
        CompressibilityBounds.Any.Validate(Reservoir.Ct, "reservoir.Ct");
        PtaFluidBounds.Viscosity.Validate(Fluid.Ul, "fluid.Ul");
        FvfBounds.Oil.Validate(Fluid.B, "fluid.B");
        ReservoirLengthBounds.WellboreRadiusPositive.Validate(Well.Rw, "well.Rw");
        StorageBounds.Wellbore.Validate(Well.C, "well.C");
        ProductionBounds.SkinFactor.Validate(Well.SkinFactor, "well.SkinFactor");
    }

    /// <summary>A NaN or infinite drop, or a negative drop on a positive rate, is refused.</summary>
    protected static double GuardDeltaP(double dp, double q)
    {
        if (!double.IsFinite(dp) || (q > 0 && dp < 0))
        {
            throw new ArgumentOutOfRangeException(nameof(q), dp,
                "Pressure drop on a positive rate must be a non-negative finite value.");
        }

        return dp;
    }
}
