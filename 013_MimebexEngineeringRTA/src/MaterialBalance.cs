using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA.Gas;
using Mimebex.Numerics;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// The Blasingame rate integral of a normalized-rate series over its material-balance time: the trapezoidal integral of the
/// normalized rate, divided by the material-balance time at each node.
/// </summary>
public static class RateIntegral
{
    /// <summary>The rate integral of an oil normalized-rate series over the oil material-balance time, node for node.</summary>
    /// <returns>An array of the same length as the series; the caller owns it.</returns>
    public static double[] Oil(OilDailySeries series)
    {
        ArgumentNullException.ThrowIfNull(series);
        return BlasingameQuadrature.RateIntegral(MaterialBalanceTime.Oil(series), NormalizedRate.Oil(series));
    }

    /// <summary>The rate integral of a gas normalized-rate series over the pseudo time, node for node.</summary>
    /// <returns>An array of the same length as the series; the caller owns it.</returns>
    public static double[] Gas(GasDailySeries series)
    {
        ArgumentNullException.ThrowIfNull(series);
        // The pseudo times are projected to days so the gas series shares the double-valued
        // quadrature with oil.
        return BlasingameQuadrature.RateIntegral(BlasingameQuadrature.Days(MaterialBalanceTime.Gas(series)), NormalizedRate.Gas(series));
    }
}

/// <summary>
/// The semilog derivative of the rate integral on the material-balance time: minus its difference over the natural logarithm of
/// the time, central in the interior and one-sided at the endpoints.
/// </summary>
public static class RateIntegralDerivative
{
    /// <inheritdoc cref="RateIntegralDerivative"/>
    /// <returns>An array of the same length as the series; the caller owns it.</returns>
    public static double[] Oil(OilDailySeries series)
    {
        ArgumentNullException.ThrowIfNull(series);
        // The integral is rebuilt from the series, so the derivative always uses the integral on
        // the same axis. A series with fewer than two samples throws.
        return BlasingameQuadrature.RateIntegralDerivative(MaterialBalanceTime.Oil(series), RateIntegral.Oil(series));
    }

    /// <inheritdoc cref="RateIntegralDerivative"/>
    /// <returns>An array of the same length as the series; the caller owns it.</returns>
    public static double[] Gas(GasDailySeries series)
    {
        ArgumentNullException.ThrowIfNull(series);
        return BlasingameQuadrature.RateIntegralDerivative(BlasingameQuadrature.Days(MaterialBalanceTime.Gas(series)), RateIntegral.Gas(series));
    }
}

/// <summary>
/// The flowing material balance: the reciprocal normalized rate against the material-balance time and its straight-line fit,
/// from which the contacted oil or gas in place follows.
/// </summary>
/// <remarks>
/// The fits are ordinary least squares over all nodes. The gas pseudo-time fits compute the material-balance time with the
/// viscosity-compressibility product; the PVT-surface form iterates the contacted gas in place against the average pressures
/// until it stops moving.
/// </remarks>
public static class FlowingMaterialBalance
{
    private const int MaxIterations = 100;
    private const double ConvergenceTolerance = 1e-8d;

