using System;

using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// Material-balance time t<sub>mb</sub> = cumulative production / q.
/// </summary>
public static class MaterialBalanceTime
{
    /// <summary>
    /// Material-balance time t<sub>mb</sub> = N<sub>p</sub> / q for an oil cumulative production stream.
    /// </summary>
    /// <param name="cumulativeStb">Cumulative oil N<sub>p</sub> [stb].</param>
    /// <param name="oilRate">Current oil rate [stb/d]; must be non-zero in its <see cref="FlowRate.BblPerD"/> value.</param>
    /// <returns>Material-balance time t<sub>mb</sub> [days].</returns>
    /// <exception cref="ArgumentNullException"><paramref name="oilRate"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException"> Rate is zero or non-finite in its flowing unit.</exception>
    public static double Oil(double cumulativeStb, FlowRate oilRate)
    {
        ArgumentNullException.ThrowIfNull(oilRate);
        // The cumulative volume is bound-checked before the rate is read.
        DeclineBounds.VolumePositive.Validate(cumulativeStb, nameof(cumulativeStb));

        double rateDaily = oilRate.BblPerD;
        // Zero and non-finite rates are refused first, with the shut-in message, before the
        // general rate bounds check.
        DailySeriesValidation.RequirePositiveRate(rateDaily, nameof(oilRate));
        ProductionBounds.FlowRatePositive.Validate(rateDaily, "q");

        // Example: 18 stb at 4 stb/d gives 4.5 days.
        return cumulativeStb / rateDaily;
    }

    /// <summary>
    /// t<sub>mbo</sub> = N<sub>p</sub> / q at each sample of an oil daily series,
    /// the cumulative being accumulated over the series' own rate history.
    /// </summary>
    /// <param name="series">Oil production history.</param>
    /// <returns>
    /// Material-balance time for each sample [days], in sample order.
    /// </returns>
    /// <exception cref="ArgumentNullException"><paramref name="series"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException"> A sample's rate is zero or non-finite in its flowing unit.</exception>
    public static double[] Oil(OilDailySeries series)
    {
        ArgumentNullException.ThrowIfNull(series);

        int n = series.Samples.Count;
        double[] times = new double[n];
        double[] rates = new double[n];
        for (int i = 0; i < n; i++)
        {
            times[i] = series.Samples[i].TimeDays;
            rates[i] = series.Samples[i].OilRate.BblPerD;
        }

        double[] tmb = new double[n];
        // Each sample re-sums the cumulative from t = 0, so the work is quadratic in the series
        // length.
        for (int i = 0; i < n; i++)
        {
            // This check runs before the division. A shut-in at any sample throws, and no partial
            // result is returned.
            DailySeriesValidation.RequirePositiveRate(rates[i], nameof(series));
            double cumulative = DailySeriesValidation.CumulativeTo(times, rates, i);
            // At the first sample the cumulative is q₀·t₀, so t_mb equals t₀. Example: times [1,
            // 3] and rates [10, 4] give 18 / 4 = 4.5 days at the second sample.
            tmb[i] = cumulative / rates[i];
        }

        return tmb;
    }

    /// <summary>
    /// Material-balance time t<sub>mb</sub> = G<sub>p</sub> / q for a gas cumulative production stream.
    /// </summary>
    /// <param name="cumulativeMscf">Cumulative gas G<sub>p</sub> [Mscf].</param>
    /// <param name="gasRate">Gas rate q;
    /// must be non-zero in its <see cref="FlowRate.MscfPerD"/> value.</param>
    /// <returns>Material-balance time t<sub>mb</sub>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="gasRate"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException"> Rate is zero or non-finite in its flowing unit.</exception>
    public static PseudoTime Gas(double cumulativeMscf, FlowRate gasRate)
    {
        ArgumentNullException.ThrowIfNull(gasRate);
        DeclineBounds.VolumePositive.Validate(cumulativeMscf, nameof(cumulativeMscf));

        double rateDaily = gasRate.MscfPerD;
        // As in the oil overload, the shut-in check comes before the gas rate bounds check.
        DailySeriesValidation.RequirePositiveRate(rateDaily, nameof(gasRate));
        ProductionBounds.GasFlowRate.Validate(rateDaily, "q");

        return PseudoTime.FromDays(cumulativeMscf / rateDaily);
    }

    /// <summary>
    /// t<sub>mbg</sub> = G<sub>p</sub> / q at each sample of a gas daily series,
    /// the cumulative being accumulated over the series' own rate history.
    /// </summary>
    /// <param name="series">Gas production history.</param>
    /// <returns>
    /// Material-balance time for each sample [days], in sample order.
    /// </returns>
    /// <exception cref="ArgumentNullException"><paramref name="series"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException"> A sample's rate is zero or non-finite in its flowing unit.</exception>
    public static PseudoTime[] Gas(GasDailySeries series)
    {
        ArgumentNullException.ThrowIfNull(series);

        int n = series.Samples.Count;
        double[] times = new double[n];
        double[] rates = new double[n];
        for (int i = 0; i < n; i++)
        {
            times[i] = series.Samples[i].Time.Days;
            rates[i] = series.Samples[i].GasRate.MscfPerD;
        }

        PseudoTime[] tmb = new PseudoTime[n];
        for (int i = 0; i < n; i++)
        {
            // This check runs before the division. A shut-in at any sample throws, and no partial
            // result is returned.
            DailySeriesValidation.RequirePositiveRate(rates[i], nameof(series));

            // This re-sums from t = 0 for every sample, so the work is quadratic in the series
            // length.
            double cumulative = DailySeriesValidation.CumulativeTo(times, rates, i);
            tmb[i] = PseudoTime.FromDays(cumulative / rates[i]);
        }

        return tmb;
    }
}
