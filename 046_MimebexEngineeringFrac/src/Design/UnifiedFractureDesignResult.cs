namespace Mimebex.Engineering.Frac.Design;

/// <summary>
/// Represents the result of a unified fracture design calculation.
/// </summary>
/// <param name="ProppantNumber">The proppant number, a non-dimensional parameter of the design.</param>
/// <param name="OptimalDimensionlessConductivity">The optimal dimensionless conductivity, which is a measure of the fracture's ability to conduct fluid flow relative to the reservoir's ability to supply fluid.</param>
/// <param name="OptimalFractureHalfLengthFeet">The optimal fracture half-length in feet.</param>
/// <param name="OptimalFractureWidthInches">The optimal fracture width in inches.</param>
/// <param name="MaximumDimensionlessProductivityIndex">The maximum dimensionless productivity index achieved by the optimal fracture design.</param>
public sealed record UnifiedFractureDesignResult(double ProppantNumber, double OptimalDimensionlessConductivity, double OptimalFractureHalfLengthFeet, double OptimalFractureWidthInches, double MaximumDimensionlessProductivityIndex);
