/*
 * Reservoir-scale ScalarBounds for permeability, lengths and storage. Each Positive variant raises
 * the lower limit from 0 to the class's 1e-15 Epsilon, so zero itself falls outside it. It names
 * the zero-inclusive bound as Wider, and that bound is declared above it because static fields
 * initialize in textual order.
 */
namespace Mimebex.Engineering.Core.Validation;

public static class PermeabilityBounds
{
    private const double Epsilon = 1e-15;

    public static readonly ScalarBounds Any =
        new("Permeability", "md", 0.0, 50_000.0);

    public static readonly ScalarBounds Positive =
        new("Permeability", "md", Epsilon, 50_000.0, Wider: Any);

    public static readonly ScalarBounds Matrix =
        new("Matrix Permeability", "md", 0.001, 10_000.0, 1.0, 1000.0, Wider: Any);

    /// <summary>
    /// There is no Wider here, and the 1e7 md upper limit is far past Any's 50,000 md, so fracture
    /// values are not tied to Any.
    /// </summary>
    public static readonly ScalarBounds Fracture =
        new("Fracture Permeability", "md", Epsilon, 1e7, 1000.0, 1e6);
}

public static class ReservoirLengthBounds
{
    private const double Epsilon = 1e-15;

    public static readonly ScalarBounds FormationThickness =
        new("Formation Thickness", "ft", 0.0, 2000.0);

    public static readonly ScalarBounds FormationThicknessPositive =
        new("Formation Thickness", "ft", Epsilon, 2000.0, 10.0, 500.0,
            Wider: FormationThickness);

    public static readonly ScalarBounds WellboreRadius =
        new("Wellbore Radius", "ft", 0.0, 2.0);

    public static readonly ScalarBounds WellboreRadiusPositive =
        new("Wellbore Radius", "ft", Epsilon, 2.0, 0.25, 0.5, Wider: WellboreRadius);

    public static readonly ScalarBounds Distance =
        new("Distance", "ft", 0.0, 1e5);

    public static readonly ScalarBounds DistancePositive =
        new("Distance", "ft", Epsilon, 1e5, Wider: Distance);
}

public static class StorageBounds
{
    public static readonly ScalarBounds Wellbore =
        new("Wellbore Storage", "bbl/psi", 0.0, 10.0, 0.001, 0.5);
}
