/*
 * Publishes shared, read-only limit objects for flow, pipe and fluid-mechanics inputs, grouped by
 * quantity into static classes. Unit-typed entries are MeasureBounds: they read the measure in the
 * named unit through the given accessor, apply any Wider parent first, then their own hard range,
 * and use the operational pair only for a Check warning. Dimensionless entries use ScalarBounds.
 * Static fields initialize in textual order, so each Wider bound is declared above the field that
 * names it.
 */
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.Core.Validation;

public static class DischargeCoefficientBounds
{
    public static readonly ScalarBounds Any =
        new("Discharge Coefficient", "-", 0.3, 2.0, 0.6, 1.0);
}

public static class SpecificHeatRatioBounds
{
    public static readonly ScalarBounds Any =
        new("Specific-Heat Ratio", "-", 1.05, 1.67, 1.2, 1.4);
}

public static class PolytropicExponentBounds
{
    public static readonly ScalarBounds Any =
        new("Polytropic Exponent", "-", 1.01, 1.67, 1.02, 1.3);
}

public static class EfficiencyBounds
{
    public static readonly ScalarBounds Pipeline =
        new("Pipeline Efficiency", "fraction", 1e-15, 1.0, 0.8, 1.0);
}

public static class TransmissionFactorBounds
{
    public static readonly ScalarBounds Aga =
        new("AGA Transmission Factor", "-", 4.0, 30.0, 15.0, 22.0);
}

public static class FlowRateBounds
{
    /// <summary>
    /// Gas and GasMscf share a name but read different units, and their maxima agree: 10,000
    /// mmscf/d equals 10,000,000 mscf/d, so both accept the same physical rates.
    /// </summary>
    public static readonly MeasureBounds<FlowRate> Liquid =
        new("Liquid Flow Rate", q => q.BblPerD, "bbl/d", 0.0, 500_000.0);

    public static readonly MeasureBounds<FlowRate> Gas =
        new("Gas Flow Rate", q => q.MmscfPerD, "mmscf/d", 0.0, 10_000.0);

    public static readonly MeasureBounds<FlowRate> GasMscf =
        new("Gas Flow Rate", q => q.MscfPerD, "mscf/d", 0.0, 10_000_000.0);
}

public static class LengthBounds
{
    public static readonly MeasureBounds<Length> Diameter =
        new("Pipe Diameter", d => d.Inches, "in", 0.0, 100.0);

    public static readonly MeasureBounds<Length> PipeLength =
        new("Pipe Length", l => l.Feet, "ft", 0.0, 100_000.0);

    /// <summary>
    /// Validate runs Diameter first, then this range, whose lower edge 0.015625 in is exactly 1/64
    /// in. For example, 3 in passes Diameter but fails here. A value of 1.5 in passes both, and
    /// Check returns a warning because it lies above the 1.0 in operational maximum.
    /// </summary>
    public static readonly MeasureBounds<Length> ChokeDiameter =
        new("Choke Diameter", d => d.Inches, "in", 0.0156250, 2.0,
            OperationalMin: 0.125, OperationalMax: 1.0, Wider: Diameter);

    public static readonly MeasureBounds<Length> Transmission =
        new("Transmission Length", l => l.Miles, "mi", 0.01, 1_000.0, OperationalMin: 1, OperationalMax: 100);

    public static readonly MeasureBounds<Length> AbsoluteRoughness =
        new("Absolute Roughness", l => l.Inches, "in", 0.0, 0.5, OperationalMin: 0.00006, OperationalMax: 0.01);
}

public static class ReynoldsNumberBounds
{
    public static readonly ScalarBounds Any =
        new("Reynolds Number", "-", 0.0, 1e12);
}

public static class EffectiveRoughnessBounds
{
    public static readonly ScalarBounds Any =
        new("Effective Roughness", "-", 0.0, 0.5, 0.0, 0.05);
}

public static class FrictionFactorBounds
{
    public static readonly ScalarBounds Any =
        new("Friction Factor", "-", 0.0, double.MaxValue);
    public static readonly ScalarBounds Moody =
        new("Moody Friction Factor", "-", 0.0, double.MaxValue, 0.008, 0.05);
}

public static class RoughnessBounds
{
    public static readonly ScalarBounds Any =
        new("Pipe Roughness", "-", 0.0, 0.1);
}

public static class PressureGradientBounds
{
    /// <summary>
    /// This is a property rather than a field, so it returns the accessor no matter where it sits
    /// among the field initializers.
    /// </summary>
    private static Func<PressureGradient, double> PsiPerFt => pg => pg.PsiPerFt;

    public static readonly MeasureBounds<PressureGradient> Any =
        new("Pressure Gradient", PsiPerFt, "psi/ft", -10.0, 10.0);

    /// <summary>
    /// The hard range matches Any's, so Validate accepts the same values. Only Check differs: it
    /// warns for, say, 0.8 psi/ft, which lies outside the 0.01 to 0.5 operational span.
    /// </summary>
    public static readonly MeasureBounds<PressureGradient> MultiPhase =
        new("Multi-Phase Pressure Gradient", PsiPerFt, "psi/ft", -10.0, 10.0,
            OperationalMin: 0.01, OperationalMax: 0.5, Wider: Any);
}

public static class VelocityBounds
{
    public static readonly MeasureBounds<Velocity> Any =
        new("Flow Velocity", v => v.FtPerS, "ft/s", 0.0, 1000.0);
}