    /// <summary>
    /// The oil flowing material balance: the inverse normalized pressure against the material-balance time, with the contacted oil
    /// N = 1/(m c<sub>t</sub>).
    /// </summary>
    /// <returns>The fit, with the per-sample nodes.</returns>
    public static OilFlowingMaterialBalanceFit Oil(OilDailySeries series, Compressibility totalCompressibility)
    {
        ArgumentNullException.ThrowIfNull(series);
        ArgumentNullException.ThrowIfNull(totalCompressibility);
        // Two samples is the fewest that define a fitted line.
        if (series.Samples.Count < 2)
            throw new ArgumentException("Straight-line flowing material balance needs at least two samples.", nameof(series));

        double ct = totalCompressibility.PerPsi();
        CompressibilityBounds.Any.Validate(ct, "ct");

        var materialBalanceTime = MaterialBalanceTime.Oil(series);
        var inverse = InverseNormalizedPressure.Oil(series);
        var normalized = NormalizedRate.Oil(series);

        var time = new double[series.Samples.Count];
        var rate = new double[series.Samples.Count];
        for (int i = 0; i < series.Samples.Count; i++)
        {
            time[i] = series.Samples[i].TimeDays;
            rate[i] = series.Samples[i].OilRate.BblPerD;
        }

        var points = new OilFlowingMaterialBalancePoint[materialBalanceTime.Length];
        for (int i = 0; i < materialBalanceTime.Length; i++)
        {
            // The cumulative only travels with each node for the caller; it does not enter the
            // fit.
            double cumulative = DailySeriesValidation.CumulativeTo(time, rate, i);
            points[i] = new OilFlowingMaterialBalancePoint(materialBalanceTime[i], inverse[i], normalized[i], cumulative);
        }

        var fit = StraightLineFit.OrdinaryLeastSquares(materialBalanceTime, inverse);
        // Worked example: a slope of 0.002 and c_t = 1e-5 /psi give N = 1/(2e-8) = 5e7. A zero
        // slope makes N infinite and a negative slope makes it negative; both reach the volume
        // check.
        double contactedOoip = 1d / (fit.Slope * ct);
        DeclineBounds.VolumePositive.Validate(contactedOoip, "contactedOoip");
        return new OilFlowingMaterialBalanceFit(fit.Slope, fit.Intercept, contactedOoip, points);
    }

    /// <summary>
    /// The oil flowing material balance with a variable B<sub>o</sub>: the cumulative production is converted term by term by
    /// B<sub>o</sub>/B<sub>oi</sub> before it is divided by the rate into the material-balance time.
    /// </summary>
    /// <returns>The fit, with the per-sample nodes.</returns>
    public static OilFlowingMaterialBalanceFit Oil(OilVariableBoDailySeries series, Compressibility totalCompressibility)
    {
        ArgumentNullException.ThrowIfNull(series);
        ArgumentNullException.ThrowIfNull(totalCompressibility);
        if (series.Samples.Count < 2)
            throw new ArgumentException("Straight-line flowing material balance needs at least two samples.", nameof(series));

        double ct = totalCompressibility.PerPsi();
        CompressibilityBounds.Any.Validate(ct, "ct");

        double boi = series.InitialOilFormationVolumeFactor.BblPerStb;
        // boi divides every converted term, so it is checked before any sample is read.
        ProductionBounds.FormationVolumeFactor.Validate(boi, "boi");

        var time = new double[series.Samples.Count];
        var rate = new double[series.Samples.Count];
        var factor = new double[series.Samples.Count];
        for (int i = 0; i < series.Samples.Count; i++)
        {
            var sample = series.Samples[i];
            time[i] = sample.TimeDays;
            rate[i] = sample.OilRate.BblPerD;
            factor[i] = sample.OilFormationVolumeFactor.BblPerStb;
            ProductionBounds.FormationVolumeFactor.Validate(factor[i], "formationVolumeFactor[i]");
            // Rates must be positive because each material-balance time below divides by its
            // node's rate.
            DailySeriesValidation.RequirePositiveRate(rate[i], nameof(series));
        }

        var points = new OilFlowingMaterialBalancePoint[series.Samples.Count];
        var materialBalanceTime = new double[series.Samples.Count];
        var inverse = new double[series.Samples.Count];
        double convertedCumulative = 0d;
        double prevTime = 0d;
        for (int i = 0; i < series.Samples.Count; i++)
        {
            // Each term is a rectangle back to the previous time at this node's rate, and the
            // first starts at time zero. Worked example: rates 100 and 80 at 10 and 20 days, with
            // Bo/Boi = 1 and 0.95, give 1000 and 1000 + 760 = 1760, so t_MB = 10 and 22.
            convertedCumulative += rate[i] * (time[i] - prevTime) * (factor[i] / boi);
            prevTime = time[i];
            materialBalanceTime[i] = convertedCumulative / rate[i];   // B conversion applied to the terms
            inverse[i] = InverseNormalizedPressure.Oil(series.InitialPressure, series.Samples[i].FlowingPressure, series.Samples[i].OilRate);
            double normalized = NormalizedRate.Oil(series.Samples[i].OilRate, series.InitialPressure, series.Samples[i].FlowingPressure);

            points[i] = new OilFlowingMaterialBalancePoint(materialBalanceTime[i], inverse[i], normalized, convertedCumulative);
        }

        var fit = StraightLineFit.OrdinaryLeastSquares(materialBalanceTime, inverse);
        double contactedOoip = 1d / (fit.Slope * ct);
        DeclineBounds.VolumePositive.Validate(contactedOoip, "contactedOoip");
        return new OilFlowingMaterialBalanceFit(fit.Slope, fit.Intercept, contactedOoip, points);
    }

