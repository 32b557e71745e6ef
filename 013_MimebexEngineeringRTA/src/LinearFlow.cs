namespace Mimebex.Engineering.RTA;

using System;
using System.Collections.Generic;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

/// <summary>
/// Formation linear-flow analysis on the specialized plot.
/// <para>
/// The inverse normalized pressure is plotted against the square root of the
/// linear superposition time √t<sub>LS</sub>. The slope of the straight line
/// gives the product x<sub>f</sub>·√k. With a supplied fracture half-length
/// this yields the permeability, the distance of investigation y<sub>e</sub>
/// and the stimulated reservoir volume.
/// </para>
/// </summary>
public static class LinearFlow
{
    /// <summary>
    /// Numeric prefactor 141.2 for the oil linear-flow slope:
    /// <c>m = 141.2 · bo / (h · xf · √k) · √(μ/(φ · ct))</c> →
    /// <c>xf · √k [ft·mD] = 141.2 · bo / (m · h) · √(μ/(φ · ct))</c>
    /// with mD→ft² conversion 0.01987999831191621.
    /// </summary>
    public const double OilPressureGroup = 141.2;

    /// <summary>
    /// Numeric prefactor 1422 for the gas linear-flow slope:
    /// <c>m = 1422 · tR / (h · xf · √k) · √(1/(φ · μ · ct))</c> →
    /// <c>xf · √k [ft·mD] = 1422 · tR / (m · h) · √(1/(φ · μ · ct))</c>
    /// with mD→ft² conversion 0.01987999831191621.
    /// </summary>
    public const double GasPseudopressureGroup = 1422.0;

    /// <summary>Diffusivity time group in field units with time in days (0.006328).</summary>
    public const double TimeGroupPerDay = 0.006328;

    /// <summary>
    /// Factor used when converting a distance of investigation back to an
    /// end-of-linear-flow time:
    /// <c>t<sub>elf</sub> = y<sub>e</sub>² · φ · μ · c<sub>t</sub> · 0.25 / (0.006328 · k)</c>,
    /// the inverse of <see cref="DistanceOfInvestigation"/>.
    /// </summary>
    public const double EndOfLinearFlowTDye = 0.25;

    /// <summary>
    /// Relative residual threshold for auto-detecting the end of the
    /// straight-line section when the caller doesn't supply
    /// <c>endOfLinearFlowDays</c>. Computed as
    /// <c>|actual − predicted| / max(|actual|, |predicted|)</c> against
    /// a fit over the traversed prefix; stop including subsequent points
    /// when the next point's residual exceeds this threshold. The analyst can
    /// provide <c>endOfLinearFlowDays</c> explicitly via
    /// <see cref="OilSrv(OilDailySeries, Length, VolumeFactor, Viscosity, Porosity, Compressibility, Length, Double, Double)"/>.
    /// </summary>
    public const double EndOfLinearFlowRelativeResidual = 0.05;

    /// <summary>
    /// The oil specialized-plot slope prefactor —
    /// <see cref="OilPressureGroup"/> · √(0.01987999831191621).
    /// </summary>
    public static double OilSlopePrefactor => OilPressureGroup * Math.Sqrt(0.01987999831191621);

    /// <summary>
    /// The gas specialized-plot slope prefactor — <see cref="GasPseudopressureGroup"/>
    /// · √(0.01987999831191621).
    /// </summary>
    public static double GasSlopePrefactor => GasPseudopressureGroup * Math.Sqrt(0.01987999831191621);

    /// <summary>
    /// Straight-line specialized-plot fit for oil: ordinary least squares of
    /// 1/p<sub>DN</sub> vs √t<sub>LS</sub> over all samples. <c>xf · √k</c> is
    /// derived from the slope and the supplied (h, bo, μ, φ, ct). Normalized rates
    /// are carried on the returned points.
    /// Throws <see cref="ArgumentException"/> when fewer than two samples are
    /// given, when a superposition time is not finite and positive, or when the
    /// derived product is not finite and positive.
    /// </summary>
    public static OilLinearFlowFit Oil(
        OilDailySeries series,
        Length netPay,
        VolumeFactor oilFormationVolumeFactor,
        Viscosity viscosity,
        Porosity porosity,
        Compressibility totalCompressibility)
    {
        ArgumentNullException.ThrowIfNull(series);
        ArgumentNullException.ThrowIfNull(netPay);
        ArgumentNullException.ThrowIfNull(oilFormationVolumeFactor);
        ArgumentNullException.ThrowIfNull(viscosity);
        ArgumentNullException.ThrowIfNull(porosity);
        ArgumentNullException.ThrowIfNull(totalCompressibility);
        if (series.Samples.Count < 2)
        {
            throw new ArgumentException("Straight-line linear-flow analysis needs at least two samples.", nameof(series));
        }

        var hFt = netPay.Feet;
        ReservoirLengthBounds.FormationThicknessPositive.Validate(hFt, "h");
        var bo = oilFormationVolumeFactor.BblPerStb;
        ProductionBounds.FormationVolumeFactor.Validate(bo, "bo");
        ViscosityBounds.Oil.Validate(viscosity, nameof(viscosity));
        var phi = porosity.Fraction;
        PorosityBounds.Rock.Validate(phi, "phi");
        // Zero porosity is rejected separately from the rock bounds because it would divide by
        // zero inside the square root of the slope relation.
        if (phi <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(porosity), "Porosity must be strictly positive.");
        }
        var ct = totalCompressibility.PerPsi();
        CompressibilityBounds.Any.Validate(ct, "ct");
        var mu = viscosity.CP;

