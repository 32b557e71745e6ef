using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PVT.Correlations;

namespace Mimebex.Engineering.PVT.Facades;

/// <summary>
/// Represents formation water at specific salinity and temperature.
/// </summary>
/// <remarks>
/// <para>
/// Pre-calculates atmospheric viscosity once at construction, enabling efficient
/// viscosity calculations at many reservoir pressures without redundant work.
/// </para>
/// <para>
/// Water is considered always undersaturated — only <see cref="Bw"/>,
/// <see cref="Viscosity"/>, and <see cref="Compressibility"/> are calculated.
/// </para>
/// </remarks>
public class WaterFluid
{
    /// <summary>
    /// Computed once in the constructor. It stays consistent because Temperature and Salinity are
    /// get-only.
    /// </summary>
    private readonly Viscosity _viscosityAtAtmospheric;

    /// <summary>
    /// Salinity of the formation water (weight percent NaCl equivalent).
    /// </summary>
    public Salinity Salinity { get; }

    /// <summary>
    /// Formation water temperature.
    /// </summary>
    public Temperature Temperature { get; }

    /// <summary>
    /// Creates a water fluid for PVT calculations.
    /// </summary>
    /// <param name="salinityPercent">Salinity as weight percent NaCl equivalent.</param>
    /// <param name="temperature">Temperature in degrees Fahrenheit.</param>
    public WaterFluid(double salinityPercent, double temperature)
    {
        // Both inputs are validated before any property is assigned, so bad input throws before
        // state is set.
        SalinityBounds.Any.Validate(Salinity.FromPercent(salinityPercent), "Salinity.FromPercent(salinityPercent)");
        TemperatureBounds.Reservoir.Validate(Temperature.FromDegF(temperature), "Temperature.FromDegF(temperature)");

        Salinity = Salinity.FromPercent(salinityPercent);
        Temperature = Temperature.FromDegF(temperature);

        // Pre-calculate atmospheric viscosity — reused across all pressure calculations
        _viscosityAtAtmospheric = WaterViscosity.AtAtmosphericPressureByMcCain(Temperature, Salinity);
    }

    /// <summary>
    /// Calculate water formation volume factor at a given pressure.
    /// </summary>
    /// <param name="pressure">Pressure in psia.</param>
    public VolumeFactor Bw(double pressure)
    {
        return WaterVolumeFactor.ByMcCain(Pressure.FromPsi(pressure), Temperature);
    }

    /// <summary>
    /// Calculate water viscosity at a given pressure.
    /// </summary>
    /// <param name="pressure">Pressure in psia.</param>
    public Viscosity Viscosity(double pressure)
    {
        // Temperature and salinity reach this result only through the stored atmospheric
        // viscosity.
        return WaterViscosity.ByMcCain(Pressure.FromPsi(pressure), _viscosityAtAtmospheric);
    }

    /// <summary>
    /// Calculate water compressibility at a given pressure.
    /// </summary>
    /// <param name="pressure">Pressure in psia.</param>
    public Compressibility Compressibility(double pressure)
    {
        return WaterCompressibility.UnderSaturatedByOsif(Pressure.FromPsi(pressure), Temperature, Salinity);
    }

    /// <summary>
    /// Get all water PVT properties at a given pressure.
    /// </summary>
    /// <param name="pressure">Pressure in psia.</param>
    public WaterPvtProperties GetProperties(double pressure)
    {
        return new WaterPvtProperties
        {
            Pressure = Pressure.FromPsi(pressure),
            Bw = Bw(pressure),
            Viscosity = Viscosity(pressure),
            Compressibility = Compressibility(pressure),
        };
    }

    /// <summary>
    /// Generate a complete water PVT table over a pressure range.
    /// </summary>
    /// <param name="pressureMin">Minimum pressure (psia).</param>
    /// <param name="pressureMax">Maximum pressure (psia).</param>
    /// <param name="points">Number of pressure points to calculate.</param>
    /// <returns>Enumerable of water PVT properties at each pressure point.</returns>
    public IEnumerable<WaterPvtProperties> GenerateTable(double pressureMin, double pressureMax, int points = 20)
    {
        // This method is an iterator, so the check runs only when enumeration starts, not at the
        // call. At least two points are needed so that points - 1 below is never zero.
        Validate.That((double)points, nameof(points)).IsGreaterThan(1);

        var step = (pressureMax - pressureMin) / (points - 1);

        for (var i = 0; i < points; i++)
        {
            // Computing each point from the start avoids rounding drift from repeated addition.
            // Both ends are included: 1000 to 3000 psia with 5 points gives a step of 500, so
            // 1000, 1500, 2000, 2500, 3000. If pressureMax is below pressureMin, the step is
            // negative and the table descends.
            var p = pressureMin + (i * step);
            yield return GetProperties(p);
        }
    }
}
