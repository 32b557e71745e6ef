/*
 * Turns daily production samples into rate-normalized plotting quantities: drawdown over rate, its
 * reciprocal rate over drawdown, and the cumulative average of drawdown over rate together with
 * its semi-log derivative. Oil works in psi and bbl/d, while gas works in pseudopressure (psi²/cp)
 * and Mscf/d. Each series overload walks the samples in order. It pairs the series' single initial
 * value with each sample's flowing value and delegates to the scalar overload, so the checks live
 * in one place. The integral class takes time and inverse-normalized-pressure axes from a series
 * and feeds them to the cumulative-average and derivative helpers.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.RTA;

public static class InverseNormalizedPressure
{
    /// <summary>
    /// Example: an initial pressure of 5000 psi, a flowing pressure of 3000 psi and a rate of 400
    /// bbl/d give a drawdown of 2000 psi and a result of 5 psi per bbl/d. Both pressures go through
    /// the general pressure bounds before the drawdown is taken. Rate and drawdown are handed to
    /// the positive-rate and positive-drawdown checks before the division.
    /// </summary>
    public static double Oil(
        Pressure initialPressure, Pressure flowingPressure, FlowRate oilRate)
    {
        ArgumentNullException.ThrowIfNull(initialPressure);
        ArgumentNullException.ThrowIfNull(flowingPressure);
        ArgumentNullException.ThrowIfNull(oilRate);
        PressureBounds.Any.Validate(initialPressure, nameof(initialPressure));
        PressureBounds.Any.Validate(flowingPressure, nameof(flowingPressure));

        var rate = oilRate.BblPerD;
        DailySeriesValidation.RequirePositiveRate(rate, nameof(oilRate));
        double drawdown = initialPressure.Psi - flowingPressure.Psi;
        DailySeriesValidation.RequirePositiveDrawdown(
            drawdown, nameof(flowingPressure));
        return drawdown / rate;
    }

    /// <summary>
    /// Returns one value per sample in sample order, and an empty array for an empty sample list;
    /// any exception from the scalar overload propagates, so no partial array is returned.
    /// </summary>
    public static double[] Oil(OilDailySeries series)
    {
        ArgumentNullException.ThrowIfNull(series);
        var values = new double[series.Samples.Count];
        for (int i = 0; i < series.Samples.Count; i++)
        {
            var sample = series.Samples[i];
            values[i] = Oil(
                series.InitialPressure, sample.FlowingPressure, sample.OilRate);
        }
        return values;
    }

    /// <summary>
    /// No pressure-bounds call is made here because a PseudoPressure is already finite and
    /// non-negative by construction; only the rate and the sign of the drawdown remain to be
    /// checked.
    /// </summary>
    public static double Gas(
        PseudoPressure initialPseudopressure,
        PseudoPressure flowingPseudopressure, FlowRate gasRate)
    {
        ArgumentNullException.ThrowIfNull(initialPseudopressure);
        ArgumentNullException.ThrowIfNull(flowingPseudopressure);
        ArgumentNullException.ThrowIfNull(gasRate);

        var rate = gasRate.MscfPerD;
        DailySeriesValidation.RequirePositiveRate(rate, nameof(gasRate));
        double drawdown =
            initialPseudopressure.PsiSquaredPerCp -
            flowingPseudopressure.PsiSquaredPerCp;
        DailySeriesValidation.RequirePositiveDrawdown(
            drawdown, nameof(flowingPseudopressure));
        return drawdown / rate;
    }

    public static double[] Gas(GasDailySeries series)
    {
        ArgumentNullException.ThrowIfNull(series);
        var values = new double[series.Samples.Count];
        for (int i = 0; i < series.Samples.Count; i++)
        {
            var sample = series.Samples[i];
            values[i] = Gas(
                series.InitialPseudopressure,
                sample.FlowingPseudopressure, sample.GasRate);
        }
        return values;
    }
}

/// <summary>
/// Reciprocal of the inverse normalized pressure, with the same checks in the same order; the 2000
/// psi drawdown at 400 bbl/d gives 0.2 bbl/d per psi.
/// </summary>
public static class NormalizedRate
{
    public static double Oil(
        FlowRate oilRate, Pressure initialPressure, Pressure flowingPressure)
    {
        ArgumentNullException.ThrowIfNull(oilRate);
        ArgumentNullException.ThrowIfNull(initialPressure);
        ArgumentNullException.ThrowIfNull(flowingPressure);
        PressureBounds.Any.Validate(initialPressure, nameof(initialPressure));
        PressureBounds.Any.Validate(flowingPressure, nameof(flowingPressure));

        var rate = oilRate.BblPerD;
        DailySeriesValidation.RequirePositiveRate(rate, nameof(oilRate));
        double drawdown = initialPressure.Psi - flowingPressure.Psi;
        DailySeriesValidation.RequirePositiveDrawdown(
            drawdown, nameof(flowingPressure));
        return rate / drawdown;
    }

    public static double[] Oil(OilDailySeries series)
    {
        ArgumentNullException.ThrowIfNull(series);
        var values = new double[series.Samples.Count];
        for (int i = 0; i < series.Samples.Count; i++)
        {
            var sample = series.Samples[i];
            values[i] = Oil(
                sample.OilRate, series.InitialPressure, sample.FlowingPressure);
        }
        return values;
    }

    public static double Gas(
        FlowRate gasRate, PseudoPressure initialPseudopressure,
        PseudoPressure flowingPseudopressure)
    {
        ArgumentNullException.ThrowIfNull(gasRate);
        ArgumentNullException.ThrowIfNull(initialPseudopressure);
        ArgumentNullException.ThrowIfNull(flowingPseudopressure);

        var rate = gasRate.MscfPerD;
        DailySeriesValidation.RequirePositiveRate(rate, nameof(gasRate));
        double drawdown =
            initialPseudopressure.PsiSquaredPerCp -
            flowingPseudopressure.PsiSquaredPerCp;
        DailySeriesValidation.RequirePositiveDrawdown(
            drawdown, nameof(flowingPseudopressure));
        return rate / drawdown;
    }

    public static double[] Gas(GasDailySeries series)
    {
        ArgumentNullException.ThrowIfNull(series);
        var values = new double[series.Samples.Count];
        for (int i = 0; i < series.Samples.Count; i++)
        {
            var sample = series.Samples[i];
            values[i] = Gas(
                sample.GasRate, series.InitialPseudopressure,
                sample.FlowingPseudopressure);
        }
        return values;
    }
}

public static class NormalizedPressureIntegral
{
    public static double[] Integral(
        double[] timeDays, double[] inverseNormalizedPressure)
    {
        return DiscreteSeries.CumulativeAverage(
            timeDays, inverseNormalizedPressure);
    }

    /// <summary>
    /// Recomputes the cumulative average from scratch, then takes its semi-log derivative against
    /// the same time axis, so each time value pairs with the value at the same index.
    /// </summary>
    public static double[] IntegralDerivative(
        double[] timeDays, double[] inverseNormalizedPressure)
    {
        var integral = DiscreteSeries.CumulativeAverage(
            timeDays, inverseNormalizedPressure);
        return DiscreteSeries.SemiLogDerivative(timeDays, integral);
    }

    /// <summary>
    /// The oil and gas overloads differ only in which axes helper pulls time and inverse normalized
    /// pressure out of the series; both then share Integral or IntegralDerivative.
    /// </summary>
    public static double[] Oil(OilDailySeries series)
    {
        DiscreteSeries.OilAxes(
            series, out var time, out var inverse);
        return Integral(time, inverse);
    }

    public static double[] OilDerivative(OilDailySeries series)
    {
        DiscreteSeries.OilAxes(
            series, out var time, out var inverse);
        return IntegralDerivative(time, inverse);
    }

    public static double[] Gas(GasDailySeries series)
    {
        DiscreteSeries.GasAxes(
            series, out var time, out var inverse);
        return Integral(time, inverse);
    }

    public static double[] GasDerivative(GasDailySeries series)
    {
        DiscreteSeries.GasAxes(
            series, out var time, out var inverse);
        return IntegralDerivative(time, inverse);
    }
}
