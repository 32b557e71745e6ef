/*
 * Immutable value with value equality that pairs a fracture's length with its width at the well.
 */
namespace Mimebex.Engineering.Frac.Geometry;

public readonly record struct NordgrenNumericalFracture(
    double Length,
    double WellWidth);