    /// <summary>
    /// The gas flowing material balance on real pressure: (p<sub>i</sub>/Z<sub>i</sub> - p/Z)/q against the material-balance
    /// time, with the contacted gas G = (p<sub>i</sub>/Z<sub>i</sub>)/m.
    /// </summary>
    /// <returns>The fit, with the per-sample nodes.</returns>
    public static GasFlowingMaterialBalanceFit GasPz(GasPzDailySeries series)
    {
        ArgumentNullException.ThrowIfNull(series);
        if (series.Samples.Count < 2)
            throw new ArgumentException("Straight-line flowing material balance needs at least two samples.", nameof(series));

        double ptr = series.InitialPressure.Psi / series.InitialZFactor.Dmnl;   // `p_i / Z_i`
        // p_i/Z_i is the numerator of G and the top of every drawdown, so it must be positive.
        DailySeriesValidation.RequirePositiveDrawdown(ptr, nameof(series));

        var time = new double[series.Samples.Count];
        var rate = new double[series.Samples.Count];
        var pzFlowing = new double[series.Samples.Count];
        var materialBalanceTime = new double[series.Samples.Count];
        var inverse = new double[series.Samples.Count];
        for (int i = 0; i < series.Samples.Count; i++)
        {
            var sample = series.Samples[i];
            time[i] = sample.TimeDays;
            rate[i] = sample.GasRate.MscfPerD;
            pzFlowing[i] = sample.FlowingPressure.Psi / sample.ZFactor.Dmnl;
            // Every p/Z drawdown must be positive, because the normalized rate divides by it and a
            // sign change would flip the node across the fit.
            DailySeriesValidation.RequirePositiveDrawdown(ptr - pzFlowing[i], nameof(series));
        }

        var points = new GasFlowingMaterialBalancePoint[series.Samples.Count];
        for (int i = 0; i < series.Samples.Count; i++)
        {
            double cumulative = DailySeriesValidation.CumulativeTo(time, rate, i);
            materialBalanceTime[i] = MaterialBalanceTime.Gas(cumulative, series.Samples[i].GasRate).Days;
            inverse[i] = (ptr - pzFlowing[i]) / rate[i];
            double normalized = rate[i] / (ptr - pzFlowing[i]);
            points[i] = new GasFlowingMaterialBalancePoint(materialBalanceTime[i], inverse[i], normalized, cumulative, pzFlowing[i]);
        }

        var fit = StraightLineFit.OrdinaryLeastSquares(materialBalanceTime, inverse);
        // Worked example: p_i/Z_i = 5000 psi and a slope of 0.001 give G = 5e6 Mscf.
        double contactedOgip = ptr / fit.Slope;
        DeclineBounds.VolumePositive.Validate(contactedOgip, "contactedOgip");
        return new GasFlowingMaterialBalanceFit(fit.Slope, fit.Intercept, ptr, contactedOgip, points);
    }

