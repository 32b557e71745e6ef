/*
 * Input limits for production and transient-test work. ProductionBounds covers well parameters in
 * field units, PtaDimensionlessBounds covers dimensionless model variables and the Laplace
 * variable, and PtaFluidBounds covers pressure, viscosity and rate. Every entry is a ScalarBounds.
 * Where a quantity must be nonzero, the lower limit is the local 1e-15 Epsilon, and a Positive
 * variant names the zero-inclusive bound as Wider. That bound is declared earlier, so it is
 * already set when the later initializer reads it.
 */
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Bounds for production and well-test input parameters.
/// </summary>
public static class ProductionBounds
{
    /// <summary>
    /// Smallest lower limit for quantities that must exceed zero; each class in this file keeps its
    /// own copy.
    /// </summary>
    private const double Epsilon = 1e-15;

    /// <summary>
    /// Negative skin is admitted down to -100, while the narrower pair, -7 to 50, leans toward
    /// positive values.
    /// </summary>
    public static readonly ScalarBounds SkinFactor =
        new("Skin Factor", "dimensionless", -100.0, 100.0, -7.0, 50.0);

    public static readonly ScalarBounds FormationVolumeFactor =
        new("Formation Volume Factor", "bbl/STB", Epsilon, 10.0, 1.0, 2.0);

    public static readonly ScalarBounds Compressibility =
        new("Total Compressibility", "1/psi", Epsilon, 1.0);

    public static readonly ScalarBounds ZFactor =
        new("Z-Factor", "dimensionless", Epsilon, 5.0, 0.5, 1.0);

    /// <summary>
    /// Temperature is absolute (degR), so the lower limit is Epsilon rather than zero.
    /// </summary>
    public static readonly ScalarBounds Temperature =
        new("Temperature", "degR", Epsilon, 2000.0);

    public static readonly ScalarBounds NonDarcyCoefficient =
        new("Non-Darcy Coefficient", "d/mscf", 0.0, 1e6);

    public static readonly ScalarBounds ProductivityIndex =
        new("Productivity Index", "STB/(psi.d)", 0.0, 1e6);

    public static readonly ScalarBounds DrainageRadius =
        new("Drainage Radius", "ft", Epsilon, 1e5);

    public static readonly ScalarBounds DrainageArea =
        new("Drainage Area", "acre", 0.0, 1e5);

    /// <summary>
    /// FlowRate is declared before FlowRatePositive because the later initializer passes it as
    /// Wider; placed below it, FlowRate would still be null at that point.
    /// </summary>
    public static readonly ScalarBounds FlowRate =
        new("Flow Rate", "STB/d", 0.0, 1e9);

    public static readonly ScalarBounds GasFlowRate =
        new("Gas Flow Rate", "mscf/d", 0.0, 1e9);

    public static readonly ScalarBounds Time =
        new("Time", "h", 0.0, 1e12);

    public static readonly ScalarBounds Length =
        new("Length", "ft", 0.0, 1e6);

    public static readonly ScalarBounds LengthPositive =
        new("Length", "ft", Epsilon, 1e6, Wider: Length);

    public static readonly ScalarBounds FractureConductivity =
        new("Fracture Conductivity", "dimensionless", Epsilon, 1e6, 0.1, 100.0);

    public static readonly ScalarBounds FlowRatePositive =
        new("Flow Rate", "STB/d", Epsilon, 1e9, Wider: FlowRate);

    public static readonly ScalarBounds PerformanceCoefficient =
        new("Performance Coefficient", "STB/(d·psi^2n)", Epsilon, 1e6);

    /// <summary>Flow exponent, typically 0.7–0.9.</summary>
    public static readonly ScalarBounds FlowExponent =
        new("Flow Exponent", "dimensionless", 0.5, 1.0, 0.7, 0.9);
}

public static class PtaDimensionlessBounds
{
    private const double Epsilon = 1e-15;

    public static readonly ScalarBounds Pressure =
        new("Dimensionless Pressure", "-", 0.0, 1e10);

    public static readonly ScalarBounds Time =
        new("Dimensionless Time", "-", 0.0, 1e15);

    public static readonly ScalarBounds TimePositive =
        new("Dimensionless Time", "-", Epsilon, 1e15, Wider: Time);

    public static readonly ScalarBounds Radius =
        new("Dimensionless Radius", "-", 0.0, 1e10);

    public static readonly ScalarBounds Distance =
        new("Dimensionless Distance", "-", 0.0, 1e10);

    public static readonly ScalarBounds DistancePositive =
        new("Dimensionless Distance", "-", Epsilon, 1e10, Wider: Distance);

    public static readonly ScalarBounds Storage =
        new("Dimensionless Storage", "-", 0.0, 1e10);

    /// <summary>
    /// Starts at Epsilon so the Laplace variable stays strictly positive, and unlike the others it
    /// has no zero-inclusive twin.
    /// </summary>
    public static readonly ScalarBounds LaplaceS =
        new("Laplace Variable", "-", Epsilon, 1e15);
}

public static class PtaFluidBounds
{
    /// <summary>
    /// Serves as the lower limit for PositivePressure, Viscosity and FlowRate, so none of them
    /// admits zero.
    /// </summary>
    private const double Epsilon = 1e-15;

    /// <summary>General pressure value (0–30000 psi).</summary>
    public static readonly ScalarBounds Pressure =
        new("Pressure", "psi", 0.0, 30000.0);

    /// <summary>Strictly positive pressure for model inversions / divisions.</summary>
    public static readonly ScalarBounds PositivePressure =
        new("Pressure", "psi", Epsilon, 30000.0, Wider: Pressure);

    /// <summary>Dynamic viscosity (cP).</summary>
    public static readonly ScalarBounds Viscosity =
        new("Viscosity", "cP", Epsilon, 100000.0);

    /// <summary>Volumetric flow rate (STB/d).</summary>
    public static readonly ScalarBounds FlowRate =
        new("Flow Rate", "STB/d", Epsilon, 500000.0);
}
