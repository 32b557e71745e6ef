/*
 * Fits a daily oil production series to constant-pressure type-curve stems for several reservoir
 * and well models, and evaluates the fitted rate curves back at given times. Each matching entry
 * point validates the reservoir inputs and uses a default skin list when none is given. It
 * converts the series to normalized rate and its natural log once, then builds one stem per
 * candidate: skin, plus mobility ratio and front radius for the radial composite. ShiftOntoStem
 * searches permeability on a log grid for each stem, TryResidual scores one trial permeability by
 * the RMS log-rate misfit, and Stem interpolates the sampled stem in log-log space. The candidate
 * with the smallest residual wins, and the Evaluate methods recompute normalized rate for a given
 * permeability-thickness with the same time and rate scaling.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA.Boundaries;
using Mimebex.Engineering.PTA.FracturedVertical;
using Mimebex.Engineering.PTA.HorizontalWell;
using Mimebex.Engineering.PTA.DualPorosity;
using Mimebex.Engineering.PTA.RadialComposite;
using Mimebex.Numerics;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// Matches a caller-built production time series to constant-pressure type-curve stems.
///
/// Each candidate stem is matched by a geometric shift: a permeability search maps production time onto
/// the stem's dimensionless time and scores the log-rate residual against the stem, interpolated
/// between its samples.
/// </summary>
public static class TypeCurveShift
{
    /// <summary>
    /// Field-unit coefficient tying rate to pressure. The code divides it, times B·μ, by k·h to get
    /// the rate group. With B = 1.2, μ = 2 and kh = 50 the group is 141.2·1.2·2/50 ≈ 6.78, and
    /// dividing 141.2·B·μ by that group gives back kh = 50.
    /// </summary>
    private const double OilPressureConstant = 141.2;

    /// <summary>
    /// Field-unit coefficient of the dimensionless time t_D = 0.0002637·k·t/(φ·μ·c_t·L²), with t in
    /// hours. Every time conversion in this class multiplies it by HoursPerDay because the series
    /// carries days.
    /// </summary>
    private const double TimeConstantPerHour = 0.0002637;

    /// <summary>
    /// Converts the day-based production times into the hours that TimeConstantPerHour expects.
    /// </summary>
    private const double HoursPerDay = 24.0;

    /// <summary>Number of samples in a constant-pressure stem.</summary>
    internal const int StemPoints = 64;

    /// <summary>Smallest constant-pressure stem dimensionless time.</summary>
    internal const double StemTdMin = 1e2;

    /// <summary>Largest constant-pressure stem dimensionless time.</summary>
    internal const double StemTdMax = 1e9;

    /// <summary>
    /// Default skin candidates for the closed-circle reservoir, which carry no negative skin.
    /// </summary>
    public static IReadOnlyList<double> DefaultClosedCircleSkinCandidates { get; } =
        new[] { 0.0, 1.0, 2.0, 3.0, 5.0, 8.0, 10.0, 15.0, 20.0 };

    /// <summary>
    /// Default skin candidates for the fractured well.
    /// </summary>
    private static readonly IReadOnlyList<double> FracturedVerticalSkinCandidateList =
        new[] { 0.0, 1.0, 2.0, 3.0, 5.0, 8.0, 10.0, 15.0, 20.0 };

    /// <summary>
    /// Default skin candidates for the horizontal well, mirroring <see cref="FracturedVerticalSkinCandidateList"/>.
    /// </summary>
    private static readonly IReadOnlyList<double> HorizontalWellSkinCandidateList =
        new[] { 0.0, 1.0, 2.0, 3.0, 5.0, 8.0, 10.0, 15.0, 20.0 };

    /// <summary>
    /// Default skin candidates for the dual-porosity reservoir.
    /// </summary>
    private static readonly IReadOnlyList<double> DualPorositySkinCandidateList =
        new[] { 0.0, 1.0, 2.0, 3.0, 5.0, 8.0, 10.0, 15.0, 20.0 };

    /// <summary>Default skin candidates.</summary>
    public static IReadOnlyList<double> DefaultSkinCandidates { get; } =
        new[] { -1.0, 0.0, 1.0, 2.0, 3.0, 5.0, 8.0, 10.0, 15.0, 20.0 };

    /// <summary>Default mobility-ratio candidates for the radial composite stem.</summary>
    public static IReadOnlyList<double> DefaultMobilityRatioCandidates { get; } = new[] { 0.25, 0.5, 1.0, 2.0, 4.0 };

    /// <summary>Default inner-region front-radius candidates for the radial composite stem, in feet.</summary>
    public static IReadOnlyList<double> DefaultFrontRadiusFtCandidates { get; } = new[] { 25.0, 50.0, 100.0, 200.0 };

    /// <summary>
    /// The fractured-vertical skin candidate set swept when the caller supplies none.
    /// </summary>
    /// <param name="kind">Which fracture family to match.</param>
    public static IReadOnlyList<double> DefaultFracturedVerticalSkinCandidates(FracturedVerticalKind kind)
    {
        // The kind is checked with no conductivity before the list is handed out. The same list
        // object comes back for every kind that passes.
        FracturedVerticalStems.ValidateKindAndFcd(kind, fcd: null);
        return FracturedVerticalSkinCandidateList;
    }

    /// <summary>Fractured-vertical skin candidate sweep for a finite-conductivity <paramref name="fcd"/>.</summary>
    public static IReadOnlyList<double> DefaultFracturedVerticalSkinCandidates(
        FracturedVerticalKind kind,
        double fcd)
    {
        // The same check with the supplied conductivity. The returned list depends neither on fcd
        // nor on kind; only the validation differs from the kind-only overload.
        FracturedVerticalStems.ValidateKindAndFcd(kind, fcd);
        return FracturedVerticalSkinCandidateList;
    }

    /// <summary>
    /// The horizontal-well skin candidate set swept when the caller supplies none, mirroring
    /// <see cref="DefaultFracturedVerticalSkinCandidates(FracturedVerticalKind)"/>.
    /// </summary>
    /// <param name="kind">Which horizontal-well family to match.</param>
    public static IReadOnlyList<double> DefaultHorizontalWellSkinCandidates(HorizontalWellKind kind)
    {
        // The kind is checked even when only the default list is wanted. The returned list is the
        // same for every accepted kind.
        HorizontalWellStems.ValidateShippedKind(kind);
        return HorizontalWellSkinCandidateList;
    }

    /// <summary>
    /// The dual-porosity skin candidate set swept when the caller supplies none, mirroring
    /// <see cref="DefaultHorizontalWellSkinCandidates"/>.
    /// </summary>
    /// <param name="kind">Which dual-porosity family to match.</param>
    /// <param name="geometry">The dual-porosity matrix geometry, slab or sphere.</param>
    public static IReadOnlyList<double> DefaultDualPorositySkinCandidates(
        DualPorosityKind kind,
        DualPorosityMatrixGeometry geometry)
    {
        // Family and matrix geometry are checked together before the shared list is returned.
        DualPorosityStems.ValidateShippedFamily(kind, geometry);
        return DualPorositySkinCandidateList;
    }

    /// <summary>
    /// Matches an infinite-acting homogeneous reservoir with its own constant-pressure stem per candidate
    /// skin.
    /// </summary>
    public static TypeCurveMatch InfiniteHomogeneous(
        OilDailySeries series,
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness,
        double cd,
        IReadOnlyList<double>? skinCandidates = null)
    {
        // Every input is validated before any stem is built, so a bad input fails before the
        // candidate sweep does any work.
        ArgumentNullException.ThrowIfNull(series);
        ValidateReservoir(formationVolumeFactor, viscosity, porosity, totalCompressibility, wellboreRadius, thickness, cd);

        // `is not { Count: > 0 }` is true both for null and for an empty list. Either way
        // DefaultSkinCandidates is used, and it is the only default list here that includes -1.
        var usesDefaultSkinCandidates = skinCandidates is not { Count: > 0 };
        var candidates = !usesDefaultSkinCandidates ? skinCandidates! : DefaultSkinCandidates;
        foreach (var candidate in candidates)
        {
            // All candidates are validated up front, so a single out-of-range skin fails the call
            // before any stem is computed.
            ProductionBounds.SkinFactor.Validate(candidate, "skinFactor");
        }

        // Times are copied in sample order. Index i here lines up with index i of the
        // normalized-rate and log arrays built next.
        var timeDays = new double[series.Samples.Count];
        for (var index = 0; index < series.Samples.Count; index++)
        {
            timeDays[index] = series.Samples[index].TimeDays;
        }

        // Normalized rate and its log are computed once and shared by every candidate stem, since
        // neither depends on skin.
        var normalizedRate = NormalizedRate.Oil(series);
        var logNormalized = LogNormalizedRate(normalizedRate);
        // One builder per storage coefficient. Each skin gets its own log q_D column over the
        // builder's shared LogTd grid.
        var stems = new InfiniteHomogeneousStems(cd);
        TypeCurveMatch? best = null;
        foreach (var skin in candidates)
        {
            var logQd = stems.BuildLogQd(skin);
            // A null column means this skin cannot be represented on the stem. The whole match
            // then fails instead of skipping the candidate.
            if (logQd is null)
            {
                throw UnrepresentableSkin(skin);
            }

            var stem = new Stem(stems.LogTd, logQd);
            // Each stem gets its own permeability search. The returned match carries that search's
            // kh, rate group, time group and RMS residual.
            var candidateMatch = ShiftOntoStem(
                timeDays, normalizedRate, logNormalized, stem, skin,
                formationVolumeFactor, viscosity, porosity, totalCompressibility,
                wellboreRadius, thickness);
            // A strict < keeps the first of tied matches.
            if (best is null || candidateMatch.MatchResidual < best.MatchResidual)
            {
                best = candidateMatch;
            }
        }

        // best is never null here. The candidate list always has at least one entry, because the
        // default is used for null or empty input, and the first pass through the loop either
        // throws or assigns.
        return best!;
    }

    /// <summary>
    /// Evaluates the constant-pressure rate for an infinite-acting homogeneous reservoir over the
    /// supplied production times.
    /// </summary>
    /// <param name="timeDays">Production times in days, each strictly positive.</param>
    /// <param name="permeabilityThickness">Formation permeability-thickness product in mD·ft, strictly positive.</param>
    /// <param name="skinFactor">Mechanical skin factor.</param>
    /// <param name="cd">Dimensionless wellbore storage coefficient.</param>
    /// <param name="formationVolumeFactor">Formation volume factor.</param>
    /// <param name="viscosity">Oil viscosity in cp.</param>
    /// <param name="porosity">Formation porosity as a fraction.</param>
    /// <param name="totalCompressibility">Total compressibility.</param>
    /// <param name="wellboreRadius">Wellbore radius in ft.</param>
    /// <param name="thickness">Net productive thickness in ft.</param>
    /// <returns>The normalized rate at each time, in input order.</returns>
    public static double[] EvaluateInfiniteHomogeneous(
        double[] timeDays,
        double permeabilityThickness,
        double skinFactor,
        double cd,
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness)
    {
        // Validation order: array, reservoir, skin, then kh. Individual times are checked inside
        // the loop, so a bad time throws partway through before anything is returned.
        ArgumentNullException.ThrowIfNull(timeDays);
        ValidateReservoir(formationVolumeFactor, viscosity, porosity, totalCompressibility, wellboreRadius, thickness, cd);
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        if (!double.IsFinite(permeabilityThickness) || permeabilityThickness <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(permeabilityThickness), permeabilityThickness,
                "Permeability-thickness must be finite and strictly positive.");
        }

        // Permeability is kh divided by net thickness and must pass the positive-permeability
        // bound. For example, kh = 50 with h = 50 gives k = 1.
        var permeability = permeabilityThickness / thickness;
        PermeabilityBounds.Positive.Validate(permeability, "k");

        // This is the same rate group TryResidual builds from k·h. Dividing q_D by it reproduces
        // the curve a match is scored against, so passing a match's kh back in retraces the fitted
        // curve.
        var normalization = OilPressureConstant * formationVolumeFactor * viscosity / permeabilityThickness;
        var normalizedRates = new double[timeDays.Length];
        for (var index = 0; index < timeDays.Length; index++)
        {
            DeclineBounds.TimePositive.Validate(timeDays[index], "timeDays[i]");
            // Worked example: φ = 0.1, μ = 2, c_t = 1e-5 and r_w = 0.3 give φ·μ·c_t·r_w² = 1.8e-7.
            // With k = 1 and 10 days (240 h), t_D = 0.0002637·240/1.8e-7 ≈ 3.5e5.
            var timeHours = timeDays[index] * HoursPerDay;
            var constantOverTD = TimeConstantPerHour * permeability * timeHours
                / (porosity * viscosity * totalCompressibility * wellboreRadius * wellboreRadius);
            // The dimensionless rate comes straight from RatePressureEquivalence at this t_D
            // rather than from a sampled Stem, so no interpolation window applies here.
            var dimensionless = RatePressureEquivalence.InfiniteHomogeneous(constantOverTD, cd, skinFactor);
            // Output keeps input order, and the loop does not require the times to be sorted.
            normalizedRates[index] = dimensionless / normalization;
        }

        return normalizedRates;
    }

    /// <summary>
    /// Matches a closed-circle reservoir with its own constant-pressure stem, which turns down at the
    /// boundary.
    /// </summary>
    public static TypeCurveMatch ClosedCircle(
        OilDailySeries series,
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness,
        double cd,
        double outerRadiusFt,
        IReadOnlyList<double>? skinCandidates = null)
    {
        ArgumentNullException.ThrowIfNull(series);
        ValidateReservoir(formationVolumeFactor, viscosity, porosity, totalCompressibility, wellboreRadius, thickness, cd);
        // The dimensionless outer radius is derived once from the outer and wellbore radii and
        // shared by every skin's stem.
        var outerRadiusD = ClosedCircleBoundary.DimensionlessOuterRadius(outerRadiusFt, wellboreRadius);

        var usesDefaultSkinCandidates = skinCandidates is not { Count: > 0 };
        // Null or empty input falls back to the closed-circle default list, which starts at 0
        // rather than -1.
        var candidates = !usesDefaultSkinCandidates ? skinCandidates! : DefaultClosedCircleSkinCandidates;
        foreach (var candidate in candidates)
        {
            ProductionBounds.SkinFactor.Validate(candidate, "skinFactor");
        }

        var timeDays = new double[series.Samples.Count];
        for (var index = 0; index < series.Samples.Count; index++)
        {
            timeDays[index] = series.Samples[index].TimeDays;
        }

        var normalizedRate = NormalizedRate.Oil(series);
        var logNormalized = LogNormalizedRate(normalizedRate);
        var stems = new ClosedCircleStems(cd, outerRadiusD);
        // Drainage area depends only on the outer radius, so it is computed once and stored on
        // every candidate match. No other matcher in this class passes a drainage area.
        var drainageArea = DrainageAreaAcres(outerRadiusFt);
        TypeCurveMatch? best = null;
        foreach (var skin in candidates)
        {
            var logQd = stems.BuildLogQd(skin);
            if (logQd is null)
            {
                // The closed-circle error reports the stem's own skin band floor and minimum
                // impedance rather than the generic window message.
                throw UnrepresentableSkinOnClosedCircle(skin, stems);
            }

            var stem = new Stem(stems.LogTd, logQd);
            // The named referenceLengthFt argument selects the longer overload. It is set to the
            // wellbore radius, the same length the shorter overload fixes.
            var candidateMatch = ShiftOntoStem(
                timeDays, normalizedRate, logNormalized, stem, skin,
                formationVolumeFactor, viscosity, porosity, totalCompressibility,
                wellboreRadius, thickness,
                referenceLengthFt: wellboreRadius,
                mobilityRatio: null, frontRadiusFt: null, drainageArea: drainageArea);
            // A strict < keeps the first of tied matches.
            if (best is null || candidateMatch.MatchResidual < best.MatchResidual)
            {
                best = candidateMatch;
            }
        }

        return best!;
    }

    /// <summary>
    /// Matches a fractured vertical well with its own constant-pressure stem per candidate skin.
    /// </summary>
    public static TypeCurveMatch FracturedVertical(
        OilDailySeries series,
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness,
        double cd,
        double fractureHalfLengthFt,
        FracturedVerticalKind kind,
        IReadOnlyList<double>? skinCandidates = null)
    {
        // Forwards with a null fcd, so the worker and the stem validation receive conductivity as
        // absent.
        return FracturedVerticalWithFcd(
            series, formationVolumeFactor, viscosity, porosity, totalCompressibility,
            wellboreRadius, thickness, cd, fractureHalfLengthFt, kind, skinCandidates, fcd: null);
    }

    /// <summary>Finite-conductivity overload of <see cref="FracturedVertical(OilDailySeries,double,double,double,double,double,double,double,double,FracturedVerticalKind,IReadOnlyList{double})"/> keyed on a finite <paramref name="fcd"/>.</summary>
    public static TypeCurveMatch FracturedVertical(
        OilDailySeries series,
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness,
        double cd,
        double fractureHalfLengthFt,
        FracturedVerticalKind kind,
        IReadOnlyList<double>? skinCandidates,
        double fcd)
    {
        // Forwards the conductivity as a nullable value, so one worker serves both public
        // overloads.
        return FracturedVerticalWithFcd(
            series, formationVolumeFactor, viscosity, porosity, totalCompressibility,
            wellboreRadius, thickness, cd, fractureHalfLengthFt, kind, skinCandidates, fcd);
    }

    private static TypeCurveMatch FracturedVerticalWithFcd(
        OilDailySeries series,
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness,
        double cd,
        double fractureHalfLengthFt,
        FracturedVerticalKind kind,
        IReadOnlyList<double>? skinCandidates,
        double? fcd)
    {
        ArgumentNullException.ThrowIfNull(series);
        ValidateReservoir(formationVolumeFactor, viscosity, porosity, totalCompressibility, wellboreRadius, thickness, cd);
        // Kind and conductivity are checked together, so a rejected combination fails before the
        // series is read.
        FracturedVerticalStems.ValidateKindAndFcd(kind, fcd);

        // An open skinCandidates set is honored as-is; the default set applies when none is supplied.
        var usesDefaultSkinCandidates = skinCandidates is not { Count: > 0 };
        // A null fcd picks the kind-only overload and a value picks the fcd overload. Both return
        // the same list; they differ only in what they validate.
        var candidates = usesDefaultSkinCandidates
            ? (fcd is null ? DefaultFracturedVerticalSkinCandidates(kind) : DefaultFracturedVerticalSkinCandidates(kind, fcd.Value))
            : skinCandidates!;
        foreach (var candidate in candidates)
        {
            ProductionBounds.SkinFactor.Validate(candidate, "skinFactor");
        }

        var timeDays = new double[series.Samples.Count];
        for (var index = 0; index < series.Samples.Count; index++)
        {
            timeDays[index] = series.Samples[index].TimeDays;
        }

        var normalizedRate = NormalizedRate.Oil(series);
        var logNormalized = LogNormalizedRate(normalizedRate);
        // The builder receives kind, storage, half-length, wellbore radius and conductivity once.
        // Every skin shares its LogTd grid.
        var stems = new FracturedVerticalStems(kind, cd, fractureHalfLengthFt, wellboreRadius, fcd);
        TypeCurveMatch? best = null;
        foreach (var skin in candidates)
        {
            var logQd = stems.BuildLogQd(skin);
            if (logQd is null)
            {
                // The failure message names the fracture family, and for finite conductivity it
                // also shows the F_CD value.
                throw UnrepresentableSkinOnFracturedVertical(skin, stems, kind, fcd);
            }

            var stem = new Stem(stems.LogTd, logQd);
            var candidateMatch = ShiftOntoStem(
                timeDays, normalizedRate, logNormalized, stem, skin,
                formationVolumeFactor, viscosity, porosity, totalCompressibility,
                wellboreRadius, thickness,
                referenceLengthFt: wellboreRadius,
                mobilityRatio: null, frontRadiusFt: null, drainageArea: null);
            // A strict < keeps the first of tied matches.
            if (best is null || candidateMatch.MatchResidual < best.MatchResidual)
            {
                best = candidateMatch;
            }
        }

        return best!;
    }

    /// <summary>
    /// Matches a horizontal well with its own constant-pressure stem on the drainhole geometry, with
    /// r_wa = r_w / L.
    /// </summary>
    public static TypeCurveMatch HorizontalWell(
        OilDailySeries series,
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness,
        double cd,
        double halfLengthFt,
        double hD,
        double zwD,
        HorizontalWellKind kind,
        IReadOnlyList<double>? skinCandidates = null)
    {
        ArgumentNullException.ThrowIfNull(series);
        ValidateReservoir(formationVolumeFactor, viscosity, porosity, totalCompressibility, wellboreRadius, thickness, cd);
        // The kind is checked before geometry, so an unsupported family fails first.
        HorizontalWellStems.ValidateShippedKind(kind);

        // The drainhole ratio r_wa = r_w / L is fixed by the caller-supplied geometry.
        var rwa = wellboreRadius / halfLengthFt;
        // Example: r_w = 0.3 ft and L = 1000 ft give r_wa = 0.0003. The geometry check sees this
        // ratio together with hD and zwD.
        HorizontalWellStems.ValidateGeometry(halfLengthFt, hD, zwD, rwa);

        // An open skinCandidates set is honored as-is; the default set applies when none is supplied.
        var usesDefaultSkinCandidates = skinCandidates is not { Count: > 0 };
        var candidates = usesDefaultSkinCandidates
            ? DefaultHorizontalWellSkinCandidates(kind)
            : skinCandidates!;
        foreach (var candidate in candidates)
        {
            ProductionBounds.SkinFactor.Validate(candidate, "skinFactor");
        }

        var timeDays = new double[series.Samples.Count];
        for (var index = 0; index < series.Samples.Count; index++)
        {
            timeDays[index] = series.Samples[index].TimeDays;
        }

        var normalizedRate = NormalizedRate.Oil(series);
        var logNormalized = LogNormalizedRate(normalizedRate);
        // The stems are built on the drainhole geometry. The shorter ShiftOntoStem overload called
        // below scales time with the wellbore radius as reference length.
        var stems = new HorizontalWellStems(cd, halfLengthFt, hD, zwD, rwa);
        TypeCurveMatch? best = null;
        foreach (var skin in candidates)
        {
            var logQd = stems.BuildLogQd(skin);
            if (logQd is null)
            {
                // Uses the horizontal-well message, which names the drainhole stem's band floor
                // and minimum impedance.
                throw UnrepresentableSkinOnHorizontalWell(skin, stems);
            }

            var stem = new Stem(stems.LogTd, logQd);
            var candidateMatch = ShiftOntoStem(
                timeDays, normalizedRate, logNormalized, stem, skin,
                formationVolumeFactor, viscosity, porosity, totalCompressibility,
                wellboreRadius, thickness);
            // A strict < keeps the first of tied matches.
            if (best is null || candidateMatch.MatchResidual < best.MatchResidual)
            {
                best = candidateMatch;
            }
        }

        return best!;
    }

    /// <summary>
    /// Matches a dual-porosity reservoir with its own constant-pressure stem for the given interporosity
    /// pair (ω, λ), family and matrix geometry.
    /// </summary>
    public static TypeCurveMatch DualPorosity(
        OilDailySeries series,
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness,
        double cd,
        double omega,
        double lambda,
        DualPorosityKind kind,
        DualPorosityMatrixGeometry geometry,
        IReadOnlyList<double>? skinCandidates = null)
    {
        ArgumentNullException.ThrowIfNull(series);
        ValidateReservoir(formationVolumeFactor, viscosity, porosity, totalCompressibility, wellboreRadius, thickness, cd);
        // Family, geometry, ω and λ are all validated before the series is read.
        DualPorosityStems.ValidateShippedFamily(kind, geometry);
        DualPorosityParameters.ValidateOmega(omega);
        DualPorosityParameters.ValidateLambda(lambda);

        // An open skinCandidates set is honored as-is; the default set applies when none is supplied.
        var usesDefaultSkinCandidates = skinCandidates is not { Count: > 0 };
        var candidates = usesDefaultSkinCandidates
            ? DefaultDualPorositySkinCandidates(kind, geometry)
            : skinCandidates!;
        foreach (var candidate in candidates)
        {
            ProductionBounds.SkinFactor.Validate(candidate, "skinFactor");
        }

        var timeDays = new double[series.Samples.Count];
        for (var index = 0; index < series.Samples.Count; index++)
        {
            timeDays[index] = series.Samples[index].TimeDays;
        }

        var normalizedRate = NormalizedRate.Oil(series);
        var logNormalized = LogNormalizedRate(normalizedRate);
        // ω, λ, kind and geometry are fixed for the whole call; only skin varies across the sweep.
        var stems = new DualPorosityStems(cd, omega, lambda, kind, geometry);
        TypeCurveMatch? best = null;
        foreach (var skin in candidates)
        {
            var logQd = stems.BuildLogQd(skin);
            if (logQd is null)
            {
                // Uses the dual-porosity message with the stem's band floor and minimum impedance.
                throw UnrepresentableSkinOnDualPorosity(skin, stems);
            }

            var stem = new Stem(stems.LogTd, logQd);
            var candidateMatch = ShiftOntoStem(
                timeDays, normalizedRate, logNormalized, stem, skin,
                formationVolumeFactor, viscosity, porosity, totalCompressibility,
                wellboreRadius, thickness,
                referenceLengthFt: wellboreRadius,
                mobilityRatio: null, frontRadiusFt: null, drainageArea: null);
            // A strict < keeps the first of tied matches.
            if (best is null || candidateMatch.MatchResidual < best.MatchResidual)
            {
                best = candidateMatch;
            }
        }

        return best!;
    }

    /// <summary>
    /// Matches a homogeneous inner region around the well with a homogeneous outer region for a single
    /// mobility ratio and inner-region front radius, sweeping the skin candidates.
    /// </summary>
    public static TypeCurveMatch RadialComposite(
        OilDailySeries series,
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness,
        double cd,
        double mobilityRatio,
        double storativityRatio,
        double frontRadiusFt,
        IReadOnlyList<double>? skinCandidates = null)
    {
        // Wraps the mobility ratio and front radius in one-element lists, so the general sweep
        // reduces to the skin list alone. The tie-break and defaults then behave exactly as in the
        // general overload.
        return RadialComposite(
            series, formationVolumeFactor, viscosity, porosity, totalCompressibility,
            wellboreRadius, thickness, cd, storativityRatio,
            mobilityRatioCandidates: new[] { mobilityRatio },
            frontRadiusFtCandidates: new[] { frontRadiusFt },
            skinCandidates: skinCandidates);
    }

    /// <summary>
    /// Matches a homogeneous inner region around the well with a homogeneous outer region, sweeping a
    /// skin candidate list, a mobility-ratio candidate list, and an inner-region front-radius candidate
    /// list.
    /// </summary>
    public static TypeCurveMatch RadialComposite(
        OilDailySeries series,
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness,
        double cd,
        double storativityRatio,
        IReadOnlyList<double>? mobilityRatioCandidates = null,
        IReadOnlyList<double>? frontRadiusFtCandidates = null,
        IReadOnlyList<double>? skinCandidates = null)
    {
        ArgumentNullException.ThrowIfNull(series);
        ValidateReservoir(formationVolumeFactor, viscosity, porosity, totalCompressibility, wellboreRadius, thickness, cd);
        // The storativity ratio is one value for the whole sweep, so it is validated once.
        RadialCompositeModel.ValidateStorativityRatio(storativityRatio);

        // Each list falls back to its own default when null or empty. With all three defaults the
        // sweep builds 10 skins × 5 mobility ratios × 4 front radii = 200 stems, each with its own
        // permeability search.
        var skinList = skinCandidates is { Count: > 0 } ? skinCandidates : DefaultSkinCandidates;
        var mobilityList = mobilityRatioCandidates is { Count: > 0 } ? mobilityRatioCandidates : DefaultMobilityRatioCandidates;
        var frontList = frontRadiusFtCandidates is { Count: > 0 } ? frontRadiusFtCandidates : DefaultFrontRadiusFtCandidates;

        foreach (var skin in skinList)
        {
            ProductionBounds.SkinFactor.Validate(skin, "skinFactor");
        }

        foreach (var m in mobilityList)
        {
            // Every mobility ratio is validated before any stem is built.
            RadialCompositeModel.ValidateMobilityRatio(m);
        }

        foreach (var r in frontList)
        {
            // Each front radius is passed through DimensionlessFrontRadius before the sweep. The
            // returned value is discarded, and the sweep computes front / wellboreRadius itself.
            RadialCompositeParameters.DimensionlessFrontRadius(r, wellboreRadius);
        }

        var timeDays = new double[series.Samples.Count];
        for (var index = 0; index < series.Samples.Count; index++)
        {
            timeDays[index] = series.Samples[index].TimeDays;
        }

        // Normalized rate and its log are shared by all combinations, since none of the swept
        // parameters touches the data.
        var normalizedRate = NormalizedRate.Oil(series);
        var logNormalized = LogNormalizedRate(normalizedRate);

        // One stem per (skin, mobility, front radius) combination.
        var stems = new RadialCompositeStems(cd, storativityRatio);
        // Sweep order is skin, then mobility ratio, then front radius. With the strict comparison,
        // a tie keeps the earliest combination in that nesting order.
        TypeCurveMatch? best = null;
        foreach (var skin in skinList)
        {
            foreach (var mobility in mobilityList)
            {
                foreach (var front in frontList)
                {
                    // Example: a 100 ft front with r_w = 0.3 ft gives a dimensionless front radius
                    // of about 333.
                    var rDD = front / wellboreRadius;
                    var logQd = stems.BuildLogQd(skin, mobility, rDD);
                    if (logQd is null)
                    {
                        // Failures here use the generic message, which names the fixed stem time
                        // window rather than a band floor.
                        throw UnrepresentableSkin(skin);
                    }

                    var stem = new Stem(stems.LogTd, logQd);
                    // The shorter overload sets the reference length to the wellbore radius. The
                    // mobility ratio and front radius just tried are recorded on the match so the
                    // winner reports them.
                    var candidateMatch = ShiftOntoStem(
                        timeDays, normalizedRate, logNormalized, stem, skin,
                        formationVolumeFactor, viscosity, porosity, totalCompressibility,
                        wellboreRadius, thickness,
                        mobilityRatio: mobility, frontRadiusFt: front);
                    // A strict < keeps the first of tied matches.
                    if (best is null || candidateMatch.MatchResidual < best.MatchResidual)
                    {
                        best = candidateMatch;
                    }
                }
            }
        }

        return best!;
    }

    /// <summary>
    /// Evaluates the closed-circle constant-pressure rate over the supplied production times, mirroring
    /// <see cref="EvaluateInfiniteHomogeneous(double[],double,double,double,double,double,double,double,double,double)"/>.
    /// </summary>
    public static double[] EvaluateClosedCircle(
        double[] timeDays,
        double permeabilityThickness,
        double skinFactor,
        double cd,
        double outerRadiusFt,
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness)
    {
        ArgumentNullException.ThrowIfNull(timeDays);
        ValidateReservoir(formationVolumeFactor, viscosity, porosity, totalCompressibility, wellboreRadius, thickness, cd);
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        // The outer radius is converted, and so checked, before kh, so an invalid radius is
        // reported first.
        var outerRadiusD = ClosedCircleBoundary.DimensionlessOuterRadius(outerRadiusFt, wellboreRadius);
        if (!double.IsFinite(permeabilityThickness) || permeabilityThickness <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(permeabilityThickness), permeabilityThickness,
                "Permeability-thickness must be finite and strictly positive.");
        }

        var permeability = permeabilityThickness / thickness;
        PermeabilityBounds.Positive.Validate(permeability, "k");

        var normalization = OilPressureConstant * formationVolumeFactor * viscosity / permeabilityThickness;
        var normalizedRates = new double[timeDays.Length];
        for (var index = 0; index < timeDays.Length; index++)
        {
            DeclineBounds.TimePositive.Validate(timeDays[index], "timeDays[i]");
            var timeHours = timeDays[index] * HoursPerDay;
            var constantOverTD = TimeConstantPerHour * permeability * timeHours
                / (porosity * viscosity * totalCompressibility * wellboreRadius * wellboreRadius);
            // Same t_D and rate group as the infinite case; the closed-circle rate additionally
            // takes the dimensionless outer radius.
            var dimensionless = RatePressureEquivalence.ClosedCircle(constantOverTD, cd, skinFactor, outerRadiusD);
            normalizedRates[index] = dimensionless / normalization;
        }

        return normalizedRates;
    }

    /// <summary>
    /// Evaluates the fractured-vertical constant-pressure rate over the supplied production times.
    /// </summary>
    public static double[] EvaluateFracturedVertical(
        double[] timeDays,
        double permeabilityThickness,
        double skinFactor,
        double cd,
        double fractureHalfLengthFt,
        FracturedVerticalKind kind,
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness)
    {
        // Null conductivity forwarded to the shared evaluator.
        return EvaluateFracturedVerticalWithFcd(
            timeDays, permeabilityThickness, skinFactor, cd, fractureHalfLengthFt, kind,
            formationVolumeFactor, viscosity, porosity, totalCompressibility, wellboreRadius, thickness, fcd: null);
    }

    /// <summary>Finite-conductivity overload of the fractured-vertical rate evaluation keyed on <paramref name="fcd"/>.</summary>
    public static double[] EvaluateFracturedVertical(
        double[] timeDays,
        double permeabilityThickness,
        double skinFactor,
        double cd,
        double fractureHalfLengthFt,
        FracturedVerticalKind kind,
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness,
        double fcd)
    {
        // Supplied conductivity forwarded as a nullable value.
        return EvaluateFracturedVerticalWithFcd(
            timeDays, permeabilityThickness, skinFactor, cd, fractureHalfLengthFt, kind,
            formationVolumeFactor, viscosity, porosity, totalCompressibility, wellboreRadius, thickness, fcd);
    }

    private static double[] EvaluateFracturedVerticalWithFcd(
        double[] timeDays,
        double permeabilityThickness,
        double skinFactor,
        double cd,
        double fractureHalfLengthFt,
        FracturedVerticalKind kind,
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness,
        double? fcd)
    {
        ArgumentNullException.ThrowIfNull(timeDays);
        ValidateReservoir(formationVolumeFactor, viscosity, porosity, totalCompressibility, wellboreRadius, thickness, cd);
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        // Kind and conductivity are checked with the same rule the matcher applies, so evaluation
        // accepts what matching accepts.
        FracturedVerticalStems.ValidateKindAndFcd(kind, fcd);
        if (!double.IsFinite(permeabilityThickness) || permeabilityThickness <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(permeabilityThickness), permeabilityThickness,
                "Permeability-thickness must be finite and strictly positive.");
        }

        var permeability = permeabilityThickness / thickness;
        PermeabilityBounds.Positive.Validate(permeability, "k");

        var normalization = OilPressureConstant * formationVolumeFactor * viscosity / permeabilityThickness;
        var normalizedRates = new double[timeDays.Length];
        for (var index = 0; index < timeDays.Length; index++)
        {
            DeclineBounds.TimePositive.Validate(timeDays[index], "timeDays[i]");
            var timeHours = timeDays[index] * HoursPerDay;
            var constantOverTD = TimeConstantPerHour * permeability * timeHours
                / (porosity * viscosity * totalCompressibility * wellboreRadius * wellboreRadius);
            // The fracture rate receives the physical half-length and wellbore radius along with
            // t_D on the wellbore-radius basis.
            var dimensionless = RatePressureEquivalence.FracturedVerticalWithFcd(
                constantOverTD, cd, skinFactor, kind, fractureHalfLengthFt, wellboreRadius, fcd);
            normalizedRates[index] = dimensionless / normalization;
        }

        return normalizedRates;
    }

    /// <summary>
    /// Evaluates the horizontal-well constant-pressure rate over the supplied production times.
    /// </summary>
    public static double[] EvaluateHorizontalWell(
        double[] timeDays,
        double permeabilityThickness,
        double skinFactor,
        double cd,
        double halfLengthFt,
        double hD,
        double zwD,
        HorizontalWellKind kind,
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness)
    {
        ArgumentNullException.ThrowIfNull(timeDays);
        ValidateReservoir(formationVolumeFactor, viscosity, porosity, totalCompressibility, wellboreRadius, thickness, cd);
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        HorizontalWellStems.ValidateShippedKind(kind);
        // Same r_wa = r_w / L and geometry check as the horizontal matcher, so evaluation and
        // matching agree on the drainhole ratio.
        var rwa = wellboreRadius / halfLengthFt;
        HorizontalWellStems.ValidateGeometry(halfLengthFt, hD, zwD, rwa);
        if (!double.IsFinite(permeabilityThickness) || permeabilityThickness <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(permeabilityThickness), permeabilityThickness,
                "Permeability-thickness must be finite and strictly positive.");
        }

        var permeability = permeabilityThickness / thickness;
        PermeabilityBounds.Positive.Validate(permeability, "k");

        var normalization = OilPressureConstant * formationVolumeFactor * viscosity / permeabilityThickness;
        var normalizedRates = new double[timeDays.Length];
        for (var index = 0; index < timeDays.Length; index++)
        {
            DeclineBounds.TimePositive.Validate(timeDays[index], "timeDays[i]");
            var timeHours = timeDays[index] * HoursPerDay;
            var constantOverTD = TimeConstantPerHour * permeability * timeHours
                / (porosity * viscosity * totalCompressibility * wellboreRadius * wellboreRadius);
            // Drainhole geometry and r_wa go to the rate function unchanged at every time.
            var dimensionless = RatePressureEquivalence.HorizontalWell(
                constantOverTD, cd, skinFactor, kind, halfLengthFt, hD, zwD, rwa);
            normalizedRates[index] = dimensionless / normalization;
        }

        return normalizedRates;
    }

    /// <summary>
    /// Evaluates the dual-porosity constant-pressure rate over the supplied production times.
    /// </summary>
    public static double[] EvaluateDualPorosity(
        double[] timeDays,
        double permeabilityThickness,
        double skinFactor,
        double cd,
        double omega,
        double lambda,
        DualPorosityKind kind,
        DualPorosityMatrixGeometry geometry,
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness)
    {
        ArgumentNullException.ThrowIfNull(timeDays);
        ValidateReservoir(formationVolumeFactor, viscosity, porosity, totalCompressibility, wellboreRadius, thickness, cd);
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        // Family, geometry, ω and λ are checked in the same order as the dual-porosity matcher.
        DualPorosityStems.ValidateShippedFamily(kind, geometry);
        DualPorosityParameters.ValidateOmega(omega);
        DualPorosityParameters.ValidateLambda(lambda);
        if (!double.IsFinite(permeabilityThickness) || permeabilityThickness <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(permeabilityThickness), permeabilityThickness,
                "Permeability-thickness must be finite and strictly positive.");
        }

        var permeability = permeabilityThickness / thickness;
        PermeabilityBounds.Positive.Validate(permeability, "k");

        var normalization = OilPressureConstant * formationVolumeFactor * viscosity / permeabilityThickness;
        var normalizedRates = new double[timeDays.Length];
        for (var index = 0; index < timeDays.Length; index++)
        {
            DeclineBounds.TimePositive.Validate(timeDays[index], "timeDays[i]");
            var timeHours = timeDays[index] * HoursPerDay;
            var constantOverTD = TimeConstantPerHour * permeability * timeHours
                / (porosity * viscosity * totalCompressibility * wellboreRadius * wellboreRadius);
            // ω, λ, kind and geometry are passed unchanged for every time.
            var dimensionless = RatePressureEquivalence.DualPorosity(
                constantOverTD, cd, skinFactor, omega, lambda, kind, geometry);
            normalizedRates[index] = dimensionless / normalization;
        }

        return normalizedRates;
    }

    /// <summary>
    /// Evaluates the radial composite constant-pressure rate at a set of production times under a fit's
    /// skin, mobility ratio, and inner-region front radius, mirroring
    /// <see cref="EvaluateInfiniteHomogeneous(double[],double,double,double,double,double,double,double,double,double)"/>.
    /// </summary>
    public static double[] EvaluateRadialComposite(
        double[] timeDays,
        double permeabilityThickness,
        double skinFactor,
        double cd,
        double mobilityRatio,
        double storativityRatio,
        double frontRadiusFt,
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness)
    {
        ArgumentNullException.ThrowIfNull(timeDays);
        ValidateReservoir(formationVolumeFactor, viscosity, porosity, totalCompressibility, wellboreRadius, thickness, cd);
        ProductionBounds.SkinFactor.Validate(skinFactor, nameof(skinFactor));
        RadialCompositeModel.ValidateMobilityRatio(mobilityRatio);
        RadialCompositeModel.ValidateStorativityRatio(storativityRatio);
        // The dimensionless front radius returned here is the value passed to the rate function
        // below.
        var rDD = RadialCompositeParameters.DimensionlessFrontRadius(frontRadiusFt, wellboreRadius);
        if (!double.IsFinite(permeabilityThickness) || permeabilityThickness <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(permeabilityThickness), permeabilityThickness,
                "Permeability-thickness must be finite and strictly positive.");
        }

        var permeability = permeabilityThickness / thickness;
        PermeabilityBounds.Positive.Validate(permeability, "k");

        var normalization = OilPressureConstant * formationVolumeFactor * viscosity / permeabilityThickness;
        var normalizedRates = new double[timeDays.Length];
        for (var index = 0; index < timeDays.Length; index++)
        {
            DeclineBounds.TimePositive.Validate(timeDays[index], "timeDays[i]");
            var timeHours = timeDays[index] * HoursPerDay;
            var constantOverTD = TimeConstantPerHour * permeability * timeHours
                / (porosity * viscosity * totalCompressibility * wellboreRadius * wellboreRadius);
            // Both mobility and storativity ratios are fixed for every time.
            var dimensionless = RatePressureEquivalence.RadialComposite(constantOverTD, cd, skinFactor, mobilityRatio, storativityRatio, rDD);
            normalizedRates[index] = dimensionless / normalization;
        }

        return normalizedRates;
    }

    /// <summary>
    /// Shared input check for every matcher and evaluator. It runs in a fixed order (B, μ, φ, c_t,
    /// r_w, h, C_D), so the first bound that fails decides which argument the error names.
    /// </summary>
    private static void ValidateReservoir(
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness,
        double cd)
    {
        FvfBounds.Oil.Validate(formationVolumeFactor, nameof(formationVolumeFactor));
        PtaFluidBounds.Viscosity.Validate(viscosity, nameof(viscosity));
        PorosityBounds.Positive.Validate(porosity, nameof(porosity));
        CompressibilityBounds.Any.Validate(totalCompressibility, nameof(totalCompressibility));
        ReservoirLengthBounds.WellboreRadiusPositive.Validate(wellboreRadius, nameof(wellboreRadius));
        ReservoirLengthBounds.FormationThicknessPositive.Validate(thickness, nameof(thickness));
        PtaDimensionlessBounds.Storage.Validate(cd, nameof(cd));
    }

    /// <summary>
    /// Circle area π·r² in square feet converted to acres at 43,560 ft² per acre. For r = 1000 ft
    /// that is about 3.14e6 ft², or 72.1 acres.
    /// </summary>
    private static double DrainageAreaAcres(double outerRadiusFt)
    {
        var areaFt2 = Math.PI * outerRadiusFt * outerRadiusFt;
        return areaFt2 / 43560.0;
    }

    /// <summary>
    /// Builds the closed-circle error with the rejected skin, the lowest skin the stem accepts and
    /// its minimum impedance. All three are formatted with the invariant culture to at most four
    /// decimals.
    /// </summary>
    private static ArgumentException UnrepresentableSkinOnClosedCircle(
        double skinFactor,
        ClosedCircleStems stems)
    {
        // Name the band floor and the stem's minimum impedance.
        var trough = skinFactor.ToString("0.####", CultureInfo.InvariantCulture);
        var bandLowerBound = stems.SkinBandLowerBound.ToString("0.####", CultureInfo.InvariantCulture);
        var minImpedance = stems.MinImpedance.ToString("0.####", CultureInfo.InvariantCulture);
        return new ArgumentException(
            $"Skin {trough} is outside the band the closed-circle stem can represent (S > {bandLowerBound}). " +
            $"The sandface impedance of the closed circle falls to {minImpedance} at the early-time end of the " +
            "stem's dimensionless time window, so the wellbore impedance turns negative there and the van " +
            "Everdingen-Hurst constant-pressure rate has no solution. Pass a skin the model can represent, " +
            "or use the effective-radius skin model r_wa = r_w * e^(-S), which has no pole.",
            "skinCandidates");
    }

    /// <summary>
    /// Same pattern for fractures, with up to six decimals for band floor and impedance so small
    /// values stay visible.
    /// </summary>
    private static ArgumentException UnrepresentableSkinOnFracturedVertical(
        double skinFactor,
        FracturedVerticalStems stems,
        FracturedVerticalKind kind,
        double? fcd)
    {
        // Name the band floor, the stem's minimum impedance, and the fracture family.
        var skinFactorText = skinFactor.ToString("0.####", CultureInfo.InvariantCulture);
        var bandLowerBoundText = stems.SkinBandLowerBound.ToString("0.######", CultureInfo.InvariantCulture);
        var minImpedanceText = stems.MinImpedance.ToString("0.######", CultureInfo.InvariantCulture);
        // Any kind other than the two named ones is described as uniform-flux. fcd is dereferenced
        // only in the finite-conductivity arm.
        var kindText = kind switch
        {
            FracturedVerticalKind.InfiniteConductivity => "infinite-conductivity",
            FracturedVerticalKind.FiniteConductivity => "finite-conductivity (F_CD = " + fcd!.Value.ToString("0.###", CultureInfo.InvariantCulture) + ")",
            _ => "uniform-flux",
        };
        return new ArgumentException(
            $"Skin {skinFactorText} is outside the band the fractured-vertical stem can represent (S > {bandLowerBoundText}). " +
            $"The sandface impedance of the {kindText} fracture falls to {minImpedanceText} at the early-time end of " +
            "the stem's dimensionless time window, so the wellbore impedance turns negative there and the van " +
            "Everdingen-Hurst constant-pressure rate has no solution. Pass a skin the model can represent.",
            "skinCandidates");
    }

    /// <summary>
    /// Horizontal-well version of the band-floor error, also with six decimals for band floor and
    /// impedance.
    /// </summary>
    private static ArgumentException UnrepresentableSkinOnHorizontalWell(
        double skinFactor,
        HorizontalWellStems stems)
    {
        // Name the band floor and the stem's minimum impedance.
        var skinFactorText = skinFactor.ToString("0.####", CultureInfo.InvariantCulture);
        var bandLowerBoundText = stems.SkinBandLowerBound.ToString("0.######", CultureInfo.InvariantCulture);
        var minImpedanceText = stems.MinImpedance.ToString("0.######", CultureInfo.InvariantCulture);
        return new ArgumentException(
            $"Skin {skinFactorText} is outside the band the horizontal stem can represent (S > {bandLowerBoundText}). " +
            $"The sandface impedance of the drainhole falls to {minImpedanceText} at the early-time end of " +
            "the stem's dimensionless time window, so the wellbore impedance turns negative there and the van " +
            "Everdingen-Hurst constant-pressure rate has no solution. Pass a skin the model can represent.",
            "skinCandidates");
    }

    /// <summary>
    /// Dual-porosity version of the band-floor error, with the same formatting.
    /// </summary>
    private static ArgumentException UnrepresentableSkinOnDualPorosity(
        double skinFactor,
        DualPorosityStems stems)
    {
        // Name the band floor and the stem's minimum impedance.
        var skinFactorText = skinFactor.ToString("0.####", CultureInfo.InvariantCulture);
        var bandLowerBoundText = stems.SkinBandLowerBound.ToString("0.######", CultureInfo.InvariantCulture);
        var minImpedanceText = stems.MinImpedance.ToString("0.######", CultureInfo.InvariantCulture);
        return new ArgumentException(
            $"Skin {skinFactorText} is outside the band the dual-porosity stem can represent (S > {bandLowerBoundText}). " +
            $"The sandface impedance of the dual-porosity reservoir falls to {minImpedanceText} at the " +
            "early-time end of the stem's dimensionless time window, so the wellbore impedance turns negative " +
            "there and the van Everdingen-Hurst constant-pressure rate has no solution. Pass a skin the model " +
            "can represent.",
            "skinCandidates");
    }

    /// <summary>
    /// Generic error used by the infinite-homogeneous and radial composite matchers. Since it has
    /// no stem at hand, it reports the fixed StemTdMin to StemTdMax window in E1 notation.
    /// </summary>
    private static ArgumentException UnrepresentableSkin(double skinFactor)
    {
        var trough = skinFactor.ToString("0.####", CultureInfo.InvariantCulture);
        var window = StemTdMin.ToString("E1", CultureInfo.InvariantCulture) + " to " + StemTdMax.ToString("E1", CultureInfo.InvariantCulture);
        return new ArgumentException(
            $"Skin {trough} cannot be represented by the constant-pressure stem over its dimensionless time " +
            $"window (t_D {window}): the wellbore impedance turns negative there, so the van Everdingen–Hurst " +
            $"constant-pressure rate has no solution. This match cannot represent skin below about -1; pass a " +
            "skin the model can represent.",
            "skinCandidates");
    }

    /// <summary>
    /// Natural log of each normalized rate, in input order. A non-positive rate yields NaN or
    /// negative infinity here, but TryResidual rejects the trial on that sample before its log is
    /// used.
    /// </summary>
    private static double[] LogNormalizedRate(double[] normalizedRate)
    {
        var logRate = new double[normalizedRate.Length];
        for (var index = 0; index < normalizedRate.Length; index++)
        {
            logRate[index] = Math.Log(normalizedRate[index]);
        }

        return logRate;
    }

    /// <summary>
    /// Matches one candidate stem onto the series by a geometric shift of production time onto the
    /// stem's dimensionless time, using the wellbore radius as reference length. Scores the log-rate
    /// residual per shift, interpolating the stem between its samples.
    /// </summary>
    private static TypeCurveMatch ShiftOntoStem(
        double[] timeDays,
        double[] normalizedRate,
        double[] logNormalizedRate,
        Stem stem,
        double skinFactor,
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness,
        double? mobilityRatio = null,
        double? frontRadiusFt = null,
        double? drainageArea = null)
    {
        // The shorter overload fixes the reference length to the wellbore radius and forwards
        // everything else unchanged.
        return ShiftOntoStem(
            timeDays, normalizedRate, logNormalizedRate, stem, skinFactor,
            formationVolumeFactor, viscosity, porosity, totalCompressibility,
            wellboreRadius, thickness, wellboreRadius, mobilityRatio, frontRadiusFt, drainageArea);
    }

    /// <summary>
    /// Searches permeability for the shift that best lays the series onto one stem. It uses a
    /// coarse 41-point log grid, then eight shrinking local grids around the best point. A point
    /// replaces the best only when its residual is strictly lower.
    /// </summary>
    private static TypeCurveMatch ShiftOntoStem(
        double[] timeDays,
        double[] normalizedRate,
        double[] logNormalizedRate,
        Stem stem,
        double skinFactor,
        double formationVolumeFactor,
        double viscosity,
        double porosity,
        double totalCompressibility,
        double wellboreRadius,
        double thickness,
        double referenceLengthFt,
        double? mobilityRatio,
        double? frontRadiusFt,
        double? drainageArea)
    {
        // Holds φ·μ·c_t·L², the denominator of t_D, so timeFactor·k·t_days equals t_D. With φ =
        // 0.1, μ = 2, c_t = 1e-5 and L = 0.3 it is 1.8e-7, and timeFactor = 0.0063288/1.8e-7 ≈
        // 35,160.
        var hydraulicDiffusivity = porosity * viscosity * totalCompressibility * referenceLengthFt * referenceLengthFt;
        var timeFactor = TimeConstantPerHour * HoursPerDay / hydraulicDiffusivity;

        // Permeability is searched in log space from 0.001 to 5000. The log span is ln(5e6) ≈
        // 15.42, so the 40 coarse steps are about 0.386 each, roughly a factor of 1.47 in
        // permeability.
        var logPermLow = Math.Log(1e-3);
        var logPermHigh = Math.Log(5000.0);
        var center = 0.5 * (logPermLow + logPermHigh);
        var bestResidual = double.PositiveInfinity;
        double bestCenter = center;
        // NaN marks that no trial has been accepted yet; the check after the coarse pass relies on
        // it.
        double bestGroup = double.NaN;
        double bestTime = double.NaN;

        const int coarsePoints = 40;
        // The inclusive bound gives 41 points, so both ends of the range are tried.
        for (var point = 0; point <= coarsePoints; point++)
        {
            var logPerm = logPermLow + (logPermHigh - logPermLow) * point / coarsePoints;
            if (TryResidual(
                timeDays, normalizedRate, logNormalizedRate,
                stem, Math.Exp(logPerm), timeFactor,
                formationVolumeFactor, viscosity, thickness,
                out var group, out var time, out var residual) && residual < bestResidual)
            {
                bestResidual = residual;
                bestCenter = logPerm;
                bestGroup = group;
                bestTime = time;
            }
        }

        // If no coarse permeability mapped every sample inside the stem with positive rates, the
        // search stops here. Refinement needs an accepted starting point.
        if (!double.IsFinite(bestGroup))
        {
            throw new ConvergenceException("Type-curve shift did not find an overlapping time match.");
        }

        // The first half-width equals one coarse step, so the first local grid spans the
        // neighboring coarse points. The window is not clipped, so at an edge it can reach one
        // coarse step beyond 0.001 or 5000.
        var halfWidth = (logPermHigh - logPermLow) / coarsePoints;
        // Each of the 8 rounds samples 9 points across ±halfWidth, then shrinks halfWidth by 0.4.
        // The last round uses about 0.386·0.4^7 ≈ 6.3e-4, a local step near 1.6e-4 in ln k.
        for (var refinement = 0; refinement < 8; refinement++)
        {
            // The round's bounds are fixed from bestCenter at the start. An improvement found
            // mid-round shifts the next round's window, not this one.
            var lowerBound = bestCenter - halfWidth;
            var upperBound = bestCenter + halfWidth;
            const int localPoints = 8;
            for (var point = 0; point <= localPoints; point++)
            {
                var logPerm = lowerBound + (upperBound - lowerBound) * point / localPoints;
                if (TryResidual(
                    timeDays, normalizedRate, logNormalizedRate,
                    stem, Math.Exp(logPerm), timeFactor,
                    formationVolumeFactor, viscosity, thickness,
                    out var group, out var time, out var residual) && residual < bestResidual)
                {
                    bestResidual = residual;
                    bestCenter = logPerm;
                    bestGroup = group;
                    bestTime = time;
                }
            }

            halfWidth *= 0.4;
        }

        // Inverts the rate group, kh = 141.2·B·μ / group, so the reported kh is the winning
        // permeability times the thickness used in TryResidual.
        var permeabilityThickness = OilPressureConstant * formationVolumeFactor * viscosity / bestGroup;
        // mobilityRatio and frontRadiusFt stay null except in radial composite sweeps, and
        // drainageArea is set only by the closed-circle matcher.
        return new TypeCurveMatch(
            permeabilityThickness,
            skinFactor,
            drainageArea,
            bestGroup,
            bestTime,
            bestResidual,
            mobilityRatio,
            frontRadiusFt);
    }

    /// <summary>
    /// Scores one trial permeability. Every sample must map inside the stem with a positive
    /// observed rate, or the whole trial is rejected. On success the residual is the root mean
    /// square of ln(model rate) − ln(observed rate).
    /// </summary>
    private static bool TryResidual(
        double[] timeDays,
        double[] normalizedRate,
        double[] logNormalizedRate,
        Stem stem,
        double permeability,
        double timeFactor,
        double formationVolumeFactor,
        double viscosity,
        double thickness,
        out double oilWellTestRateGroup,
        out double timeMatchGroup,
        out double matchResidual)
    {
        // Outputs start at failure values, so every early return leaves NaN groups and an infinite
        // residual.
        oilWellTestRateGroup = double.NaN;
        timeMatchGroup = double.NaN;
        matchResidual = double.PositiveInfinity;

        // The negated comparison also rejects NaN, not only zero and negative values.
        if (!(permeability > 0.0) || !double.IsFinite(permeability))
        {
            return false;
        }

        // timeMatchGroup is t_D per day at this permeability. The rate group uses the same k·h
        // that ShiftOntoStem later recovers as kh.
        timeMatchGroup = timeFactor * permeability;
        oilWellTestRateGroup = OilPressureConstant * formationVolumeFactor * viscosity / (permeability * thickness);

        if (!(oilWellTestRateGroup > 0.0) || !double.IsFinite(oilWellTestRateGroup)
            || !(timeMatchGroup > 0.0))
        {
            return false;
        }

        double sum = 0.0;
        for (var index = 0; index < timeDays.Length; index++)
        {
            // Example: a time group of 35,160 and a 10-day sample give t_D ≈ 3.5e5, inside the 1e2
            // to 1e9 span named by StemTdMin and StemTdMax.
            var matchTime = timeMatchGroup * timeDays[index];
            // stemLogQd receives the interpolated q_D itself, not its log, because
            // TryInterpolateLogQd returns Math.Exp of the interpolated value. One sample outside
            // the stem, or one with a non-positive observed rate, fails the whole trial.
            if (!stem.TryInterpolateLogQd(matchTime, out var stemLogQd) || stemLogQd <= 0.0 || normalizedRate[index] <= 0.0)
            {
                return false;
            }

            // Model normalized rate is q_D divided by the rate group, the same formula the
            // Evaluate methods use.
            var normalizedCurve = stemLogQd / oilWellTestRateGroup;
            if (!(normalizedCurve > 0.0) || !double.IsFinite(normalizedCurve))
            {
                return false;
            }

            // Compared in log space, so a factor-of-two miss costs ln 2 ≈ 0.69 whether rates are
            // large or small.
            var delta = Math.Log(normalizedCurve) - logNormalizedRate[index];
            sum += delta * delta;
        }

        // RMS over all samples. With zero samples this is 0/0 = NaN, so every trial fails and the
        // search ends in ConvergenceException.
        matchResidual = Math.Sqrt(sum / timeDays.Length);
        return double.IsFinite(matchResidual);
    }

    /// <summary>
    /// One log-spaced stem of the constant-pressure dimensionless rate, with log-linear interpolation
    /// onto a time-match coordinate.
    /// </summary>
    private readonly struct Stem
    {
        /// <summary>
        /// Log dimensionless times. They must be ascending for the range check and
        /// Array.BinarySearch below; the array is stored as given, not copied.
        /// </summary>
        private readonly double[] logTd;
        /// <summary>
        /// Log q_D for each entry of logTd, index for index.
        /// </summary>
        private readonly double[] logQd;

        public Stem(double[] logTd, double[] logQd)
        {
            this.logTd = logTd;
            this.logQd = logQd;
        }

        /// <summary>
        /// Interpolates the stem rate at a time-match coordinate; returns <c>false</c> outside the stem.
        /// </summary>
        public bool TryInterpolateLogQd(double td, out double qd)
        {
            qd = double.NaN;
            // Zero, negative, NaN and infinite times are refused before the log is taken.
            if (!(td > 0.0) || !double.IsFinite(td))
            {
                return false;
            }

            var logTd = Math.Log(td);
            // Times outside the first and last sample are refused rather than extrapolated; the
            // end samples themselves are accepted.
            if (logTd < this.logTd[0] || logTd > this.logTd[^1])
            {
                return false;
            }

            // An exact hit returns that sample's rate without interpolating.
            var position = Array.BinarySearch(this.logTd, logTd);
            if (position >= 0)
            {
                qd = Math.Exp(logQd[position]);
                return true;
            }

            // The bitwise complement gives the index of the first larger entry. After the range
            // check it lies in 1 to Length−1, and the guard refuses anything else.
            var upper = ~position;
            if (upper <= 0 || upper >= this.logTd.Length)
            {
                return false;
            }

            var lower = upper - 1;
            // Interpolation is linear in log t_D and log q_D, a power law between neighbors.
            // Halfway in log time between samples with log q_D of 0 and ln 2 gives q_D = √2 ≈
            // 1.414.
            var fraction = (logTd - this.logTd[lower]) / (this.logTd[upper] - this.logTd[lower]);
            qd = Math.Exp(logQd[lower] + (fraction * (logQd[upper] - logQd[lower])));
            // A non-finite or non-positive result is reported as a miss, so callers only ever
            // receive a usable positive rate.
            return double.IsFinite(qd) && qd > 0.0;
        }
    }
}
