/*
 * Turns Laplace-space constant-rate wellbore pressure transforms from several reservoir models
 * into constant-pressure dimensionless rates at given times. Each model method checks its inputs
 * and builds a closure over that model's pressure transform. It passes the closure to
 * DimensionlessRate, which wraps it so every Stehfest sample point s yields 1/(s²·p) and then
 * inverts at the requested time. Fractured vertical and horizontal wells first rescale storage and
 * time and invert with 8 and 10 Stehfest terms; the other models use 14. The internal Try variants
 * return null instead of throwing when an inverted value or, for some models, a transformed sample
 * is not finite and positive.
 */
using System;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA.Boundaries;
using Mimebex.Engineering.PTA.DualPorosity;
using Mimebex.Engineering.PTA.FracturedVertical;
using Mimebex.Engineering.PTA.HorizontalWell;
using Mimebex.Engineering.PTA.MathFunctions;
using Mimebex.Engineering.PTA.RadialComposite;
using Mimebex.Numerics.Laplace;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// Exact constant-rate Laplace equivalence for established PTA wellbore responses.
///
/// If <c>p_wD</c> is the Laplace-space reservoir-model response for <c>q_D = 1</c>,
/// then the constant-pressure rate transform is <c>q_D = 1/(s^2 p_wD)</c>, which is inverted with Stehfest.
/// </summary>
public static class RatePressureEquivalence
{
    /// <summary>
    /// Evaluates the caller's pressure transform at s and returns 1/(s²·p). For example, p = 0.5 at
    /// s = 2 gives 1/(4·0.5) = 0.5. Stehfest.Inverse calls this once per sample point, so any
    /// exception here ends the whole inversion.
    /// </summary>
    public static double DimensionlessRateLaplace(Func<double, double> constantRatePwdLaplace, double s)
    {
        ArgumentNullException.ThrowIfNull(constantRatePwdLaplace);
        // Checks s before the delegate runs, so an out-of-range s never reaches the model.
        PtaDimensionlessBounds.LaplaceS.Validate(s, nameof(s));
        // TryRateLaplace already throws on a zero or non-finite pressure. This branch therefore
        // catches only a rate that is negative, zero or non-finite, for example from a negative
        // pressure or from s²·p underflowing to zero.
        if (!TryRateLaplace(constantRatePwdLaplace, s, out var qd))
        {
            // The reported actual value is the rejected rate, not the pressure.
            throw new ArgumentOutOfRangeException(
                nameof(constantRatePwdLaplace),
                qd,
                "van Everdingen–Hurst dimensionless rate must be finite and strictly positive.");
        }
        return qd;
    }

    /// <summary>Exact conversion for a closed-form constant-rate pressure transform.</summary>
    public static double DimensionlessRate(Func<double, double> constantRatePwdLaplace, double td)
    {
        ArgumentNullException.ThrowIfNull(constantRatePwdLaplace);
        PtaDimensionlessBounds.TimePositive.Validate(td, nameof(td));
        // Uses 14 Stehfest terms. Every sample point goes back through DimensionlessRateLaplace,
        // so each sample is validated again.
        return Stehfest.Inverse(s => DimensionlessRateLaplace(constantRatePwdLaplace, s), td, 14);
    }

    /// <summary>
    /// Inverts each time independently. An empty array gives an empty result. A non-positive
    /// element throws from the scalar overload, and the rates already computed are discarded.
    /// </summary>
    public static double[] DimensionlessRate(Func<double, double> constantRatePwdLaplace, double[] td)
    {
        ArgumentNullException.ThrowIfNull(constantRatePwdLaplace);
        ArgumentNullException.ThrowIfNull(td);
        var q = new double[td.Length];
        for (var i = 0; i < td.Length; i++)
        {
            q[i] = DimensionlessRate(constantRatePwdLaplace, td[i]);
        }
        return q;
    }

    /// <summary>
    /// Lets callers choose the Stehfest term count. The fractured-vertical and horizontal paths use
    /// it with 8 and 10 terms.
    /// </summary>
    internal static double DimensionlessRate(Func<double, double> constantRatePwdLaplace, double td, int termCount)
    {
        ArgumentNullException.ThrowIfNull(constantRatePwdLaplace);
        PtaDimensionlessBounds.TimePositive.Validate(td, nameof(td));
        return Stehfest.Inverse(
            s => DimensionlessRateLaplace(constantRatePwdLaplace, s),
            td,
            termCount);
    }