        var tls = LinearSuperpositionTime.Oil(series);
        var pDNi = InverseNormalizedPressure.Oil(series);
        var qDN = NormalizedRate.Oil(series);

        var xs = new double[tls.Length];
        var points = new OilLinearFlowPoint[tls.Length];
        // The loop runs to tls.Length and indexes the samples, inverse pressures and rates at the
        // same i, so those must be at least as long as tls.
        for (var i = 0; i < tls.Length; i++)
        {
            // The superposition time must be strictly positive so its √ is real.
            if (tls[i] <= 0 || !double.IsFinite(tls[i]))
            {
                throw new ArgumentException("Linear superposition time must be finite and strictly positive.", nameof(series));
            }
            xs[i] = Math.Sqrt(tls[i]);
            points[i] = new OilLinearFlowPoint(series.Samples[i].TimeDays, tls[i], xs[i], pDNi[i], qDN[i]);
        }

        var line = LinearFlowLine.OrdinaryLeastSquares(xs, pDNi);
        var mOil = OilProductFromSlope(line.Slope, hFt, bo, mu, phi, ct);
        // A zero slope makes the product infinite and a negative slope makes it negative. Both are
        // rejected here.
        RequirePositiveProduct(mOil);
        return new OilLinearFlowFit(line.Slope, line.Intercept, mOil, points);
    }

    /// <summary>
    /// Straight-line specialized-plot fit for gas: ordinary least squares of
    /// 1/m(p̄)<sub>DN</sub> vs √t<sub>LS</sub> over all samples, with the
    /// superposition time taken from pseudotime. <c>xf · √k</c> is derived from
    /// the slope and the supplied (h, tR, μ, φ, ct).
    /// Throws <see cref="ArgumentException"/> when fewer than two samples are
    /// given, when a superposition time is not finite and positive, or when the
    /// derived product is not finite and positive.
    /// </summary>
    public static GasLinearFlowFit Gas(
        GasDailySeries series,
        Length netPay,
        Temperature reservoirTemperature,
        Viscosity viscosity,
        Porosity porosity,
        Compressibility totalCompressibility)
    {
        ArgumentNullException.ThrowIfNull(series);
        ArgumentNullException.ThrowIfNull(netPay);
        ArgumentNullException.ThrowIfNull(reservoirTemperature);
        ArgumentNullException.ThrowIfNull(viscosity);
        ArgumentNullException.ThrowIfNull(porosity);
        ArgumentNullException.ThrowIfNull(totalCompressibility);
        if (series.Samples.Count < 2)
        {
            throw new ArgumentException("Straight-line linear-flow analysis needs at least two samples.", nameof(series));
        }

        var hFt = netPay.Feet;
        ReservoirLengthBounds.FormationThicknessPositive.Validate(hFt, "h");
        var tR = reservoirTemperature.DegR;
        ProductionBounds.Temperature.Validate(tR, "tR");
        ViscosityBounds.Gas.Validate(viscosity, nameof(viscosity));
        var phi = porosity.Fraction;
        PorosityBounds.Rock.Validate(phi, "phi");
        if (phi <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(porosity), "Porosity must be strictly positive.");
        }
        var ct = totalCompressibility.PerPsi();
        CompressibilityBounds.Any.Validate(ct, "ct");
        var mu = viscosity.CP;

        var tls = LinearSuperpositionTime.Gas(series);
        var pDNi = InverseNormalizedPressure.Gas(series);
        var qDN = NormalizedRate.Gas(series);

        var xs = new double[tls.Length];
        var points = new GasLinearFlowPoint[tls.Length];
        for (var i = 0; i < tls.Length; i++)
        {
            // The gas superposition time is a time value; only its day count is plotted and
            // stored.
            var tlsDays = tls[i].Days;
            // The superposition pseudotime must be strictly positive so its √ is real.
            if (tlsDays <= 0 || !double.IsFinite(tlsDays))
            {
                throw new ArgumentException("Linear superposition time must be finite and strictly positive.", nameof(series));
            }
            xs[i] = Math.Sqrt(tlsDays);
            // The first value is the sample's elapsed time, kept alongside the superposition time.
            // The end-of-linear-flow routines read only the superposition time.
            points[i] = new GasLinearFlowPoint(series.Samples[i].Time.Days, tlsDays, xs[i], pDNi[i], qDN[i]);
        }

        var line = LinearFlowLine.OrdinaryLeastSquares(xs, pDNi);
        var xsqrtK = GasProductFromSlope(line.Slope, hFt, tR, mu, phi, ct);
        RequirePositiveProduct(xsqrtK);
        return new GasLinearFlowFit(line.Slope, line.Intercept, xsqrtK, points);
    }

    /// <summary>
    /// Specialized-plot slope for a known reference xf·√k (oil):
    /// <c>m = 141.2·√(mD→ft²) · bo / (h · xf·√k) · √(μ/(φ · ct))</c>.
    /// </summary>
    public static double OilSpecializedSlope(
        Length netPay,
        VolumeFactor oilFormationVolumeFactor,
        Viscosity viscosity,
        Porosity porosity,
        Compressibility totalCompressibility,
        double fractureHalfLengthSqrtPermeability)
    {
        ArgumentNullException.ThrowIfNull(netPay);
        ArgumentNullException.ThrowIfNull(oilFormationVolumeFactor);
        ArgumentNullException.ThrowIfNull(viscosity);
        ArgumentNullException.ThrowIfNull(porosity);
        ArgumentNullException.ThrowIfNull(totalCompressibility);
        // The reference product is checked first because it is a divisor in the slope relation;
        // zero would give an infinite slope.
        RequirePositiveProduct(fractureHalfLengthSqrtPermeability);

        var hFt = netPay.Feet;
        ReservoirLengthBounds.FormationThicknessPositive.Validate(hFt, "h");
        var bo = oilFormationVolumeFactor.BblPerStb;
        ProductionBounds.FormationVolumeFactor.Validate(bo, "bo");
        ViscosityBounds.Oil.Validate(viscosity, nameof(viscosity));
        var phi = porosity.Fraction;
        PorosityBounds.Rock.Validate(phi, "phi");
        if (phi <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(porosity), "Porosity must be strictly positive.");
        }
        var ct = totalCompressibility.PerPsi();
        CompressibilityBounds.Any.Validate(ct, "ct");
        return OilSlopePrefactor * bo / (hFt * fractureHalfLengthSqrtPermeability) * Math.Sqrt(viscosity.CP / (phi * ct));
    }

    /// <summary>
    /// Specialized-plot slope for a known reference xf·√k (gas):
    /// <c>m = 1422·√(mD→ft²) · tR / (h · xf·√k) · √(1/(φ · μ · ct))</c>.
    /// The slope couples to the √k·xf product, not to xf alone.
    /// </summary>
    public static double GasSpecializedSlope(
        Length netPay,
        Temperature reservoirTemperature,
        Viscosity viscosity,
        Porosity porosity,
        Compressibility totalCompressibility,
        double fractureHalfLengthSqrtPermeability)
    {
        ArgumentNullException.ThrowIfNull(netPay);
        ArgumentNullException.ThrowIfNull(reservoirTemperature);
        ArgumentNullException.ThrowIfNull(viscosity);
        ArgumentNullException.ThrowIfNull(porosity);
        ArgumentNullException.ThrowIfNull(totalCompressibility);
        RequirePositiveProduct(fractureHalfLengthSqrtPermeability);

        var hFt = netPay.Feet;
        ReservoirLengthBounds.FormationThicknessPositive.Validate(hFt, "h");
        var tR = reservoirTemperature.DegR;
        ProductionBounds.Temperature.Validate(tR, "tR");
        ViscosityBounds.Gas.Validate(viscosity, nameof(viscosity));
        var phi = porosity.Fraction;
        PorosityBounds.Rock.Validate(phi, "phi");
        if (phi <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(porosity), "Porosity must be strictly positive.");
        }
        var ct = totalCompressibility.PerPsi();
        CompressibilityBounds.Any.Validate(ct, "ct");
        return GasSlopePrefactor * tR / (hFt * fractureHalfLengthSqrtPermeability) * Math.Sqrt(1.0 / (phi * viscosity.CP * ct));
    }

    /// <summary>
    /// End-of-linear-flow distance of investigation:
    /// <code>y_e [ft] = 2 · √( 0.006328 · k · t_elf / (φ · μ · c_t) )</code>.
    /// </summary>
    public static Length DistanceOfInvestigation(
        double endOfLinearFlowDays,
        double permeability,
        Porosity porosity,
        Viscosity viscosity,
        Compressibility totalCompressibility)
    {
        ArgumentNullException.ThrowIfNull(porosity);
        ArgumentNullException.ThrowIfNull(viscosity);
        ArgumentNullException.ThrowIfNull(totalCompressibility);
        DeclineBounds.TimePositive.Validate(endOfLinearFlowDays, nameof(endOfLinearFlowDays));
        PermeabilityBounds.Positive.Validate(permeability, nameof(permeability));
        ViscosityBounds.Any.Validate(viscosity, nameof(viscosity));
        var phi = RequirePositivePorosity(porosity);
        var ct = totalCompressibility.PerPsi();
        CompressibilityBounds.Any.Validate(ct, "ct");
        // Example: k = 0.01 mD, t = 100 days, φ = 0.1, μ = 0.5 cp and ct = 1e-5 /psi give 2 ·
        // √(0.006328 / 5e-7) = 2 · 112.5 ≈ 225 ft.
        var yeFt = 2.0 * Math.Sqrt(TimeGroupPerDay * permeability * endOfLinearFlowDays / (phi * viscosity.CP * ct));
        ReservoirLengthBounds.DistancePositive.Validate(yeFt, nameof(yeFt));
        return Length.FromFeet(yeFt);
    }

    /// <summary>
    /// End-of-linear-flow time implied by a distance of investigation
    /// (inverse of <see cref="DistanceOfInvestigation"/>):
    /// <code>t_elf [day] = y_e² · φ · μ · c_t · t_dye / (0.006328 · k)</code>.
    /// </summary>
    public static double EndOfLinearFlowDaysFromDistance(
        Length distanceOfInvestigation,
        double permeability,
        Porosity porosity,
        Viscosity viscosity,
        Compressibility totalCompressibility)
    {
        ArgumentNullException.ThrowIfNull(distanceOfInvestigation);
        ArgumentNullException.ThrowIfNull(porosity);
        ArgumentNullException.ThrowIfNull(viscosity);
        ArgumentNullException.ThrowIfNull(totalCompressibility);
        var yeFt = distanceOfInvestigation.Feet;
        ReservoirLengthBounds.DistancePositive.Validate(yeFt, nameof(yeFt));
        PermeabilityBounds.Positive.Validate(permeability, nameof(permeability));
        ViscosityBounds.Any.Validate(viscosity, nameof(viscosity));
        var phi = RequirePositivePorosity(porosity);
        var ct = totalCompressibility.PerPsi();
        CompressibilityBounds.Any.Validate(ct, "ct");
        // The 0.25 undoes the factor 2 of the distance formula once it is squared. Example: 225 ft
        // with φ = 0.1, μ = 0.5 cp, ct = 1e-5 /psi and k = 0.01 mD returns about 100 days, the
        // inverse of the DistanceOfInvestigation example.
        var telf = yeFt * yeFt * phi * viscosity.CP * ct * EndOfLinearFlowTDye / (TimeGroupPerDay * permeability);
        DeclineBounds.TimePositive.Validate(telf, nameof(telf));
        return telf;
    }

    /// <summary>
    /// Stimulated Reservoir Volume for a two-wing fracture:
    /// <c>SRV = 4 · x<sub>f</sub> · y<sub>e</sub> · h · φ · (1 − Sw)</c>. The fracture half-length is
    /// <c>x<sub>f</sub></c> and the distance of investigation <c>y<sub>e</sub></c> is the SRV
    /// edge; the factor is 4 (= 2 wings · 2 transverse directions).
    /// </summary>
    public static double StimulatedReservoirVolume(
        Length fractureHalfLength,
        Length distanceOfInvestigation,
        Length netPay,
        Porosity porosity,
        double waterSaturation)
    {
        ArgumentNullException.ThrowIfNull(fractureHalfLength);
        ArgumentNullException.ThrowIfNull(distanceOfInvestigation);
        ArgumentNullException.ThrowIfNull(netPay);
        ArgumentNullException.ThrowIfNull(porosity);
        var xfFt = fractureHalfLength.Feet;
        ReservoirLengthBounds.DistancePositive.Validate(xfFt, "xf");
        var yeFt = distanceOfInvestigation.Feet;
        ReservoirLengthBounds.DistancePositive.Validate(yeFt, "ye");
        var hFt = netPay.Feet;
        ReservoirLengthBounds.FormationThicknessPositive.Validate(hFt, "h");
        var phi = RequirePositivePorosity(porosity);
        SaturationBounds.Water.Validate(waterSaturation, nameof(waterSaturation));
        var oilSaturation = 1.0 - waterSaturation;
        // Sw = 1 would make the volume zero. This check rejects it independently of what the
        // saturation bounds accept.
        if (oilSaturation <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(waterSaturation), "Water saturation must be strictly less than 1 so the hydrocarbon pore volume is positive.");
        }
        // The result is in cubic feet because every length is taken in feet. Example: xf = 200 ft,
        // ye = 225 ft, h = 100 ft, φ = 0.1 and Sw = 0.3 give 4 · 200 · 225 · 100 · 0.1 · 0.7 =
        // 1.26e6 ft³.
        var srv = 4.0 * xfFt * yeFt * hFt * phi * oilSaturation;
        // Catches a product that overflows to infinity from very large inputs.
        if (!double.IsFinite(srv) || srv <= 0)
        {
            throw new ArgumentException("Stimulated-reservoir volume must be finite and strictly positive.");
        }
        return srv;
    }

    /// <summary>
    /// Detects the end of linear flow on the supplied points by walking
    /// them in order, fitting a regression line over the traversed
    /// prefix, and stopping when the next point's relative residual exceeds
    /// <see cref="EndOfLinearFlowRelativeResidual"/>.
    /// Returns the last-on-line point's <c>LinearSuperpositionTimeDays</c>. Use this if
    /// you don't already have a t<sub>elf</sub> to supply
    /// to <see cref="DistanceOfInvestigation"/>.
    /// </summary>
    public static double EndOfLinearFlowDays(IReadOnlyList<OilLinearFlowPoint> points)
    {
        ArgumentNullException.ThrowIfNull(points);
        // The value returned is a superposition time in days, not the sample's elapsed time. It is
        // the same quantity the SRV panels pass on as t_elf.
        var lastOn = LastOnLineIndex(points.Count, i => points[i].SqrtLinearSuperpositionTime, i => points[i].InverseNormalizedPressure);
        return points[lastOn].LinearSuperpositionTimeDays;
    }

    /// <inheritdoc cref="EndOfLinearFlowDays(IReadOnlyList{OilLinearFlowPoint})"/>
    public static double EndOfLinearFlowDays(IReadOnlyList<GasLinearFlowPoint> points)
    {
        ArgumentNullException.ThrowIfNull(points);
        var lastOn = LastOnLineIndex(points.Count, i => points[i].SqrtLinearSuperpositionTime, i => points[i].InverseNormalizedPressure);
        return points[lastOn].LinearSuperpositionTimeDays;
    }

    /// <summary>
    /// One-call oil SRV / permeability / xf / ye panel. The straight line is
    /// refitted over the on-line points only; with the supplied xf,
    /// <code>k [mD] = (xf·√k / xf)²</code>,
    /// <code>ye</code> follows from the end of linear flow (or is supplied), and
    /// <code>SRV = 4·xf·ye·h·φ·(1-Sw)</code>.
    /// </summary>
    public static OilLinearFlowSrv OilSrv(
        OilDailySeries series,
        Length netPay,
        VolumeFactor oilFormationVolumeFactor,
        Viscosity viscosity,
        Porosity porosity,
        Compressibility totalCompressibility,
        Length fractureHalfLength,
        double waterSaturation) =>
        OilSrvCore(series, netPay, oilFormationVolumeFactor, viscosity, porosity, totalCompressibility,
            fractureHalfLength, waterSaturation, endOfLinearFlowDays: null, distanceToBoundary: null);

    /// <inheritdoc cref="OilSrv(OilDailySeries, Length, VolumeFactor, Viscosity, Porosity, Compressibility, Length, Double)"/>
    public static OilLinearFlowSrv OilSrv(
        OilDailySeries series,
        Length netPay,
        VolumeFactor oilFormationVolumeFactor,
        Viscosity viscosity,
        Porosity porosity,
        Compressibility totalCompressibility,
        Length fractureHalfLength,
        double waterSaturation,
        double endOfLinearFlowDays) =>
        OilSrvCore(series, netPay, oilFormationVolumeFactor, viscosity, porosity, totalCompressibility,
            fractureHalfLength, waterSaturation, endOfLinearFlowDays, distanceToBoundary: null);

    /// <inheritdoc cref="OilSrv(OilDailySeries, Length, VolumeFactor, Viscosity, Porosity, Compressibility, Length, Double)"/>
    public static OilLinearFlowSrv OilSrv(
        OilDailySeries series,
        Length netPay,
        VolumeFactor oilFormationVolumeFactor,
        Viscosity viscosity,
        Porosity porosity,
        Compressibility totalCompressibility,
        Length fractureHalfLength,
        double waterSaturation,
        Length distanceToBoundary) =>
        OilSrvCore(series, netPay, oilFormationVolumeFactor, viscosity, porosity, totalCompressibility,
            fractureHalfLength, waterSaturation, endOfLinearFlowDays: null, distanceToBoundary);

    /// <summary>
    /// One-call gas SRV / permeability / xf / ye panel; uses the gas slope
    /// relation and otherwise the same algebra as the oil panel.
    /// </summary>
    public static GasLinearFlowSrv GasSrv(
        GasDailySeries series,
        Length netPay,
        Temperature reservoirTemperature,
        Viscosity viscosity,
        Porosity porosity,
        Compressibility totalCompressibility,
        Length fractureHalfLength,
        double waterSaturation) =>
        GasSrvCore(series, netPay, reservoirTemperature, viscosity, porosity, totalCompressibility,
            fractureHalfLength, waterSaturation, endOfLinearFlowDays: null, distanceToBoundary: null);

    /// <inheritdoc cref="GasSrv(GasDailySeries, Length, Temperature, Viscosity, Porosity, Compressibility, Length, Double)"/>
    public static GasLinearFlowSrv GasSrv(
        GasDailySeries series,
        Length netPay,
        Temperature reservoirTemperature,
        Viscosity viscosity,
        Porosity porosity,
        Compressibility totalCompressibility,
        Length fractureHalfLength,
        double waterSaturation,
        double endOfLinearFlowDays) =>
        GasSrvCore(series, netPay, reservoirTemperature, viscosity, porosity, totalCompressibility,
            fractureHalfLength, waterSaturation, endOfLinearFlowDays, distanceToBoundary: null);

    /// <inheritdoc cref="GasSrv(GasDailySeries, Length, Temperature, Viscosity, Porosity, Compressibility, Length, Double)"/>
    public static GasLinearFlowSrv GasSrv(
        GasDailySeries series,
        Length netPay,
        Temperature reservoirTemperature,
        Viscosity viscosity,
        Porosity porosity,
        Compressibility totalCompressibility,
        Length fractureHalfLength,
        double waterSaturation,
        Length distanceToBoundary) =>
        GasSrvCore(series, netPay, reservoirTemperature, viscosity, porosity, totalCompressibility,
            fractureHalfLength, waterSaturation, endOfLinearFlowDays: null, distanceToBoundary);

    /// <summary>
    /// Order matters: full fit, then the last on-line index, then a refit over that prefix, then
    /// geometry from the refit's xf·√k.
    /// </summary>
    private static OilLinearFlowSrv OilSrvCore(
        OilDailySeries series,
        Length netPay,
        VolumeFactor oilFormationVolumeFactor,
        Viscosity viscosity,
        Porosity porosity,
        Compressibility totalCompressibility,
        Length fractureHalfLength,
        double waterSaturation,
        double? endOfLinearFlowDays,
        Length? distanceToBoundary)
    {
        // The full-series fit runs first, so all inputs and every superposition time are validated
        // before any prefix is taken. Its own xf·√k must also be finite and positive. A series
        // whose overall slope is zero or negative therefore throws here, even when its early
        // points alone would fit.
        var full = Oil(series, netPay, oilFormationVolumeFactor, viscosity, porosity, totalCompressibility);
        var onLine = ResolveOnLineCount(full.Points.Count, i => full.Points[i].LinearSuperpositionTimeDays, i => full.Points[i].SqrtLinearSuperpositionTime, i => full.Points[i].InverseNormalizedPressure, endOfLinearFlowDays);

        var prefix = PrefixPoints(full.Points, onLine);
        var fitAtLastOn = FitOilPrefix(prefix);
        var hFt = netPay.Feet; var bo = oilFormationVolumeFactor.BblPerStb;
        // Raw fraction, per-psi and centipoise values are used without rechecking because the call
        // above has already validated them.
        var mOil = OilProductFromSlope(fitAtLastOn.Slope, hFt, bo, viscosity.CP, porosity.Fraction, totalCompressibility.PerPsi());
        RequirePositiveProduct(mOil);
        var fitAtLastOnResult = new OilLinearFlowFit(fitAtLastOn.Slope, fitAtLastOn.Intercept, mOil, prefix);

        // The last prefix point's superposition time is the detected end of linear flow.
        // ResolveGeometry uses it only when neither an end time nor a boundary distance was
        // supplied. A supplied end time can be later than that point, since it only has to cover
        // it.
        var (telf, ye, xf, k, srv) = ResolveGeometry(fitAtLastOnResult.FractureHalfLengthSqrtPermeability, fractureHalfLength, waterSaturation, netPay, porosity, viscosity, totalCompressibility, endOfLinearFlowDays, distanceToBoundary, prefix[prefix.Count - 1].LinearSuperpositionTimeDays);
        // onLine is the last on-line index. The flag is true when at least one later point was
        // left off the line, and onLine + 1 is the number of points in the refit.
        return new OilLinearFlowSrv(fitAtLastOnResult, telf, ye, xf, k, srv, waterSaturation, onLine < full.Points.Count - 1, onLine + 1);
    }

    private static GasLinearFlowSrv GasSrvCore(
        GasDailySeries series,
        Length netPay,
        Temperature reservoirTemperature,
        Viscosity viscosity,
        Porosity porosity,
        Compressibility totalCompressibility,
        Length fractureHalfLength,
        double waterSaturation,
        double? endOfLinearFlowDays,
        Length? distanceToBoundary)
    {
        var full = Gas(series, netPay, reservoirTemperature, viscosity, porosity, totalCompressibility);
        var onLine = ResolveOnLineCount(full.Points.Count, i => full.Points[i].LinearSuperpositionTimeDays, i => full.Points[i].SqrtLinearSuperpositionTime, i => full.Points[i].InverseNormalizedPressure, endOfLinearFlowDays);

        var prefix = PrefixPoints(full.Points, onLine);
        var fitAtLastOn = FitGasPrefix(prefix);
        var hFt = netPay.Feet; var tR = reservoirTemperature.DegR;
        var mGas = GasProductFromSlope(fitAtLastOn.Slope, hFt, tR, viscosity.CP, porosity.Fraction, totalCompressibility.PerPsi());
        RequirePositiveProduct(mGas);
        var fitAtLastOnResult = new GasLinearFlowFit(fitAtLastOn.Slope, fitAtLastOn.Intercept, mGas, prefix);

        var (telf, ye, xf, k, srv) = ResolveGeometry(fitAtLastOnResult.FractureHalfLengthSqrtPermeability, fractureHalfLength, waterSaturation, netPay, porosity, viscosity, totalCompressibility, endOfLinearFlowDays, distanceToBoundary, prefix[prefix.Count - 1].LinearSuperpositionTimeDays);
        return new GasLinearFlowSrv(fitAtLastOnResult, telf, ye, xf, k, srv, waterSaturation, onLine < full.Points.Count - 1, onLine + 1);
    }

    private static (double Telf, Length Ye, Length Xf, double K, double Srv) ResolveGeometry(double xfSqrtK, Length fractureHalfLength, double waterSaturation, Length netPay, Porosity porosity, Viscosity viscosity, Compressibility totalCompressibility, double? endOfLinearFlowDays, Length? distanceToBoundary, double detectedTelf)
    {
        ArgumentNullException.ThrowIfNull(fractureHalfLength);
        var xfFt = fractureHalfLength.Feet;
        ReservoirLengthBounds.DistancePositive.Validate(xfFt, nameof(xfFt));
        // Example: xf·√k = 100 and xf = 200 ft give √k = 0.5 and k = 0.25 mD.
        var rawK = xfSqrtK / xfFt;
        var k = rawK * rawK;
        PermeabilityBounds.Positive.Validate(k, "k");

        // A supplied distance to boundary determines the end-of-linear-flow time it implies;
        // otherwise the caller-supplied end of linear flow is used, else the detected last-on-line time.
        double telf;
        Length ye;
        if (distanceToBoundary is not null)
        {
            // A boundary distance takes precedence over a supplied end time, though the public
            // overloads never pass both. In that case the straight line is still fitted over the
            // auto-detected points.
            ye = distanceToBoundary;
            telf = EndOfLinearFlowDaysFromDistance(ye, k, porosity, viscosity, totalCompressibility);
        }
        else
        {
            // A caller-supplied end time overrides the detected one.
            telf = endOfLinearFlowDays ?? detectedTelf;
            ye = DistanceOfInvestigation(telf, k, porosity, viscosity, totalCompressibility);
        }
        var srv = StimulatedReservoirVolume(fractureHalfLength, ye, netPay, porosity, waterSaturation);

        return (telf, ye, fractureHalfLength, k, srv);
    }

    /// <summary>Resolves the last on-line point index: from the caller-supplied end of linear flow when given,
    /// else auto-detected (next point's residual exceeding the threshold against the traversed prefix).</summary>
    // count: points.Count; tsl: superposition time in days; x: √tls; y: inverse normalized pressure.
    private static int ResolveOnLineCount(int count, Func<int, double> tsl, Func<int, double> x, Func<int, double> y, double? endOfLinearFlowDays)
    {
        // A supplied end time replaces auto-detection entirely, and the residual threshold is not
        // applied.
        if (endOfLinearFlowDays is { } elapsed)
        {
            DeclineBounds.TimePositive.Validate(elapsed, "telf");
            // Include every point whose superposition time ≤ elapsed; need ≥ 2 to fit.
            var lastOn = -1;
            for (var i = 0; i < count; i++)
            {
                // Every point is scanned instead of stopping at the first later time. The last
                // index whose time is within the limit wins, and all earlier points are kept
                // whatever their own times.
                if (tsl(i) <= elapsed)
                {
                    lastOn = i;
                }
            }
            // lastOn is −1 when no point qualifies and 0 when only the first does. Both leave
            // fewer than two points to fit.
            if (lastOn < 1)
            {
                throw new ArgumentException("Caller-supplied end of linear flow must cover at least two specialized-plot points.");
            }
            // The result is an index, not a count: the on-line set holds lastOn + 1 points.
            return lastOn;
        }
        return LastOnLineIndex(count, x, y);
    }

    // Walks the points, fits an ordinary-least-squares line on the traversed prefix, and stops when the
    // next point's relative residual against that fit exceeds the threshold. Seeded with the first two points.
    private static int LastOnLineIndex(int count, Func<int, double> x, Func<int, double> y)
    {
        // This repeats the public guard because EndOfLinearFlowDays can pass any list, including
        // empty or single-point ones.
        if (count < 2)
        {
            throw new ArgumentException("Straight-line linear-flow analysis needs at least two samples.");
        }
        var xA = new double[count];
        var yA = new double[count];
        for (var i = 0; i < count; i++)
        {
            xA[i] = x(i);
            yA[i] = y(i);
        }
        // Seed prefix = first 2 samples.
        var xTrunc = new double[] { xA[0], xA[1] };
        var yTrunc = new double[] { yA[0], yA[1] };
        var line = LinearFlowLine.OrdinaryLeastSquares(xTrunc, yTrunc);
        var lastOn = 1;
        for (var i = 2; i < count; i++)
        {
            var predicted = line.Slope * xA[i] + line.Intercept;
            // The floor of 1e-12 keeps the division defined when the observed and predicted values
            // are both zero. Example: predicted 0.50 and observed 0.53 give 0.03 / 0.53 ≈ 0.057,
            // which exceeds 0.05 and ends the walk.
            var denom = Math.Max(Math.Max(Math.Abs(yA[i]), Math.Abs(predicted)), 1e-12);
            var rel = Math.Abs(yA[i] - predicted) / denom;
            // The walk stops at the first point off the line. Later points are never tested, even
            // if they fall back onto it.
            if (rel > EndOfLinearFlowRelativeResidual)
            {
                break;
            }
            lastOn = i;
            // The prefix runs from index 0 through lastOn inclusive, so the refit includes the
            // point just accepted and the next point is judged against that line. Every accepted
            // point triggers a full refit.
            xTrunc = PrefixDoubles(xA, lastOn);
            yTrunc = PrefixDoubles(yA, lastOn);
            line = LinearFlowLine.OrdinaryLeastSquares(xTrunc, yTrunc);
        }
        return lastOn;
    }

    private static LinearFlowLine FitOilPrefix(IReadOnlyList<OilLinearFlowPoint> prefix)
    {
        var xA = new double[prefix.Count];
        var yA = new double[prefix.Count];
        for (var i = 0; i < prefix.Count; i++)
        {
            xA[i] = prefix[i].SqrtLinearSuperpositionTime;
            yA[i] = prefix[i].InverseNormalizedPressure;
        }
        return LinearFlowLine.OrdinaryLeastSquares(xA, yA);
    }

    private static LinearFlowLine FitGasPrefix(IReadOnlyList<GasLinearFlowPoint> prefix)
    {
        var xA = new double[prefix.Count];
        var yA = new double[prefix.Count];
        for (var i = 0; i < prefix.Count; i++)
        {
            xA[i] = prefix[i].SqrtLinearSuperpositionTime;
            yA[i] = prefix[i].InverseNormalizedPressure;
        }
        return LinearFlowLine.OrdinaryLeastSquares(xA, yA);
    }

    private static double[] PrefixDoubles(double[] values, int lastOn)
    {
        var arr = new double[lastOn + 1];
        // The bound is inclusive, so lastOn itself is copied and the array holds lastOn + 1
        // values.
        for (var i = 0; i <= lastOn; i++) arr[i] = values[i];
        return arr;
    }

    private static IReadOnlyList<T> PrefixPoints<T>(IReadOnlyList<T> points, int lastOn)
    {
        var arr = new T[lastOn + 1];
        // Same inclusive bound as PrefixDoubles; lastOn must be less than points.Count.
        for (var i = 0; i <= lastOn; i++) arr[i] = points[i];
        return arr;
    }

    /// <summary>
    /// Same two-step check as the fit methods: the rock bounds first, then a strict exclusion of
    /// zero.
    /// </summary>
    private static double RequirePositivePorosity(Porosity porosity)
    {
        var phi = porosity.Fraction;
        PorosityBounds.Rock.Validate(phi, "phi");
        if (phi <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(porosity), "Porosity must be strictly positive.");
        }
        return phi;
    }

    /// <summary>Oil slope relation rearranged to
    /// xf·√k = 141.2·√(mD→ft²)·bo·√(μ/(φ·ct)) / (m·h).</summary>
    private static double OilProductFromSlope(double slope, double h, double bo, double mu, double phi, double ct)
        => OilSlopePrefactor * bo / (slope * h) * Math.Sqrt(mu / (phi * ct));

    /// <summary>Gas slope relation rearranged to
    /// xf·√k = 1422·√(mD→ft²)·tR·√(1/(φ·μ·ct)) / (m·h).</summary>
    private static double GasProductFromSlope(double slope, double h, double tR, double mu, double phi, double ct)
        => GasSlopePrefactor * tR / (slope * h) * Math.Sqrt(1.0 / (phi * mu * ct));

    private static void RequirePositiveProduct(double xfSqrtK)
    {
        // NaN fails IsFinite, so it is rejected along with infinities and non-positive values.
        if (!double.IsFinite(xfSqrtK) || xfSqrtK <= 0)
        {
            throw new ArgumentException("Linear-flow √k · xf must be finite and strictly positive.");
        }
    }
}