    /// <summary>
    /// The gas pseudo-time flowing material balance from per-sample viscosity and total compressibility: the pseudo time is the
    /// rate integral weighted by the initial-to-sample viscosity-compressibility ratio, and the inverse normalized pseudopressure
    /// is fitted against it.
    /// </summary>
    /// <returns>The fit, with the pseudo-time nodes.</returns>
    public static GasPseudoTimeFlowingMaterialBalanceFit GasPseudoTime(GasMucDailySeries series)
    {
        ArgumentNullException.ThrowIfNull(series);
        if (series.Samples.Count < 2)
            throw new ArgumentException("Straight-line flowing material balance needs at least two samples.", nameof(series));

        // This holds the initial pressure in psi. The contacted-gas formula below takes that
        // pressure, as the PVT-surface form does.
        double initialPseudoPressure = series.InitialPressure.Psi;
        PressureBounds.Any.Validate(series.InitialPressure, "series.InitialPressure");

        double initialViscosity = series.Viscosity.CP;
        ViscosityBounds.Gas.Validate(series.Viscosity, "series.Viscosity");

        double initialCompressibility = series.TotalCompressibility.PerPsi();
        CompressibilityBounds.Any.Validate(initialCompressibility, "initialCompressibility");

        double initialZ = series.InitialZFactor.Dmnl;
        ProductionBounds.ZFactor.Validate(initialZ, "initialZ");

        var time = new double[series.Samples.Count];
        var rate = new double[series.Samples.Count];
        var viscosity = new double[series.Samples.Count];
        var compressibility = new double[series.Samples.Count];
        for (int i = 0; i < series.Samples.Count; i++)
        {
            var sample = series.Samples[i];
            time[i] = sample.TimeDays;
            rate[i] = sample.GasRate.MscfPerD;
            viscosity[i] = sample.Viscosity.CP;
            compressibility[i] = sample.TotalCompressibility.PerPsi();
            DailySeriesValidation.RequirePositiveRate(rate[i], nameof(series));
            ViscosityBounds.Gas.Validate(sample.Viscosity, "sample.Viscosity");
            CompressibilityBounds.Any.Validate(compressibility[i], "compressibility[i]");
        }

        var points = new GasPseudoTimeFlowingMaterialBalancePoint[series.Samples.Count];
        var materialBalanceTime = new double[series.Samples.Count];
        var pseudoTimes = new PseudoTime[series.Samples.Count];
        var inverse = new double[series.Samples.Count];
        double integral = 0d;
        double previousT = 0d;
        for (int i = 0; i < series.Samples.Count; i++)
        {
            // Each interval is a rectangle back to the previous time at this node's rate and μc,
            // and the first starts at time zero.
            double weight = time[i] - previousT;
            double mucProduct = viscosity[i] * compressibility[i];
            // μc is a divisor of every term.
            if (!double.IsFinite(mucProduct) || mucProduct <= 0d)
                throw new ArgumentException("The μc product must be finite and strictly positive to build the integral.", nameof(series));
            integral += rate[i] * weight / mucProduct;
            previousT = time[i];
            double cumulative = DailySeriesValidation.CumulativeTo(time, rate, i);
            // When μc stays at its initial value, the ratio cancels and t_MB reduces to the plain
            // cumulative over the rate.
            materialBalanceTime[i] = initialViscosity * initialCompressibility * integral / rate[i];
            inverse[i] = InverseNormalizedPressure.Gas(series.InitialPseudopressure, series.Samples[i].FlowingPseudopressure, series.Samples[i].GasRate);
            double normalized = NormalizedRate.Gas(series.Samples[i].GasRate, series.InitialPseudopressure, series.Samples[i].FlowingPseudopressure);
            points[i] = new GasPseudoTimeFlowingMaterialBalancePoint(materialBalanceTime[i], inverse[i], normalized, cumulative, integral,
                series.Samples[i].FlowingPseudopressure.PsiSquaredPerCp);
            pseudoTimes[i] = PseudoTime.FromDays(materialBalanceTime[i]);
        }

        var fit = StraightLineFit.OrdinaryLeastSquares(materialBalanceTime, inverse);
        double contactedOgip = 2d * initialPseudoPressure
            / (fit.Slope * initialViscosity * initialZ * initialCompressibility);
        DeclineBounds.VolumePositive.Validate(contactedOgip, "contactedOgip");

        return new GasPseudoTimeFlowingMaterialBalanceFit(
            fit.Slope, fit.Intercept, series.InitialPseudopressure.PsiSquaredPerCp, contactedOgip, points, pseudoTimes);
    }

