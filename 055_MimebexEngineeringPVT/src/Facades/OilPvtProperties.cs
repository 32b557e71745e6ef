using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.PVT.Facades;

/// <summary>
/// Calculated PVT properties for oil at a specific pressure.
/// </summary>
public record OilPvtProperties
{
    /// <summary>
    /// The pressure at which these properties were calculated.
    /// </summary>
    public required Pressure Pressure { get; init; }

    /// <summary>
    /// Solution Gas-Oil ratio at this pressure.
    /// </summary>
    public required SolutionRelation Rs { get; init; }

    /// <summary>
    /// Oil formation volume factor at this pressure.
    /// </summary>
    public required VolumeFactor Bo { get; init; }

    /// <summary>
    /// Oil viscosity at this pressure.
    /// </summary>
    public required Viscosity Viscosity { get; init; }

    /// <summary>
    /// Oil density at this pressure (at reservoir temperature).
    /// </summary>
    public required Density Density { get; init; }

    /// <summary>
    /// Oil compressibility at this pressure.
    /// </summary>
    public Compressibility Compressibility { get; init; }

    /// <summary>
    /// Whether the oil is saturated at this pressure (at or below bubble point).
    /// </summary>
    public required bool IsSaturated { get; init; }
}
