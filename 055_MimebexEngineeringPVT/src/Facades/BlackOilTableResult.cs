using System.Collections.Generic;
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.PVT.Facades;

/// <summary>A single pressure station in the black oil PVT table.</summary>
public record BlackOilTableRow
{
    /// <summary>
    /// Because IsSaturated holds at P ≤ Pb, the bubble point row has both IsSaturated and
    /// IsBubblePoint set.
    /// </summary>
    public required Pressure Pressure { get; init; }
    /// <summary>Solution GOR at this pressure.</summary>
    public required SolutionRelation Rs { get; init; }
    /// <summary>
    /// Bo and Bg share the VolumeFactor type, so the compiler will not catch the two being swapped
    /// in an initializer.
    /// </summary>
    public required VolumeFactor Bo { get; init; }
    public required VolumeFactor Bg { get; init; }
    public required Viscosity Viscosity { get; init; }
    public required Compressibility Compressibility { get; init; }
    /// <summary>True when P ≤ Pb (oil is saturated with gas).</summary>
    public required bool IsSaturated { get; init; }
    /// <summary>True when this row is the bubble point station.</summary>
    public required bool IsBubblePoint { get; init; }
}

/// <summary>Complete result of a black oil PVT table.</summary>
public record BlackOilTableResult
{
    /// <summary>
    /// Ordered list of pressure stations.
    /// </summary>
    public required IReadOnlyList<BlackOilTableRow> Rows { get; init; }

    /// <summary>Bubble point pressure.</summary>
    public required Pressure BubblePoint { get; init; }

    /// <summary>Calculated solution GOR at bubble point.</summary>
    public required SolutionRelation Rsb { get; init; }

    /// <summary>Solution GOR at the bubble point pressure.</summary>
    public required SolutionRelation RsAtBubblePoint { get; init; }

    /// <summary>
    /// Residual from the Rsb calculation.
    /// </summary>
    public required double RsbResidual { get; init; }
}