    /// <summary>
    /// Checks reD before building the closure, so a bad radius fails before any Stehfest sample is
    /// taken.
    /// </summary>
    public static double ClosedCircle(double td, double cd, double skinFactor, double reD)
    {
        PtaDimensionlessBounds.TimePositive.Validate(td, nameof(td));
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        ClosedCircleBoundary.ValidateReD(reD);
        return DimensionlessRate(s => ClosedCircleBoundary.PwdInLaplaceSpace(s, cd, skinFactor, reD), td);
    }

    /// <summary>
    /// Storage, skin and reD are checked once up front. Each time value is checked inside the
    /// scalar DimensionlessRate on its own pass.
    /// </summary>
    public static double[] ClosedCircle(double[] td, double cd, double skinFactor, double reD)
    {
        ArgumentNullException.ThrowIfNull(td);
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        ClosedCircleBoundary.ValidateReD(reD);
        return DimensionlessRate(s => ClosedCircleBoundary.PwdInLaplaceSpace(s, cd, skinFactor, reD), td);
    }

    /// <summary>
    /// Vertical fracture uses dimensionless time based on fracture half-length.
    /// With <c>xfD=xf/rw</c>, convert by
    /// <c>cfD_model = CD / xfD^2</c> and <c>tfD = tD / xfD^2</c>.
    /// </summary>
    public static double FracturedVertical(
        double td,
        double cd,
        double skinFactor,
        FracturedVerticalKind kind,
        double fractureHalfLengthFt,
        double wellboreRadiusFt)
        => FracturedVerticalWithFcd(td, cd, skinFactor, kind, fractureHalfLengthFt, wellboreRadiusFt, null);

    public static double FracturedVertical(
        double td,
        double cd,
        double skinFactor,
        FracturedVerticalKind kind,
        double fractureHalfLengthFt,
        double wellboreRadiusFt,
        double fcd)
        => FracturedVerticalWithFcd(td, cd, skinFactor, kind, fractureHalfLengthFt, wellboreRadiusFt, fcd);

    /// <summary>
    /// Both storage and time are divided by xfD². If DimensionlessHalfLength returns xf/rw as the
    /// summary states, xf = 100 ft and rw = 0.5 ft give xfD = 200 and xfD² = 40000. Then td = 1e6
    /// becomes 25, and cd = 1000 becomes 0.025 before the model is evaluated.
    /// </summary>
    internal static double FracturedVerticalWithFcd(
        double td,
        double cd,
        double skinFactor,
        FracturedVerticalKind kind,
        double fractureHalfLengthFt,
        double wellboreRadiusFt,
        double? fcd)
    {
        PtaDimensionlessBounds.TimePositive.Validate(td, nameof(td));
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        // Overloads without an fcd argument pass null here, so the kind must accept a missing fcd.
        FracturedVerticalStems.ValidateKindAndFcd(kind, fcd);
        var xfD = FracturedVerticalParameters.DimensionlessHalfLength(fractureHalfLengthFt, wellboreRadiusFt);
        var xfD2 = xfD * xfD;
        // The model receives the fracture-based time rather than td, and the inversion uses 8
        // Stehfest terms.
        return DimensionlessRate(
            s => FracturedVerticalModel.PwdInLaplaceSpace(s, cd / xfD2, skinFactor, kind, fcd),
            td / xfD2,
            8);
    }

    /// <summary>
    /// Array form without fcd; it passes null to the shared array implementation.
    /// </summary>
    public static double[] FracturedVertical(
        double[] td,
        double cd,
        double skinFactor,
        FracturedVerticalKind kind,
        double fractureHalfLengthFt,
        double wellboreRadiusFt)
        => FracturedVerticalWithFcd(td, cd, skinFactor, kind, fractureHalfLengthFt, wellboreRadiusFt, null);

