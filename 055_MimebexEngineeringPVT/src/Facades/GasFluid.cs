using System.Collections.Generic;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PVT.Correlations;

namespace Mimebex.Engineering.PVT.Facades;

/// <summary>
/// Immutable facade for dry gas / gas cap PVT reservoir analysis.
///
/// Delegates to the configured correlations and to GasVolumeFactor / GasDensity — does NOT reimplement formulas.
/// All calculations are dimensionally tagged via the Engineering Core measures.
/// </summary>
public class GasFluid
{
    public Core.Measures.GasSpecificGravity GasGravity { get; }
    public Temperature Temperature { get; }
    public GasCorrelationOptions Correlations { get; }

    /// <summary>
    /// Constructs a gas fluid at reservoir conditions.
    /// </summary>
    /// <param name="gasGravity">Gas specific gravity (air = 1.0).</param>
    /// <param name="temperature">Reservoir temperature in °F.</param>
    /// <param name="correlations">Optional correlation overrides. Defaults to DAK Z-factor + Lee μ.</param>
    public GasFluid(
        double gasGravity,
        double temperature,
        GasCorrelationOptions? correlations = null)
    {
        // Both inputs are checked before any property is assigned, so an out-of-range gravity or
        // temperature throws and no partial fluid is built.
        GravityBounds.Gas.Validate(gasGravity);
        TemperatureBounds.Reservoir.Validate(Temperature.FromDegF(temperature));

        GasGravity = GasSpecificGravity.From(gasGravity);
        Temperature = Temperature.FromDegF(temperature);
        // A null argument falls back to the default set, so Correlations is never null after
        // construction.
        Correlations = correlations ?? GasCorrelationOptions.Default;
    }

    // -------------------------------------------------------------------------
    // PROPERTY CALCULATIONS
    // -------------------------------------------------------------------------

    /// <summary>Gas compressibility factor Z at the given pressure.</summary>
    public GasCompressibilityFactor ZFactor(double pressure)
    {
        // Every public method takes pressure as a plain double in psi.
        var p = Core.Measures.Pressure.FromPsi(pressure);
        return Correlations.ZFactor(GasGravity, p, Temperature);
    }

    /// <summary>Gas formation volume factor Bg.</summary>
    public VolumeFactor Bg(double pressure)
    {
        var p = Core.Measures.Pressure.FromPsi(pressure);
        // Bg and Density both use Z from the configured correlation, so swapping the Z-factor
        // option changes all three results.
        var z = ZFactor(pressure);
        return GasVolumeFactor.Bg(p, Temperature, z);
    }

    /// <summary>Gas viscosity μg.</summary>
    public Viscosity Viscosity(double pressure)
    {
        var p = Core.Measures.Pressure.FromPsi(pressure);
        return Correlations.Viscosity(GasGravity, p, Temperature);
    }

    /// <summary>Gas density ρg.</summary>
    public Density Density(double pressure)
    {
        var p = Core.Measures.Pressure.FromPsi(pressure);
        var z = ZFactor(pressure);
        return Mimebex.Engineering.PVT.Correlations.GasDensity.Equation2(
            p, Temperature, GasGravity, z);
    }

    // -------------------------------------------------------------------------
    // TABLE GENERATOR
    // -------------------------------------------------------------------------

    /// <summary>
    /// Generates a gas PVT table from pressureMin to pressureMax (psi).
    /// </summary>
    /// <param name="pressureMin">Minimum pressure (psi).</param>
    /// <param name="pressureMax">Maximum pressure (psi).</param>
    /// <param name="points">Number of evenly spaced points. Minimum 2.</param>
    public IEnumerable<GasPvtProperties> GenerateTable(
        double pressureMin,
        double pressureMax,
        int points = 20)
    {
        // Because this is an iterator, the check runs on first enumeration, not when GenerateTable
        // is called. Fewer than two points would make the divisor below zero.
        Validate.That(points, nameof(points)).IsGreaterThan(1);

        // Example: 100 to 2000 psi with 20 points gives a step of 100 psi. If pressureMax is below
        // pressureMin, the step is negative and the table descends.
        double step = (pressureMax - pressureMin) / (points - 1);

        for (int i = 0; i < points; i++)
        {
            // Each pressure is computed from the index rather than by adding the step repeatedly,
            // so rounding does not build up and the last point lands on pressureMax.
            double p = pressureMin + i * step;
            yield return GetProperties(p);
        }
    }

    /// <summary>
    /// Computes all gas PVT properties at the given pressure.
    /// </summary>
    public GasPvtProperties GetProperties(double pressure)
    {
        var z = ZFactor(pressure);
        return new GasPvtProperties
        {
            Pressure = Core.Measures.Pressure.FromPsi(pressure),
            ZFactor = z,
            Bg = Bg(pressure),
            Viscosity = Viscosity(pressure),
            Density = Density(pressure)
        };
    }

    // -------------------------------------------------------------------------
    // COPY METHODS
    // -------------------------------------------------------------------------

    public GasFluid WithCorrelations(GasCorrelationOptions correlations)
        => new(GasGravity.Dmnl, Temperature.DegF, correlations);
}
