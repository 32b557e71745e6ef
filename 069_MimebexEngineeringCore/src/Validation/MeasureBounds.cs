using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Validation bounds for a unit-typed <see cref="MeasureBase"/> property (Length,
/// Pressure, FlowRate, InterfacialTension, ...). Values are checked in the bound's
/// display unit: set <c>Min</c>/<c>Max</c> in that unit (inclusive). An optional
/// parent bound is checked before this one.
/// </summary>
public sealed record MeasureBounds<T> where T : MeasureBase
{
    /// <summary>
    /// Applies at both Min and Max; the typical edges and IsTypical compare exactly, with no
    /// allowance.
    /// </summary>
    private const long UlpTolerance = 32;

    private readonly Func<T, double> _accessor;

    public string Name { get; }
    public double Min { get; init; }
    public double Max { get; init; }
    public double? TypicalMin { get; }
    public double? TypicalMax { get; }
    public string Unit { get; }
    public MeasureBounds<T>? Parent { get; init; }

    /// <summary>
    /// The accessor must return the value in the unit named by unit. Min, Max and the typical edges
    /// are compared with its result, while Unit only appears in messages. The constructor does not
    /// check that min &lt;= max or that the typical range lies inside it.
    /// </summary>
    public MeasureBounds(
        string Name,
        Func<T, double> Measure,
        string Unit,
        double Min,
        double Max,
        double? OperationalMin = null,
        double? OperationalMax = null,
        MeasureBounds<T>? Wider = null)
    {
        this.Name = Name;
        _accessor = Measure;
        this.Unit = Unit;
        this.Min = Min;
        this.Max = Max;
        TypicalMin = OperationalMin;
        TypicalMax = OperationalMax;
        Parent = Wider;
    }

    /// <summary>
    /// Throws ArgumentOutOfRangeException and never looks at the typical range; use Check to get
    /// warnings.
    /// </summary>
    public void Validate(T value, [System.Runtime.CompilerServices.CallerArgumentExpression("value")] string? paramName = null)
    {
        // The parent runs first, so a value outside both ranges is reported with the parent's name
        // and range.
        Parent?.Validate(value, paramName);
        double typed = _accessor(value);
        // This must come before the range test, because NaN fails every comparison and would
        // otherwise pass.
        if (!double.IsFinite(typed))
            throw new ArgumentOutOfRangeException(paramName, BoundMessage.NonFinite(Name, typed));
        if (IsBelowMin(typed, Min) || IsAboveMax(typed, Max))
            throw new ArgumentOutOfRangeException(paramName,
                BoundMessage.Outside(Name, Min, Max, Unit, typed));
    }

    public ValidationResult Check(T value)
    {
        // Only an invalid parent result stops the check here; otherwise the parent result is
        // dropped and this bound's own result is returned.
        if (Parent != null)
        {
            ValidationResult parent = Parent.Check(value);
            if (!parent.IsValid) return parent;
        }
        double typed = _accessor(value);
        if (!double.IsFinite(typed))
            return ValidationResult.Error($"{Name}: {BoundMessage.Format(typed)} {BoundMessage.Unit(Unit)} is not a finite value");
        if (IsBelowMin(typed, Min) || IsAboveMax(typed, Max))
            return ValidationResult.Error(
                $"{Name}: {BoundMessage.Format(typed)} {BoundMessage.Unit(Unit)} outside [{Min}, {Max}]");
        // The typical range is applied only when both ends are set. It is inclusive and has no ulp
        // allowance.
        if (TypicalMin != null && TypicalMax != null && (typed < TypicalMin || typed > TypicalMax))
            return ValidationResult.Warning(
                $"{Name}: {BoundMessage.Format(typed)} {BoundMessage.Unit(Unit)} outside typical [{TypicalMin}, {TypicalMax}]");
        return ValidationResult.Ok();
    }

    public bool IsTypical(T value)
    {
        double typed = _accessor(value);
        if (!double.IsFinite(typed)) return false;
        // Min, Max and Parent are not consulted, so with no typical range any finite value counts
        // as typical, even one outside Min/Max.
        if (TypicalMin == null || TypicalMax == null) return true;
        return typed >= TypicalMin && typed <= TypicalMax;
    }

    // Allow values within 32 ulps of a published edge to pass, so that a unit-conversion
    // round trip that drifts by a few ulps does not reject a value sitting on the edge.
    // Genuinely out-of-range values are many ulps past the edge and are still rejected.
    private static bool IsBelowMin(double v, double min)
        => v < min && !IsNearPublishedEdge(v, min);

    private static bool IsAboveMax(double v, double max)
        => v > max && !IsNearPublishedEdge(v, max);

    /// <summary>
    /// At a 14.7 psi edge one ulp is 2^-49 ≈ 1.8e-15, so the allowance is about 5.7e-14 psi. At an
    /// edge of 0 it covers only 32 subnormal steps, so -1e-300 is still rejected.
    /// </summary>
    private static bool IsNearPublishedEdge(double value, double edge)
    {
        // An infinite edge gets no allowance.
        if (!double.IsFinite(value) || !double.IsFinite(edge))
            return false;
        return UlpsBetween(value, edge) <= UlpTolerance;
    }

    /// <summary>
    /// Maps the bits of each double onto a monotonic integer scale. Negative patterns are folded by
    /// long.MinValue - x, so -0.0 and +0.0 both become 0 and neighbouring doubles across zero
    /// differ by 1.
    /// </summary>
    private static long UlpsBetween(double a, double b)
    {
        long x = BitConverter.DoubleToInt64Bits(a);
        long y = BitConverter.DoubleToInt64Bits(b);
        if (x < 0) x = long.MinValue - x;
        if (y < 0) y = long.MinValue - y;
        return Math.Abs(x - y);
    }
}

/// <summary>
/// Oil caps at 40 dyne/cm under Any's 80. Because Any runs first, 85 is reported against Any's
/// range and 50 against Oil's.
/// </summary>
public static class InterfacialTensionBounds
{
    /// <summary>Physically meaningful minimum interfacial tension, in dyne/cm.</summary>
    public const double PhysicalMinimumDynesPerCm = 0.001;

    private static Func<InterfacialTension, double> DynesPerCm => ift => ift.DynesPerCm;

    /// <summary>Any interfacial tension: 0.001–80 dyne/cm.</summary>
    public static readonly MeasureBounds<InterfacialTension> Any =
        new("Interfacial Tension", DynesPerCm, "dyne/cm", PhysicalMinimumDynesPerCm, 80.0);

    /// <summary>Crude oil against water: typical 5–30 dyne/cm.</summary>
    public static readonly MeasureBounds<InterfacialTension> Oil =
        new("Oil Interfacial Tension", DynesPerCm, "dyne/cm", PhysicalMinimumDynesPerCm, 40.0,
            OperationalMin: 5, OperationalMax: 30, Wider: Any);
}

/// <summary>
/// Pipe (±90°) sits inside Any (±180°). A value of 120° is reported under "Pipe Angle" and 200°
/// under "Angle".
/// </summary>
public static class AngleBounds
{
    private static Func<Angle, double> Degrees => a => a.Degrees;

    /// <summary>-180° to +180°, both inclusive.</summary>
    public static readonly MeasureBounds<Angle> Any =
        new(nameof(Angle), Degrees, "dega", -180.0, 180.0);

    /// <summary>Pipe angle: -90° to +90°.</summary>
    public static readonly MeasureBounds<Angle> Pipe =
        new("Pipe Angle", Degrees, "dega", -90.0, 90.0, Wider: Any);
}
