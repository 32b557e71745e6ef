/*
 * Record that GasFluid.GetProperties fills with the typed gas results at one pressure; all five
 * values must be set when it is built.
 */
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.PVT.Facades;

/// <summary>Gas PVT properties at a single pressure point.</summary>
public record GasPvtProperties
{
    public required Pressure Pressure { get; init; }
    public required GasCompressibilityFactor ZFactor { get; init; }
    public required VolumeFactor Bg { get; init; }
    public required Viscosity Viscosity { get; init; }
    public required Density Density { get; init; }
}