    /// <summary>
    /// Array form with fcd, which is boxed to a nullable for the shared implementation.
    /// </summary>
    public static double[] FracturedVertical(
        double[] td,
        double cd,
        double skinFactor,
        FracturedVerticalKind kind,
        double fractureHalfLengthFt,
        double wellboreRadiusFt,
        double fcd)
        => FracturedVerticalWithFcd(td, cd, skinFactor, kind, fractureHalfLengthFt, wellboreRadiusFt, fcd);

    /// <summary>
    /// The dimensionless half-length is computed once and shared by every time value. Each element
    /// is rescaled and inverted separately.
    /// </summary>
    internal static double[] FracturedVerticalWithFcd(
        double[] td,
        double cd,
        double skinFactor,
        FracturedVerticalKind kind,
        double fractureHalfLengthFt,
        double wellboreRadiusFt,
        double? fcd)
    {
        ArgumentNullException.ThrowIfNull(td);
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        FracturedVerticalStems.ValidateKindAndFcd(kind, fcd);
        // Any error from the geometry conversion surfaces before the result array is allocated.
        var xfD = FracturedVerticalParameters.DimensionlessHalfLength(fractureHalfLengthFt, wellboreRadiusFt);
        var xfD2 = xfD * xfD;
        var q = new double[td.Length];
        for (var i = 0; i < td.Length; i++)
        {
            // Each element is validated just before its inversion. The reported parameter name is
            // the literal text td[i], not the numeric index.
            PtaDimensionlessBounds.TimePositive.Validate(td[i], $"{nameof(td)}[i]");
            q[i] = DimensionlessRate(
                s => FracturedVerticalModel.PwdInLaplaceSpace(s, cd / xfD2, skinFactor, kind, fcd),
                td[i] / xfD2,
                8);
        }
        return q;
    }

    /// <summary>
    /// Horizontal well: the model's storage and time are converted by
    /// <c>cd_model = CD * rwD^2, td_model = td * rwD^2</c>.
    /// <paramref name="rwD"/> is validated.
    /// </summary>
    public static double HorizontalWell(
        double td,
        double cd,
        double skinFactor,
        HorizontalWellKind kind,
        double halfLengthFt,
        double hD,
        double zwD,
        double rwD)
    {
        // Time and storage are multiplied by rwD² rather than divided. For example, rwD = 0.01
        // gives rwD² = 1e-4, so td = 1e6 becomes 100 and cd = 500 becomes 0.05.
        PtaDimensionlessBounds.TimePositive.Validate(td, nameof(td));
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        // The kind is only validated; it is not passed to the model closure.
        HorizontalWellStems.ValidateShippedKind(kind);
        HorizontalWellStems.ValidateGeometry(halfLengthFt, hD, zwD, rwD);
        var rwD2 = rwD * rwD;
        // rwD is also passed unscaled to the model alongside the scaled storage. The inversion
        // uses 10 Stehfest terms.
        return DimensionlessRate(
            s => HorizontalWellModel.PwdInLaplaceSpace(s, cd * rwD2, skinFactor, hD, zwD, rwD),
            td * rwD2,
            10);
    }

    /// <summary>
    /// Geometry and model checks run once. Each time is validated in the loop, scaled by the shared
    /// rwD², and inverted with 10 terms.
    /// </summary>
    public static double[] HorizontalWell(
        double[] td,
        double cd,
        double skinFactor,
        HorizontalWellKind kind,
        double halfLengthFt,
        double hD,
        double zwD,
        double rwD)
    {
        ArgumentNullException.ThrowIfNull(td);
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        HorizontalWellStems.ValidateShippedKind(kind);
        HorizontalWellStems.ValidateGeometry(halfLengthFt, hD, zwD, rwD);
        var rwD2 = rwD * rwD;
        var q = new double[td.Length];
        for (var i = 0; i < td.Length; i++)
        {
            PtaDimensionlessBounds.TimePositive.Validate(td[i], $"{nameof(td)}[i]");
            q[i] = DimensionlessRate(
                s => HorizontalWellModel.PwdInLaplaceSpace(s, cd * rwD2, skinFactor, hD, zwD, rwD),
                td[i] * rwD2,
                10);
        }
        return q;
    }

