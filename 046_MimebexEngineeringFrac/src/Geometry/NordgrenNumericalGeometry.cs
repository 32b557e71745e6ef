/*
 * Immutable value with value equality that pairs a half-length, named in feet, with a well width,
 * named in inches.
 */
namespace Mimebex.Engineering.Frac.Geometry;

public readonly record struct NordgrenNumericalGeometry(
    double HalfLengthFeet,
    double WellWidthInches);
