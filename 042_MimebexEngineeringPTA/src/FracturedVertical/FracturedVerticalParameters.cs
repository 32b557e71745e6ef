using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PTA.FracturedVertical;

/// <summary>
/// Vertical-fracture inputs (kind, half-length, dimensionless conductivity) with
/// static helpers for dimensionless groups and flow-regime asymptotes.
/// Defaults are representative values only.
/// </summary>
public sealed class FracturedVerticalParameters
{
    /// <summary>
    /// Observation abscissa (<c>x/x_f</c>) for the infinite-conductivity kind.
    /// </summary>
    public const double InfiniteConductivityObservationXd = 0.732;

    /// <summary>Built-in kind.</summary>
    public FracturedVerticalKind Kind { get; set; }

    /// <summary>
    /// Dimensionless fracture half-length: <c>xfD = xf / rw</c>.
    /// </summary>
    public static double DimensionlessHalfLength(double xfFt, double wellboreRadiusFt)
    {
        ReservoirLengthBounds.DistancePositive.Validate(xfFt, nameof(xfFt));
        ReservoirLengthBounds.WellboreRadiusPositive.Validate(wellboreRadiusFt, nameof(wellboreRadiusFt));
        // xf must exceed rw so that xfD is above 1.
        if (xfFt <= wellboreRadiusFt || !double.IsFinite(xfFt))
            throw new ArgumentOutOfRangeException(nameof(xfFt), xfFt,
                "Fracture half-length xf must be a finite value greater than the wellbore radius r_w.");
        // Example: xf = 200 ft, rw = 0.5 ft gives xfD = 400.
        return xfFt / wellboreRadiusFt;
    }

    /// <summary>
    /// Dimensionless fracture conductivity:
    /// <c>FCD = kf wf / (k xf)</c>
    /// (<c>kf</c> fracture permeability md, <c>wf</c> fracture width ft,
    /// <c>k</c> reservoir permeability md, <c>xf</c> fracture half-length ft).
    /// </summary>
    public static double DimensionlessConductivity(
        double fracturePermeabilityMd, double fractureWidthFt,
        double reservoirPermeabilityMd, double xfFt)
    {
        PermeabilityBounds.Fracture.Validate(fracturePermeabilityMd, nameof(fracturePermeabilityMd));
        ReservoirLengthBounds.DistancePositive.Validate(fractureWidthFt, nameof(fractureWidthFt));
        PermeabilityBounds.Positive.Validate(reservoirPermeabilityMd, nameof(reservoirPermeabilityMd));
        ReservoirLengthBounds.DistancePositive.Validate(xfFt, nameof(xfFt));

        // Example: kf = 10000 md, wf = 0.01 ft, k = 1 md, xf = 200 ft gives FCD = 100 / 200 = 0.5.
        double fcd = fracturePermeabilityMd * fractureWidthFt / (reservoirPermeabilityMd * xfFt);
        // The product is validated again, so individually valid inputs can still throw here.
        ValidateFcd(fcd);
        return fcd;
    }

    /// <summary>
    /// Early linear-flow form for the uniform-flux fracture face —
    /// <c>p_wD = √(π·tDxf)</c>.
    /// </summary>
    public static double EarlyLinearPwd(double tDxf)
    {
        PtaDimensionlessBounds.TimePositive.Validate(tDxf, nameof(tDxf));
        return Math.Sqrt(Math.PI * tDxf);
    }

    /// <summary>
    /// Early bilinear-flow reference.
    /// Production <c>S = 0</c> behaviour comes from the Stehfest inversion path, not this formula alone.
    /// </summary>
    public static double EarlyBilinearPwd(double tDxf, double fcd)
        => BilinearFlow.Pwd(tDxf, fcd);

    /// <summary>
    /// Late-time IARF reference, <c>p_wD = ½[ln(4·tDxf/r_e²) − γ]</c> with kind-specific <c>r_e/xf</c>.
    /// Production <c>S = 0</c> behaviour comes from the Stehfest inversion path, not this formula alone.
    /// </summary>
    public static double LateIarfPwd(
        FracturedVerticalKind kind, double tDxf, double? fcd = null)
    {
        PtaDimensionlessBounds.TimePositive.Validate(tDxf, nameof(tDxf));
        ValidateKind(kind);
        // r_e/xf is 0.5 for infinite conductivity, e^−1 for uniform flux, and depends on FCD for
        // the finite kind.
        double re = kind switch
        {
            FracturedVerticalKind.InfiniteConductivity => 0.5,
            FracturedVerticalKind.FiniteConductivity =>
                EquivalentWellboreRadiusOverXf(RequireFcd(kind, fcd)),
            _ => Math.Exp(-1.0),
        };
        // 0.5772… is Euler's constant γ. Example: tDxf = 10, re = 0.5 gives ½(ln 160 − γ) ≈ 2.249.
        return 0.5 * (Math.Log(4.0 * tDxf / (re * re)) - 0.5772156649015329);
    }

    /// <summary>
    /// Equivalent wellbore radius over x_f for finite FCD.
    /// </summary>
    public static double EquivalentWellboreRadiusOverXf(double fcd)
    {
        ValidateFcd(fcd);
        // Example: FCD = π gives 1/3. As FCD grows the value approaches 0.5, the
        // infinite-conductivity value.
        return 1.0 / (2.0 + Math.PI / fcd);
    }

    /// <summary>Validate built-in vertical-fracture kind bounds.</summary>
    public static void ValidateKind(FracturedVerticalKind kind)
    {
        // Explicit check, because a cast can put any integer into the enum.
        if (kind != FracturedVerticalKind.UniformFlux
            && kind != FracturedVerticalKind.InfiniteConductivity
            && kind != FracturedVerticalKind.FiniteConductivity)
            throw new ArgumentOutOfRangeException(nameof(kind), kind,
                "Fractured-vertical kind must be UniformFlux, InfiniteConductivity, or FiniteConductivity.");
    }

    /// <summary>Finite conductivity bounds (dimensionless <c>FCD</c>).</summary>
    public static void ValidateFcd(double fcd)
    {
        if (!double.IsFinite(fcd))
            throw new ArgumentOutOfRangeException(nameof(fcd), fcd,
                "Dimensionless fracture conductivity FCD must be a finite value.");
        ProductionBounds.FractureConductivity.Validate(fcd, nameof(fcd));
    }

    private static double RequireFcd(FracturedVerticalKind kind, double? fcd)
    {
        // LateIarfPwd calls this only from its finite arm, so there this check does not trip.
        if (kind != FracturedVerticalKind.FiniteConductivity)
            throw new ArgumentException("FCD is only used with FiniteConductivity.", nameof(fcd));
        if (fcd is null)
            throw new ArgumentNullException(nameof(fcd),
                "Finite conductivity requires FCD = kf wf / (k xf).");
        ValidateFcd(fcd.Value);
        return fcd.Value;
    }

    /// <summary>Representative fracture half-length default.</summary>
    public double Xf { get; set; } = 200.0;    // fracture half-length

    /// <summary>Representative <c>FCD</c> default.</summary>
    public double Fcd { get; set; } = 10.0;    // finite dimensionless conductivity
}
