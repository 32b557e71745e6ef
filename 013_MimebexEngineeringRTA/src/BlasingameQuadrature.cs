using System;
using System.Collections.Generic;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.RTA;

/// <summary>The rate-integral quadrature the Blasingame rate integral and its derivative share.</summary>
/// <remarks>
/// <para>The <b>integral</b> runs over the material-balance time axis. The first node takes the rectangle <i>q</i><sub>0</sub> · <i>t</i><sub>0</sub> from the origin, and every later node adds the trapezoid of its interval. Each running sum is divided by the node's time.</para>
/// <para>The <b>derivative</b> is a <b>semilog</b> difference over the same axis: central in the interior and one-sided at the endpoints.</para>
/// </remarks>
internal static class BlasingameQuadrature
{
    /// <summary>The running integral of the normalized rate over the material-balance time, divided by the time at each node.</summary>
    internal static double[] RateIntegral(IReadOnlyList<double> materialBalanceTime, IReadOnlyList<double> normalizedRate)
    {
        int n = materialBalanceTime.Count;
        if (n != normalizedRate.Count)
            throw new ArgumentException("Material-balance time and normalized rate must have the same length.");

        var integral = new double[n];
        // Starting at zero makes the first time the origin of the first rectangle and forces it to
        // be strictly positive.
        double previousTime = 0d;
        double previousRate = normalizedRate[0];
        double running = 0d;

        for (int i = 0; i < n; i++)
        {
            double time = materialBalanceTime[i];
            double rate = normalizedRate[i];
            // Strict increase keeps every trapezoid width positive and every divisor below
            // non-zero.
            if (!double.IsFinite(time) || time <= previousTime)
                throw new ArgumentException(
                    "Material-balance time must be finite and strictly increasing for the Blasingame integral.",
                    nameof(materialBalanceTime));
            if (!double.IsFinite(rate))
                throw new ArgumentException("Normalized rate must be finite for the Blasingame integral.", nameof(normalizedRate));

            // The first node is the rectangle q[0]·t[0]; later nodes add `(t[i] - t[i-1])/2 * (q[i] + q[i-1])`.
            if (i == 0)
                running = rate * time;
            else
                running += 0.5d * (rate + previousRate) * (time - previousTime);
            // Worked example: t = 1, 3 and q = 10, 6 give sums 10 and 10 + 8·2 = 26, so I = 10 and
            // 26/3 ≈ 8.667.
            integral[i] = running / time;
            previousTime = time;
            previousRate = rate;
        }

        return integral;
    }

    /// <summary>The semilog derivative -(<i>I</i><sub>i+1</sub> - <i>I</i><sub>i-1</sub>)/ln(<i>t</i><sub>i+1</sub>/<i>t</i><sub>i-1</sub>) of the rate integral on the same axis, with the endpoints one-sided.</summary>
    internal static double[] RateIntegralDerivative(IReadOnlyList<double> materialBalanceTime, IReadOnlyList<double> rateIntegral)
    {
        int n = materialBalanceTime.Count;
        if (n != rateIntegral.Count)
            throw new ArgumentException("Material-balance time and rate integral must have the same length.");
        // With fewer than two samples there is no neighbour to take a difference against.
        if (n < 2) throw new ArgumentException("Rate-integral derivative needs at least two samples.", nameof(rateIntegral));

        var derivative = new double[n];
        for (int i = 0; i < n; i++)
        {
            // At the ends the stencil falls back to the node and its one neighbour, so with n = 2
            // both nodes get the same value.
            int iLeft = i == 0 ? 0 : i - 1;
            int iRight = i == n - 1 ? n - 1 : i + 1;

            double logRatio = Math.Log(materialBalanceTime[iRight]) - Math.Log(materialBalanceTime[iLeft]);
            // A zero or negative time makes a logarithm infinite or NaN, and equal neighbours make
            // the ratio zero; each would turn the division into infinity or NaN.
            if (!double.IsFinite(logRatio) || logRatio == 0d)
                throw new ArgumentException(
                    "Material-balance time must be positive and strictly ordered for the semilog derivative.",
                    nameof(materialBalanceTime));
            // Worked example: I = 10 and 8.667 at t = 1 and 3 give -(8.667 - 10)/ln 3 ≈ 1.214 at
            // both nodes.
            derivative[i] = -(rateIntegral[iRight] - rateIntegral[iLeft]) / logRatio;
        }
        return derivative;
    }

    /// <summary>The <see cref="PseudoTime.Days"/> projections of a sequence, ready to feed a <c>double</c> quadrature.</summary>
    internal static double[] Days(IReadOnlyList<PseudoTime> times)
    {
        var days = new double[times.Count];
        for (int i = 0; i < times.Count; i++) days[i] = times[i].Days;
        return days;
    }
}