    /// <summary>
    /// No rescaling is applied. td and cd go straight to the model, and 14 terms are passed
    /// explicitly.
    /// </summary>
    public static double DualPorosity(
        double td,
        double cd,
        double skinFactor,
        double omega,
        double lambda,
        DualPorosityKind kind,
        DualPorosityMatrixGeometry geometry)
    {
        PtaDimensionlessBounds.TimePositive.Validate(td, nameof(td));
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        // Validates the kind and matrix geometry together as a pair before omega and lambda are
        // checked.
        DualPorosityStems.ValidateShippedFamily(kind, geometry);
        DualPorosityParameters.ValidateOmega(omega);
        DualPorosityParameters.ValidateLambda(lambda);
        return DimensionlessRate(
            s => DualPorosityModel.PwdInLaplaceSpace(s, cd, skinFactor, omega, lambda, kind, geometry),
            td,
            14);
    }

    /// <summary>
    /// Shared parameters are checked once, then each time is validated and inverted separately with
    /// 14 terms.
    /// </summary>
    public static double[] DualPorosity(
        double[] td,
        double cd,
        double skinFactor,
        double omega,
        double lambda,
        DualPorosityKind kind,
        DualPorosityMatrixGeometry geometry)
    {
        ArgumentNullException.ThrowIfNull(td);
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        DualPorosityStems.ValidateShippedFamily(kind, geometry);
        DualPorosityParameters.ValidateOmega(omega);
        DualPorosityParameters.ValidateLambda(lambda);
        var q = new double[td.Length];
        for (var i = 0; i < td.Length; i++)
        {
            PtaDimensionlessBounds.TimePositive.Validate(td[i], $"{nameof(td)}[i]");
            q[i] = DimensionlessRate(
                s => DualPorosityModel.PwdInLaplaceSpace(s, cd, skinFactor, omega, lambda, kind, geometry),
                td[i],
                14);
        }
        return q;
    }

    /// <summary>Infinite-acting homogeneous reservoir.</summary>
    public static double InfiniteHomogeneous(double td, double cd, double skinFactor)
    {
        // Uses the default 14-term path through the public DimensionlessRate.
        PtaDimensionlessBounds.TimePositive.Validate(td, nameof(td));
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        return DimensionlessRate(s => InfiniteHomogeneousReservoir.PwdRinLaplaceSpace(s, cd, skinFactor), td);
    }

    /// <summary>
    /// Element validation happens inside the scalar DimensionlessRate called by the array overload.
    /// </summary>
    public static double[] InfiniteHomogeneous(double[] td, double cd, double skinFactor)
    {
        ArgumentNullException.ThrowIfNull(td);
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        return DimensionlessRate(s => InfiniteHomogeneousReservoir.PwdRinLaplaceSpace(s, cd, skinFactor), td);
    }

    /// <summary>
    /// Infinite-acting two-zone radial composite (<see cref="RadialCompositeModel.PwdInLaplaceSpace"/>).
    /// </summary>
    public static double RadialComposite(
        double td,
        double cd,
        double skinFactor,
        double mobilityRatio,
        double storativityRatio,
        double frontRadiusD)
    {
        // The mobility ratio, storativity ratio and front radius are each validated by the model's
        // own checks before the closure is built.
        PtaDimensionlessBounds.TimePositive.Validate(td, nameof(td));
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        RadialCompositeModel.ValidateMobilityRatio(mobilityRatio);
        RadialCompositeModel.ValidateStorativityRatio(storativityRatio);
        RadialCompositeModel.ValidateFrontRadiusD(frontRadiusD);
        return DimensionlessRate(
            s => RadialCompositeModel.PwdInLaplaceSpace(s, cd, skinFactor, mobilityRatio, storativityRatio, frontRadiusD),
            td);
    }

    /// <summary>
    /// Same checks as the scalar form, followed by a per-element inversion through the array
    /// DimensionlessRate.
    /// </summary>
    public static double[] RadialComposite(
        double[] td,
        double cd,
        double skinFactor,
        double mobilityRatio,
        double storativityRatio,
        double frontRadiusD)
    {
        ArgumentNullException.ThrowIfNull(td);
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        RadialCompositeModel.ValidateMobilityRatio(mobilityRatio);
        RadialCompositeModel.ValidateStorativityRatio(storativityRatio);
        RadialCompositeModel.ValidateFrontRadiusD(frontRadiusD);
        return DimensionlessRate(
            s => RadialCompositeModel.PwdInLaplaceSpace(s, cd, skinFactor, mobilityRatio, storativityRatio, frontRadiusD),
            td);
    }

