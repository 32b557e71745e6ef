/*
 * Screens steam gravity override with the van Lookeren method. A cold-water-equivalent injection
 * rate and a steam quality become a vapor mass rate in kg/s, which feeds the dimensionless shape
 * factor A in SI units for radial or linear flow. A is then used to solve for the override
 * coefficient m and the vertical sweep. Evaluate chains OverrideCoefficient and VerticalSweep into
 * a SteamOverrideReport, and EvaluateRadial computes A before doing the same. No state is kept
 * beyond constants, and inputs are checked against bound sets before any arithmetic.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Numerics;
using Mimebex.Numerics.RootFinding;

namespace Mimebex.Engineering.EoR.Steam;

/// <summary>
/// Reservoir lithology screen for steam EOR.
/// </summary>
public enum ReservoirLithology
{
    Sandstone,
    Carbonate,
    Other
}

/// <summary>
/// Steam geometry used for the gravity override calculation.
/// </summary>
public enum SteamFlowGeometry
{
    Radial,
    Linear
}

/// <summary>
/// van Lookeren screening constants and solvers.
/// </summary>
public static class VanLookerenOverride
{
    public const double GravitySi = 9.80665;
    /// <summary>
    /// Converts millidarcy to square metres so that A stays dimensionless when every other input is
    /// in SI.
    /// </summary>
    public const double SquareMetresPerMilliDarcy = 9.869233E-16;
    public const double CubicMetresPerBarrel = 0.158987294928;
    public const double SecondsPerDay = 86400.0;

    /// <summary>
    /// Shape factor A = sqrt[mu_s*q / (pi*(rho_o-rho_s)*g*h^2*k_s*rho_s)].
    /// </summary>
    public static double ShapeFactorRadial(
        double steamInjectionCweBblPerDay,
        double quality,
        Viscosity steamViscosity,
        Density steamDensity,
        Density oilDensity,
        double steamPermeabilityMilliDarcy,
        Length thickness)
    {
        // A width of 1.0 with pi in the denominator turns the shared formula into the radial form,
        // because the width factor then has no effect.
        return ShapeFactorFromSi(
            VaporMassRateKgPerS(steamInjectionCweBblPerDay, quality),
            steamViscosity,
            steamDensity,
            oilDensity,
            steamPermeabilityMilliDarcy,
            thickness,
            piInDenominator: true,
            linearWidthMetres: 1.0);
    }

    /// <summary>
    /// Shape factor A = sqrt[mu_s*q / ((rho_o-rho_s)*g*h^2*k_s*rho_s*w)].
    /// </summary>
    public static double ShapeFactorLinear(
        double steamInjectionCweBblPerDay,
        double quality,
        Viscosity steamViscosity,
        Density steamDensity,
        Density oilDensity,
        double steamPermeabilityMilliDarcy,
        Length thickness,
        Length width)
    {
        // Width is validated in feet, but the formula receives it in metres.
        SteamBounds.LinearWidthFt.Validate(width.Feet, "width.Feet");

        return ShapeFactorFromSi(
            VaporMassRateKgPerS(steamInjectionCweBblPerDay, quality),
            steamViscosity,
            steamDensity,
            oilDensity,
            steamPermeabilityMilliDarcy,
            thickness,
            piInDenominator: false,
            linearWidthMetres: width.Metres);
    }

    /// <summary>
    /// Solves ln(m) - 0.5 + 0.5/m^2 = (1 - M*)/A^2 for m = L/L0.
    /// </summary>
    public static double OverrideCoefficient(double shapeFactor, double mobilityRatio = 0.0)
    {
        SteamBounds.ShapeFactor.Validate(shapeFactor, nameof(shapeFactor));
        SteamBounds.OverrideMobilityRatio.Validate(mobilityRatio, nameof(mobilityRatio));

        // With A = 1 and M* = 0 the target is 1. With M* = 1 the target is 0, so the next check
        // returns m = 1, meaning no override.
        double target = (1.0 - mobilityRatio) / (shapeFactor * shapeFactor);
        // Catches targets that are zero, tiny or negative, where m = 1 already satisfies the
        // equation to within rounding.
        if (target <= 1.0E-14)
        {
            return 1.0;
        }

        double maxM = SteamBounds.OverrideCoefficient.Max;
        // This is the residual at the upper bound of m. If it is negative, the root lies past the
        // allowed range, so the result is capped at maxM.
        double minimum = OverrideResidual(maxM, target);
        if (minimum < 0.0)
        {
            return maxM;
        }

        // The bracket [1, maxM] holds a sign change: the residual is -target < 0 at m = 1 and
        // non-negative at maxM.
        SolverResult root = Solver.FindRoot(m => OverrideResidual(m, target), 1.0, maxM, SolverOptions.HighPrecision);
        if (!root.Converged)
        {
            throw new ConvergenceException(
                $"van Lookeren override coefficient did not converge for A={shapeFactor}, M*={mobilityRatio}.");
        }

        // Keeps a root that lands slightly below 1 through solver tolerance from leaving the valid
        // range.
        double m = Math.Max(1.0, root.Value);
        SteamBounds.OverrideCoefficient.Validate(m, nameof(m));
        return m;
    }

    /// <summary>
    /// Ev = (1 + 1/m + 1/m^2)/3.
    /// </summary>
    public static double VerticalSweep(double overrideCoefficient)
    {
        SteamBounds.OverrideCoefficient.Validate(overrideCoefficient, nameof(overrideCoefficient));

        // For m = 2, Ev = (1 + 0.5 + 0.25) / 3 ≈ 0.583. For m = 1, Ev = 1. As m grows, Ev
        // approaches 1/3.
        double inverse = 1.0 / overrideCoefficient;
        double ev = (1.0 + inverse + inverse * inverse) / 3.0;
        SteamBounds.VerticalSweep.Validate(ev, nameof(ev));
        return ev;
    }

    public static double SteamZoneThicknessRatio(double shapeFactor, double radiusOverTopRadius, double mobilityRatio = 0.0)
    {
        SteamBounds.ShapeFactor.Validate(shapeFactor, nameof(shapeFactor));
        SteamBounds.RadiusRatio.Validate(radiusOverTopRadius, nameof(radiusOverTopRadius));
        SteamBounds.OverrideMobilityRatio.Validate(mobilityRatio, nameof(mobilityRatio));

        double m = OverrideCoefficient(shapeFactor, mobilityRatio);
        // Radius ratios inside 1/m get the full thickness (1.0), and ratios at or beyond 1 get
        // zero. When M* is 1 or more, m is 1, so one of these returns always fires before the
        // division by 1 - M*.
        double radiusAtTop = 1.0 / m;
        if (radiusOverTopRadius <= radiusAtTop)
        {
            return 1.0;
        }

        if (radiusOverTopRadius >= 1.0)
        {
            return 0.0;
        }

        double radius = radiusOverTopRadius;
        // This expression is zero at r = 1 and positive for r < 1. The thickness ratio
        // A*sqrt(value/(1 - M*)) is then clamped to [0, 1].
        double value = Math.Log(1.0 / radius) - 0.5 + 0.5 * radius * radius;
        if (value <= 0.0)
        {
            return 0.0;
        }

        return Math.Clamp(shapeFactor * Math.Sqrt(value / (1.0 - mobilityRatio)), 0.0, 1.0);
    }

    public static SteamOverrideReport Evaluate(double shapeFactor, SteamFlowGeometry geometry = SteamFlowGeometry.Radial, double mobilityRatio = 0.0)
    {
        double m = OverrideCoefficient(shapeFactor, mobilityRatio);
        double ev = VerticalSweep(m);
        return new SteamOverrideReport(geometry, shapeFactor, mobilityRatio, m, ev);
    }

    public static SteamOverrideReport EvaluateRadial(
        double steamInjectionCweBblPerDay,
        double quality,
        Viscosity steamViscosity,
        Density steamDensity,
        Density oilDensity,
        double steamPermeabilityMilliDarcy,
        Length thickness,
        double mobilityRatio = 0.0)
    {
        double a = ShapeFactorRadial(
            steamInjectionCweBblPerDay,
            quality,
            steamViscosity,
            steamDensity,
            oilDensity,
            steamPermeabilityMilliDarcy,
            thickness);
        return Evaluate(a, SteamFlowGeometry.Radial, mobilityRatio);
    }

    private static double VaporMassRateKgPerS(double steamInjectionCweBblPerDay, double quality)
    {
        SteamBounds.SteamInjectionCweBblPerDay.Validate(steamInjectionCweBblPerDay, nameof(steamInjectionCweBblPerDay));
        SteamBounds.SteamQuality.Validate(quality, nameof(quality));
        // bbl/d × quality × water density × m³/bbl ÷ s/day gives kg/s of vapor. For example, 1000
        // bbl/d at quality 0.8 with a water density of 1000 kg/m³ gives about 1.47 kg/s.
        return steamInjectionCweBblPerDay * quality * Density.WaterDensitySc.KgPerM3 * CubicMetresPerBarrel / SecondsPerDay;
    }

    private static double ShapeFactorFromSi(
        double vaporMassRateKgPerS,
        Viscosity steamViscosity,
        Density steamDensity,
        Density oilDensity,
        double steamPermeabilityMilliDarcy,
        Length thickness,
        bool piInDenominator,
        double linearWidthMetres)
    {
        ViscosityBounds.Gas.Validate(steamViscosity, nameof(steamViscosity));
        DensityBounds.Gas.Validate(steamDensity, nameof(steamDensity));
        DensityBounds.Oil.Validate(oilDensity, nameof(oilDensity));
        PermeabilityBounds.Positive.Validate(steamPermeabilityMilliDarcy, nameof(steamPermeabilityMilliDarcy));
        if (thickness.Feet <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(thickness), thickness.Feet, "Thickness must be positive, [ft].");
        }

        // A non-positive oil-steam density contrast would make the denominator zero or negative,
        // so it is rejected before use.
        double densityContrast = oilDensity.KgPerM3 - steamDensity.KgPerM3;
        if (densityContrast <= 0.0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(oilDensity),
                densityContrast,
                "Oil density must exceed steam density for steam override, [kg/m3].");
        }

        // Converts centipoise to Pa·s (1 cP = 0.001 Pa·s).
        double viscositySi = steamViscosity.CP * 0.001;
        double permeabilitySi = steamPermeabilityMilliDarcy * SquareMetresPerMilliDarcy;
        double thicknessSi = thickness.Metres;
        // In the radial case linearWidthMetres is 1.0, so only the linear form is scaled by width.
        double denominator = densityContrast * GravitySi * thicknessSi * thicknessSi *
                             permeabilitySi * steamDensity.KgPerM3 * linearWidthMetres;
        if (piInDenominator)
        {
            denominator *= Math.PI;
        }

        double a = Math.Sqrt(viscositySi * vaporMassRateKgPerS / denominator);
        SteamBounds.ShapeFactor.Validate(a, "a");
        return a;
    }

    private static double OverrideResidual(double m, double target)
    {
        // Equals -target at m = 1 and rises for m > 1, since its derivative 1/m - 1/m³ is positive
        // there. This gives a single root in the bracket.
        return Math.Log(m) - 0.5 + 0.5 / (m * m) - target;
    }
}
