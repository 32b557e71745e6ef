/*
 * Immutable record carrying pressure, water formation volume factor, viscosity and
 * compressibility, all required at initialisation.
 */
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.PVT.Facades;

public record WaterPvtProperties
{
    public required Pressure Pressure { get; init; }
    public required VolumeFactor Bw { get; init; }
    public required Viscosity Viscosity { get; init; }
    public required Compressibility Compressibility { get; init; }
}