    /// <summary>
    /// Invalid arguments still throw. A degenerate pressure also still throws, because
    /// allowDegeneratePressure is false and TryRateLaplace throws on a zero or non-finite pressure.
    /// Only a non-positive or non-finite rate sample or result yields null.
    /// </summary>
    internal static double? TryInfiniteHomogeneous(double td, double cd, double skinFactor)
    {
        PtaDimensionlessBounds.TimePositive.Validate(td, nameof(td));
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        return TryDimensionlessRate(s => InfiniteHomogeneousReservoir.PwdRinLaplaceSpace(s, cd, skinFactor), td, allowDegeneratePressure: false);
    }

    /// <summary>
    /// Like TryInfiniteHomogeneous, a zero or non-finite pressure sample throws here rather than
    /// producing null.
    /// </summary>
    internal static double? TryRadialComposite(
        double td,
        double cd,
        double skinFactor,
        double mobilityRatio,
        double storativityRatio,
        double frontRadiusD)
    {
        PtaDimensionlessBounds.TimePositive.Validate(td, nameof(td));
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        RadialCompositeModel.ValidateMobilityRatio(mobilityRatio);
        RadialCompositeModel.ValidateStorativityRatio(storativityRatio);
        RadialCompositeModel.ValidateFrontRadiusD(frontRadiusD);
        return TryDimensionlessRate(
            s => RadialCompositeModel.PwdInLaplaceSpace(s, cd, skinFactor, mobilityRatio, storativityRatio, frontRadiusD),
            td,
            allowDegeneratePressure: false);
    }

    /// <summary>
    /// Allows degenerate pressures, so a zero or non-finite closed-circle sample produces null
    /// instead of an exception.
    /// </summary>
    internal static double? TryClosedCircle(double td, double cd, double skinFactor, double reD)
    {
        PtaDimensionlessBounds.TimePositive.Validate(td, nameof(td));
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        ClosedCircleBoundary.ValidateReD(reD);
        return TryDimensionlessRate(s => ClosedCircleBoundary.PwdInLaplaceSpace(s, cd, skinFactor, reD), td, allowDegeneratePressure: true);
    }

    /// <summary>
    /// fcd defaults to null. Rescaling and the 8-term count match the throwing fractured-vertical
    /// path, but degenerate samples produce null.
    /// </summary>
    internal static double? TryFracturedVertical(
        double td,
        double cd,
        double skinFactor,
        FracturedVerticalKind kind,
        double fractureHalfLengthFt,
        double wellboreRadiusFt,
        double? fcd = null)
    {
        PtaDimensionlessBounds.TimePositive.Validate(td, nameof(td));
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        FracturedVerticalStems.ValidateKindAndFcd(kind, fcd);
        var xfD = FracturedVerticalParameters.DimensionlessHalfLength(fractureHalfLengthFt, wellboreRadiusFt);
        var xfD2 = xfD * xfD;
        return TryDimensionlessRate(
            s => FracturedVerticalModel.PwdInLaplaceSpace(s, cd / xfD2, skinFactor, kind, fcd),
            td / xfD2,
            allowDegeneratePressure: true,
            termCount: 8);
    }

    /// <summary>
    /// Same rwD² scaling and 10 terms as HorizontalWell, with degenerate pressure samples producing
    /// null.
    /// </summary>
    internal static double? TryHorizontalWell(
        double td,
        double cd,
        double skinFactor,
        HorizontalWellKind kind,
        double halfLengthFt,
        double hD,
        double zwD,
        double rwD)
    {
        PtaDimensionlessBounds.TimePositive.Validate(td, nameof(td));
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        HorizontalWellStems.ValidateShippedKind(kind);
        HorizontalWellStems.ValidateGeometry(halfLengthFt, hD, zwD, rwD);
        var rwD2 = rwD * rwD;
        return TryDimensionlessRate(
            s => HorizontalWellModel.PwdInLaplaceSpace(s, cd * rwD2, skinFactor, hD, zwD, rwD),
            td * rwD2,
            allowDegeneratePressure: true,
            termCount: 10);
    }