    /// <summary>
    /// The gas pseudo-time flowing material balance from a PVT surface: the contacted gas in place starts at the real-pressure
    /// estimate and is iterated against the material-balance average pressures until it stops moving; a drawdown fit may then
    /// replace it.
    /// </summary>
    /// <returns>The fit, with the converged pseudo-time nodes.</returns>
    public static GasPseudoTimeFlowingMaterialBalanceFit GasPseudoTime(
        GasPvtDailySeries series, GasPvtSurface surface, GasPseudoTimeOptions options)
        => GasPseudoTime(series, surface, options, true);

    /// <summary>The contacted gas in place of the iterated straight-line fit alone, without the drawdown fit.</summary>
    internal static double StraightLineContactedOgip(GasPvtDailySeries series, GasPvtSurface surface, GasPseudoTimeOptions options)
        => GasPseudoTime(series, surface, options, false).ContactedOgipMscf;

    /// <summary>
    /// With allowDrawdownRegression false, the iterated straight-line value stands;
    /// StraightLineContactedOgip reports that value.
    /// </summary>
    private static GasPseudoTimeFlowingMaterialBalanceFit GasPseudoTime(
        GasPvtDailySeries series, GasPvtSurface surface, GasPseudoTimeOptions options, bool allowDrawdownRegression)
    {
        ArgumentNullException.ThrowIfNull(series);
        ArgumentNullException.ThrowIfNull(surface);
        ArgumentNullException.ThrowIfNull(options);
        if (series.Samples.Count < 2)
            throw new ArgumentException("Straight-line flowing material balance needs at least two samples.", nameof(series));

        double initialPressure = series.InitialPressure.Psi;
        PressureBounds.Any.Validate(series.InitialPressure, "series.InitialPressure");

        int n = series.Samples.Count;
        var time = new double[n];
        var rate = new double[n];
        var flowingPressure = new double[n];
        var cumulative = new double[n];
        for (int i = 0; i < n; i++)
        {
            var sample = series.Samples[i];
            time[i] = sample.TimeDays;
            rate[i] = sample.GasRate.MscfPerD;
            flowingPressure[i] = sample.FlowingPressure.Psi;
            DailySeriesValidation.RequirePositiveRate(rate[i], nameof(series));
            PressureBounds.Any.Validate(sample.FlowingPressure, "sample.FlowingPressure");
            // This is computed once time[i] and rate[i] are set. Entries past i are still zero at
            // this point.
            cumulative[i] = DailySeriesValidation.CumulativeTo(time, rate, i);
        }

        // The initial-state properties are read once; between passes only the average pressures
        // change.
        double initialPseudoPressure = GasPseudoPressure.At(initialPressure, surface).PsiSquaredPerCp;
        double initialViscosity = surface.Viscosity(initialPressure);
        double initialZ = surface.ZFactor(initialPressure);
        double initialCompressibility = options.TotalCompressibility(initialPressure, surface);

        var flowingPseudoPressure = new double[n];
        var inverse = new double[n];
        var normalized = new double[n];
        for (int i = 0; i < n; i++)
        {
            double pseudoPressure = GasPseudoPressure.At(flowingPressure[i], surface).PsiSquaredPerCp;
            flowingPseudoPressure[i] = pseudoPressure;
            double drawdown = initialPseudoPressure - pseudoPressure;
            // The pseudopressure drawdown must be positive, because it is both the numerator of
            // the inverse and the divisor of the normalized rate.
            DailySeriesValidation.RequirePositiveDrawdown(drawdown, nameof(series));
            inverse[i] = drawdown / rate[i];
            normalized[i] = rate[i] / drawdown;
        }

        // The starting guess is the real-pressure fit, which runs all of GasPz's checks. A
        // non-positive p/Z drawdown therefore throws here.
        double contactedOgip = ContactedOgipFromPz(series, surface, initialZ);
        var averagePressure = new double[n];
        var materialBalanceTime = new double[n];
        var mucWeightedCumulative = new double[n];
        // This default is replaced on the first pass, since MaxIterations is positive.
        StraightLineFit fit = default;
        double change = double.PositiveInfinity;
        bool converged = false;
        for (int iteration = 0; iteration < MaxIterations; iteration++)
        {
            // Each pass derives average pressures from the current G, builds pseudo time at those
            // pressures, refits, and takes a new G from the slope. The work arrays are overwritten
            // on every pass.
            AveragePressures(cumulative, initialPressure, initialZ, contactedOgip, surface, averagePressure);
            BuildPseudoTime(time, rate, averagePressure, surface, options, initialViscosity, initialCompressibility,
                materialBalanceTime, mucWeightedCumulative);
            fit = StraightLineFit.OrdinaryLeastSquares(materialBalanceTime, inverse);
            double updated = 2d * initialPressure / (fit.Slope * initialViscosity * initialZ * initialCompressibility);
            if (!double.IsFinite(updated) || updated <= 0d)
                throw new ArgumentException("The contacted OGIP from the pseudopressure fit is not a positive finite value.", nameof(series));
            // The relative change keeps the tolerance independent of volume size. Worked example:
            // 5.0e6 to 5.00000004e6 gives 8e-9, which stops the loop.
            change = Math.Abs(updated / contactedOgip - 1d);
            contactedOgip = updated;
            if (change <= ConvergenceTolerance)
            {
                converged = true;
                break;
            }
        }

        // Running out of passes throws instead of returning the last estimate; the message carries
        // the last change.
        if (!converged)
            throw new ArgumentException(
                $"The contacted-OGIP iteration did not converge in {MaxIterations} iterations; the last change was {change:E3}.", nameof(series));

        double slope = fit.Slope;
        double intercept = fit.Intercept;
        if (allowDrawdownRegression
            && GasPseudoTimeDrawdown.TryFit(cumulative, rate, flowingPseudoPressure, initialPressure, initialZ, contactedOgip, surface, out double drawdownOgip))
        {
            contactedOgip = drawdownOgip;
            // The rebuild uses the drawdown G, so the nodes and pseudo times agree with the volume
            // reported.
            AveragePressures(cumulative, initialPressure, initialZ, contactedOgip, surface, averagePressure);
            BuildPseudoTime(time, rate, averagePressure, surface, options, initialViscosity, initialCompressibility,
                materialBalanceTime, mucWeightedCumulative);
            // This is the G formula solved for m, so the slope matches the drawdown volume instead
            // of coming from a fit.
            slope = 2d * initialPressure / (contactedOgip * initialViscosity * initialZ * initialCompressibility);
            if (!double.IsFinite(slope) || slope <= 0d)
                throw new ArgumentException("The contacted OGIP from the pseudopressure fit is not a positive finite value.", nameof(series));

            // The intercept that goes with the fixed slope: the mean residual of the line through the nodes.
            intercept = 0d;
            for (int i = 0; i < n; i++) intercept += inverse[i] - slope * materialBalanceTime[i];
            intercept /= n;
        }

        var points = new GasPseudoTimeFlowingMaterialBalancePoint[n];
        var pseudoTimes = new PseudoTime[n];
        // The points are built after the optional rebuild, so they carry the final pseudo times.
        for (int i = 0; i < n; i++)
        {
            points[i] = new GasPseudoTimeFlowingMaterialBalancePoint(materialBalanceTime[i], inverse[i], normalized[i], cumulative[i],
                mucWeightedCumulative[i], flowingPseudoPressure[i]);
            pseudoTimes[i] = PseudoTime.FromDays(materialBalanceTime[i]);
        }

        DeclineBounds.VolumePositive.Validate(contactedOgip, "contactedOgip");
        return new GasPseudoTimeFlowingMaterialBalanceFit(slope, intercept, initialPseudoPressure, contactedOgip, points, pseudoTimes);
    }

