using System;
using System.Collections.Generic;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.VFP.Abstractions;

namespace Mimebex.Engineering.VFP.Loading;

/// <summary>
/// Locates the minimum of a vertical lift performance curve: the gas rate beyond
/// which friction outweighs the extra gas lift, and below which liquid holds up
/// and the pressure drop climbs again.
/// </summary>
/// <remarks>
/// <para>
/// The shape comes from the multiphase flow model rather than from any
/// correlation held here. A correlation evaluated outside its applicability
/// interval raises rather than continuing the curve, so such samples are
/// skipped.
/// </para>
/// <para>
/// The rates are sampled on a grid geometric in the gas rate. The scan accepts
/// every sample that evaluates and looks for the lowest local minimum that lies
/// strictly inside the bracket, rather than walking from the floor until the
/// curve first goes down.
/// </para>
/// </remarks>
public static class VlpMinimumFinder
{
    /// <summary>
    /// Samples across the bracket, each of which is one model evaluation.
    /// </summary>
    public const int DefaultSampleCount = 100;

    /// <summary>
    /// Searches for the minimum of the lift curve at one outlet pressure and
    /// liquid rate, bounded by a pair of gas rates chosen by the caller.
    /// </summary>
    /// <remarks>
    /// Rates below `minimumGasRate` and above `maximumGasRate` are not examined.
    /// </remarks>
    public static bool TryFindMinimum(
        IMultiPhaseFlowModel model,
        Pressure outletPressure,
        FlowRate liquidRate,
        FlowRate minimumGasRate,
        FlowRate maximumGasRate,
        out VlpMinimum? minimum,
        int sampleCount = DefaultSampleCount)
    {
        // Each gas rate is checked on its own here; whether the two are in order is checked below.
        PressureBounds.Wellhead.Validate(outletPressure);
        FlowRateBounds.Liquid.Validate(liquidRate);
        FlowRateBounds.Gas.Validate(minimumGasRate);
        FlowRateBounds.Gas.Validate(maximumGasRate);

        // Math.Log of zero gives negative infinity and of a negative rate NaN, either of which
        // would spoil every grid point in Rates.
        if (minimumGasRate.MmscfPerD <= 0.0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(minimumGasRate),
                minimumGasRate.MmscfPerD,
                "The lowest gas rate to sample must be above zero: the curve is " +
                "sampled on a logarithmic grid. Got: " + minimumGasRate.MmscfPerD);
        }

        if (maximumGasRate.MmscfPerD <= minimumGasRate.MmscfPerD)
        {
            throw new ArgumentOutOfRangeException(
                nameof(maximumGasRate),
                maximumGasRate.MmscfPerD,
                "The highest gas rate to sample must be above the lowest. Got: " +
                $"{maximumGasRate.MmscfPerD} against {minimumGasRate.MmscfPerD} mmscf/d.");
        }

        // Rates divides by sampleCount − 1, so one sample would divide by zero, and two samples
        // leave no interior point.
        if (sampleCount < 3)
        {
            throw new ArgumentOutOfRangeException(
                nameof(sampleCount),
                sampleCount,
                "At least three samples are needed to hold a minimum. Got: " +
                sampleCount);
        }

        IReadOnlyList<(FlowRate Rate, Pressure Pressure)> samples =
            Sample(model, outletPressure, liquidRate, minimumGasRate, maximumGasRate, sampleCount);

        minimum = LowestInteriorMinimum(samples);
        return minimum is not null;
    }

    /// <summary>
    /// The pressure the model assigns to the liquid rate at every sampled gas
    /// rate. Evaluations that fail or are not finite are omitted rather than
    /// reported.
    /// </summary>
    public static IReadOnlyList<(FlowRate Rate, Pressure Pressure)> Sample(
        IMultiPhaseFlowModel model,
        Pressure outletPressure,
        FlowRate liquidRate,
        FlowRate minimumGasRate,
        FlowRate maximumGasRate,
        int sampleCount = DefaultSampleCount)
    {
        var samples = new List<(FlowRate Rate, Pressure Pressure)>(sampleCount);

        foreach (FlowRate rate in Rates(minimumGasRate, maximumGasRate, sampleCount))
        {
            // Only ArgumentOutOfRangeException is swallowed; any other exception from the model
            // propagates out of Sample and TryFindMinimum.
            try
            {
                Pressure inlet = model.InletPressure(outletPressure, liquidRate, rate);
                // A NaN pressure compares false against both neighbours, so it would pass the
                // interior-minimum test and could be reported; non-finite results are dropped
                // instead.
                if (double.IsFinite(inlet.Psi))
                {
                    samples.Add((rate, inlet));
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // Outside a correlation's validated interval.
            }
        }

        return samples;
    }

    /// <summary>
    /// Gas rates on a grid geometric between the bracket's ends.
    /// </summary>
    private static FlowRate[] Rates(FlowRate minimum, FlowRate maximum, int sampleCount)
    {
        double low = Math.Log(minimum.MmscfPerD);
        double high = Math.Log(maximum.MmscfPerD);
        var rates = new FlowRate[sampleCount];

        for (int i = 0; i < sampleCount; i++)
        {
            // Equal steps in log space: 0.1 to 10 mmscf/d with three samples gives 0.1, 1 and 10.
            // The last rate comes back through Exp, so it need not equal the maximum bit for bit.
            double fraction = (double)i / (sampleCount - 1);
            rates[i] = FlowRate.FromMmscfPerD(Math.Exp(low + fraction * (high - low)));
        }

        return rates;
    }

    /// <summary>
    /// The lowest sample that is strictly below both neighbours, excluding the
    /// first and last samples.
    /// </summary>
    private static VlpMinimum? LowestInteriorMinimum(
        IReadOnlyList<(FlowRate Rate, Pressure Pressure)> samples)
    {
        int lowest = -1;
        // Neighbours are adjacent kept samples, not adjacent grid points, so a dropped evaluation
        // widens the gap. With fewer than three samples the loop never runs and the result is
        // null.
        for (int i = 1; i < samples.Count - 1; i++)
        {
            double psi = samples[i].Pressure.Psi;
            // Strict comparison: a flat bottom of equal pressures never qualifies.
            if (psi >= samples[i - 1].Pressure.Psi || psi >= samples[i + 1].Pressure.Psi)
            {
                continue;
            }

            // On equal pressures the earlier, lower-rate minimum is kept.
            if (lowest < 0 || psi < samples[lowest].Pressure.Psi)
            {
                lowest = i;
            }
        }

        if (lowest < 0)
        {
            return null;
        }

        // The neighbouring rates bracket the true minimum, which can lie anywhere between them.
        return new VlpMinimum(
            samples[lowest].Rate,
            samples[lowest].Pressure,
            samples[lowest - 1].Rate,
            samples[lowest + 1].Rate);
    }
}