    /// <summary>
    /// Same inputs as DualPorosity with 14 terms; degenerate pressure samples produce null.
    /// </summary>
    internal static double? TryDualPorosity(
        double td,
        double cd,
        double skinFactor,
        double omega,
        double lambda,
        DualPorosityKind kind,
        DualPorosityMatrixGeometry geometry)
    {
        PtaDimensionlessBounds.TimePositive.Validate(td, nameof(td));
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        DualPorosityStems.ValidateShippedFamily(kind, geometry);
        DualPorosityParameters.ValidateOmega(omega);
        DualPorosityParameters.ValidateLambda(lambda);
        return TryDimensionlessRate(
            s => DualPorosityModel.PwdInLaplaceSpace(s, cd, skinFactor, omega, lambda, kind, geometry),
            td,
            allowDegeneratePressure: true,
            termCount: 14);
    }

    /// <summary>
    /// Evaluates the delegate first, then applies the pressure-based rule below.
    /// </summary>
    private static bool TryRateLaplace(Func<double, double> constantRatePwdLaplace, double s, out double qd)
        => TryRateLaplace(constantRatePwdLaplace(s), s, out qd);

    /// <summary>
    /// Computes q = 1/(s²·p) and reports whether it is finite and strictly positive. qd is assigned
    /// even on failure so callers can report the rejected value.
    /// </summary>
    internal static bool TryRateLaplace(double pwd, double s, out double qd)
    {
        // A zero or non-finite pressure has no usable reciprocal, so this overload throws instead
        // of returning false.
        if (!double.IsFinite(pwd) || pwd == 0.0)
        {
            throw new ArgumentOutOfRangeException(
                "constantRatePwdLaplace",
                pwd,
                "Constant-rate Laplace wellbore pressure must be finite and non-zero.");
        }
        // With p = 2 and s = 0.5, q = 1/(0.25·2) = 2. A negative p gives a negative q, and the
        // method returns false.
        qd = 1.0 / (s * s * pwd);
        return double.IsFinite(qd) && qd > 0.0;
    }

    /// <summary>
    /// Same arithmetic as TryRateLaplace, but a zero or non-finite pressure returns false with NaN
    /// instead of throwing.
    /// </summary>
    internal static bool TryRateLaplaceAllowingDegeneratePressure(double pwd, double s, out double qd)
    {
        if (!double.IsFinite(pwd) || pwd == 0.0)
        {
            qd = double.NaN;
            return false;
        }
        qd = 1.0 / (s * s * pwd);
        return double.IsFinite(qd) && qd > 0.0;
    }

    /// <summary>
    /// Runs a Stehfest inversion that records, rather than throws on, rejected samples. Whether a
    /// degenerate pressure throws or is recorded depends on allowDegeneratePressure.
    /// </summary>
    private static double? TryDimensionlessRate(
        Func<double, double> constantRatePwdLaplace,
        double td,
        bool allowDegeneratePressure = false,
        int termCount = 14)
    {
        ArgumentNullException.ThrowIfNull(constantRatePwdLaplace);
        // Captured by the sample closure. Once any sample is rejected, the flag stays false for
        // the rest of the inversion.
        var representable = true;
        var qd = Stehfest.Inverse(
            s =>
            {
                var pwd = constantRatePwdLaplace(s);
                var ok = allowDegeneratePressure
                    ? TryRateLaplaceAllowingDegeneratePressure(pwd, s, out var v)
                    : TryRateLaplace(pwd, s, out v);
                if (!ok)
                {
                    representable = false;
                    // Feeds zero so Stehfest can finish its remaining samples. The resulting sum
                    // is then discarded through the representable flag.
                    return 0.0;
                }
                return v;
            },
            td,
            termCount);
        // Returns null if any sample was rejected or if the inverted rate itself is non-finite or
        // not strictly positive.
        return representable && double.IsFinite(qd) && qd > 0.0 ? qd : null;
    }
}