    /// <summary>The starting contacted gas in place: the real-pressure fit of the series, with the Z factors read off the surface.</summary>
    private static double ContactedOgipFromPz(GasPvtDailySeries series, GasPvtSurface surface, double initialZ)
    {
        var samples = new GasPzDailySample[series.Samples.Count];
        for (int i = 0; i < samples.Length; i++)
        {
            var sample = series.Samples[i];
            samples[i] = new GasPzDailySample(sample.TimeDays, sample.GasRate, sample.FlowingPressure,
                GasCompressibilityFactor.From(surface.ZFactor(sample.FlowingPressure.Psi)));
        }

        // Z at each flowing pressure comes off the surface, so this fit and the pseudopressure
        // passes use the same PVT.
        return GasPz(GasPzDailySeries.Create(series.InitialPressure, GasCompressibilityFactor.From(initialZ), samples)).ContactedOgipMscf;
    }

    /// <summary>
    /// The material-balance average pressure at every node: the pressure whose Z/p equals (Z<sub>i</sub>/p<sub>i</sub>)/(1 - G<sub>p</sub>/G),
    /// each solve starting from the previous node's average.
    /// </summary>
    private static void AveragePressures(
        double[] cumulative, double initialPressure, double initialZ, double contactedOgip, GasPvtSurface surface, double[] averagePressure)
    {
        double initialZOverP = initialZ / initialPressure;
        double pressure = initialPressure;
        for (int i = 0; i < cumulative.Length; i++)
        {
            // When recovered reaches 1, 1 - Gp/G is zero or negative, and no average pressure
            // satisfies the balance.
            double recovered = cumulative[i] / contactedOgip;
            if (recovered >= 1d)
                throw new ArgumentException(
                    "The cumulative gas production has reached the contacted OGIP; the material balance has no average pressure left.", "series");
            // Worked example: Z_i/p_i = 0.9/5000 = 1.8e-4 and Gp/G = 0.2 give a target Z/p of
            // 2.25e-4, so p/Z ≈ 4444 psi. Each solve is seeded from the previous node's pressure,
            // and the first from the initial pressure.
            pressure = GasPseudoTimeSolver.AveragePressure(initialZOverP / (1d - recovered), pressure, surface);
            averagePressure[i] = pressure;
        }
    }

