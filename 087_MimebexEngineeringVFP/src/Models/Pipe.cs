using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.VFP.Models;

/// <summary>A constant-diameter segment of tubing used by the VFP curve generator.</summary>
public class Pipe(
    Length length,
    Angle angle,
    Roughness roughness,
    Length innerDiameter)
{
    public Length Length { get; } = length;
    public Roughness Roughness { get; } = roughness;
    public Angle Angle { get; } = angle;
    public Length InnerDiameter { get; } = innerDiameter;
}

/// <summary>A <see cref="Pipe"/> of uniform temperature gradient between inlet and outlet references.</summary>
public class ThermoPipe(
    Length length,
    Angle angle,
    Roughness roughness,
    Length innerDiameter,
    Temperature inletTemperature,
    Temperature outletTemperature) : Pipe(length, angle, roughness, innerDiameter)
{
    /// <summary>
    /// Only the temperatures are null-checked here; the base Pipe accepts its arguments without
    /// checks.
    /// </summary>
    public Temperature InletTemperature { get; } =
        inletTemperature ?? throw new ArgumentNullException(nameof(inletTemperature));
    public Temperature OutletTemperature { get; } =
        outletTemperature ?? throw new ArgumentNullException(nameof(outletTemperature));

    /// <summary>
    /// Assumes a linear profile, so the middle equals the mean of the two ends whichever end is
    /// inlet.
    /// </summary>
    public Temperature MidTemperature =>
        TemperatureProfile.Mean(OutletTemperature, InletTemperature);
}

/// <summary>Mean and linearly-interpolated temperature helpers used by <see cref="ThermoPipe"/>.</summary>
internal static class TemperatureProfile
{
    /// <summary>
    /// Averaging in °F gives the same temperature as averaging in °R because the scales differ only
    /// by an offset, e.g. 100 °F and 200 °F give 150 °F.
    /// </summary>
    public static Temperature Mean(Temperature a, Temperature b) =>
        Temperature.FromDegF((a.DegF + b.DegF) / 2.0);

    /// <summary>
    /// Fraction 0 returns from and 1 returns to. Values outside 0..1 are not clamped and
    /// extrapolate along the same line.
    /// </summary>
    public static Temperature Along(Temperature from, Temperature to, double fraction) =>
        Temperature.FromDegF(from.DegF + (to.DegF - from.DegF) * fraction);
}