    /// <summary>
    /// The pseudo-time integral: the rate over each interval divided by μc at the node's average pressure, accumulated, and the
    /// material-balance time μ<sub>i</sub>c<sub>i</sub> times that integral over the rate.
    /// </summary>
    private static void BuildPseudoTime(
        double[] times, double[] rates, double[] averagePressure, GasPvtSurface surface, GasPseudoTimeOptions options,
        double initialViscosity, double initialCompressibility, double[] materialBalanceTime, double[] mucWeightedCumulative)
    {
        double integral = 0d;
        double previousT = 0d;
        for (int i = 0; i < times.Length; i++)
        {
            // This uses the same right-node rectangle scheme as the per-sample μc form, with μ and
            // c read at each node's average pressure.
            double weight = times[i] - previousT;
            double viscosity = surface.Viscosity(averagePressure[i]);
            double compressibility = options.TotalCompressibility(averagePressure[i], surface);
            double mucProduct = viscosity * compressibility;
            if (!double.IsFinite(mucProduct) || mucProduct <= 0d)
                throw new ArgumentException("The μc product must be finite and strictly positive to build the integral.", nameof(options));
            integral += rates[i] * weight / mucProduct;
            previousT = times[i];
            // The running integral is kept per node so the points can report it.
            mucWeightedCumulative[i] = integral;
            materialBalanceTime[i] = initialViscosity * initialCompressibility * integral / rates[i];
        }
    }
}
