using System;
using System.Collections.Generic;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Engineering.Thermodynamics.Characterization;

namespace Mimebex.Engineering.Thermodynamics.Splitting;

/// <summary>
/// Ahmed-Transition splitting strategy.
/// Two-segment model: gamma-like in light range with Y1 slope, linear in heavy range with Y2 slope.
/// </summary>
public sealed class AhmedSplitting : ISplitting
{
    private readonly double _Mw7plus;
    private readonly double _S1;
    private readonly double _S2;

    public AhmedSplitting(double Mw7plus, bool isCrudeOil = false)
    {
        _Mw7plus = Mw7plus;
        // _S1 applies to C7 and C8 and _S2 to C9 onward. The crude-oil flag only selects the
        // steeper pair.
        _S1 = isCrudeOil ? 16.5 : 15.5;
        _S2 = isCrudeOil ? 20.1 : 17.0;
    }

    public string Name => "Ahmed";

    public Mixture Split(int maxCarbon)
    {
        // Katz-Firoozabadi molar mass; extrapolation for carbon numbers outside
        // the KF database range.
        double GetMn(int n)
        {
            // The table value is scaled by 1000 to match the units of _Mw7plus and of the 14n − 4
            // fallback.
            if (KatzFiroozabadiTable.TryGet(n, out var component))
                return component.Mw * 1000.0;
            // Carbon numbers outside the table fall back to 14n − 4, for example 14·50 − 4 = 696
            // for C50.
            return 14.0 * n - 4.0;
        }

        // maxCarbon 8 is the smallest accepted value; the loop then emits only C7 before any tail.
        ArgumentOutOfRangeException.ThrowIfLessThan(maxCarbon, 8);
        var moles = new List<double>();
        var carbonNumbers = new List<int>();
        var molarMasses = new List<double>();
        var zRemain = 1.0;
        var MNRemain = _Mw7plus;

        // Use carbon numbers starting at 7 (C7+)
        for (int cn = 7; cn < maxCarbon; cn++)
        {
            double slope = (cn <= 8) ? _S1 : _S2;
            // The running mean rises linearly from Mw7plus. With Mw7plus = 200 and the non-crude
            // slopes, C7 gives 215.5 and C9 gives 251.
            double MN = _Mw7plus + slope * (cn - 6);
            double Mi = GetMn(cn);
            // Stopping here leaves zRemain for the maxCarbon bin. Passing this check keeps the
            // denominator below positive.
            if (MN <= Mi || zRemain <= 0) break;
            
            // On the first pass MNRemain is Mw7plus, so the numerator is slope·1, for example
            // 15.5.
            double z = zRemain * (MN - MNRemain) / (MN - Mi);
            // Clamp to [0, zRemain]
            z = Math.Max(0.0, Math.Min(z, zRemain));
            
            moles.Add(z);
            carbonNumbers.Add(cn);
            
            // Molar mass: the remaining mean once the residual is used up, else the table value
            double cnMM = (z >= zRemain) ? MNRemain : Mi;
            molarMasses.Add(cnMM);
            
            zRemain -= z;
            // The next step measures its rise from this step's mean, not from Mw7plus.
            MNRemain = MN;
        }

        // Any residual, including one left by an early break, goes to maxCarbon at the last
        // running mean. An exactly consumed residual adds no tail bin.
        if (zRemain > 0)
        {
            moles.Add(zRemain);
            carbonNumbers.Add(maxCarbon);
            molarMasses.Add(MNRemain);
        }

        return SplittingHelper.ToMixture(carbonNumbers, moles, molarMasses);
    }
}

/// <summary>
/// Katz-Firoozabadi splitting strategy.
/// Simple exponential decay model: z_n = 1.38205 × exp(−0.25903 × n) for C7+.
/// </summary>
public sealed class KatzSplitting : ISplitting
{
    public string Name => "Katz";

    public Mixture Split(int maxCarbon)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(maxCarbon, 8);
        var moles = new List<double>();
        var carbonNumbers = new List<int>();
        var totalProjected = 0.0;

        // Per-component fraction: z_i = 1.38205 * exp(-0.25903 * n)
        // Original Katz-Firoozabadi 1978 values are for total systems (incl. C1-C5),
        // but we use them for the C7+ tail. The remainder is mapped to maxCarbon.
        for (int cn = 7; cn < maxCarbon; cn++)
        {
            // At C7 this gives about 0.2255. Summed from C7 to infinity the series is about 0.988,
            // so the tail below stays positive for any maxCarbon.
            double z = 1.38205 * Math.Exp(-0.25903 * cn);
            if (z < 0.0) z = 0.0;
            moles.Add(z);
            carbonNumbers.Add(cn);
            totalProjected += z;
        }

        // Tail capture: hold the entire residual at maxCarbon.
        var tail = Math.Max(0.0, 1.0 - totalProjected);
        moles.Add(tail);
        carbonNumbers.Add(maxCarbon);

        // A null molar-mass list makes each bin take its table entry for that carbon number. The
        // bins already sum to 1 through the tail.
        return SplittingHelper.ToMixture(carbonNumbers, moles, null);
    }
}

/// <summary>
/// Lohrenz splitting: z_n = z6 × exp(A × (n−6)² + B × (n−6))
/// </summary>
public static class LohrenzSplitting
{
    /// <summary>
    /// Fractions are returned unnormalised. A maxCarbon below 7 yields empty arrays.
    /// </summary>
    public static (double[] z, int[] carbonNumbers) Split(double z6, double A, double B, int maxCarbon = 40)
    {
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(z6, 0.0, nameof(z6));
        var moles = new List<double>();
        var carbonNumbers = new List<int>();

        for (int n = 7; n <= maxCarbon; n++)
        {
            // The exponent is zero at n = 6, so z6 is the reference amount; at C7 it is A + B.
            double logZ = A * (n - 6.0)*(n - 6.0) + B * (n - 6.0);
            double z = z6 * Math.Exp(logZ);
            if (z < 1e-15) z = 0.0;
            moles.Add(z);
            carbonNumbers.Add(n);
        }

        return (moles.ToArray(), carbonNumbers.ToArray());
    }
}

internal static class SplittingHelper
{
    /// <summary>
    /// carbonNumbers, moles and any molarMasses are read index by index, so they must have equal
    /// length.
    /// </summary>
    internal static Mixture ToMixture(List<int> carbonNumbers, List<double> moles, List<double>? molarMasses = null)
    {
        var components = new Component[carbonNumbers.Count];
        var amounts = new double[carbonNumbers.Count];

        // When the caller supplies explicit molar masses (Whitson-Gamma, Ahmed), the component is
        // parameterized on both cn AND Mw; for Katz, molarMasses == null and the table's own
        // entry for cn is used.
        for (int i = 0; i < carbonNumbers.Count; i++)
        {
            components[i] = (molarMasses == null)
                ? KatzFiroozabadiTable.Get(carbonNumbers[i])
                : KatzFiroozabadiTable.AtMolarMass(carbonNumbers[i], molarMasses[i]);
            amounts[i] = moles[i];
        }

        return Mixture.FromMoles(components, amounts);
    }
}

/// <summary>
/// Whitson-Gamma splitting strategy.
/// Incomplete gamma PDF model with shape parameter α and scale parameter β.
/// </summary>
public sealed class WhitsonGammaSplitting(double Mw7plus, double alpha = 1.0, double eta = 84.0) : ISplitting
{
    private readonly double _Mw7plus = Mw7plus;
    private readonly double _alpha = alpha;
    private readonly double _eta = eta;

    public string Name => "Whitson-Gamma";
    public double Eta => _eta;

    /// <summary>
    /// Partitions the heptanes-plus residual into one pseudo-component per carbon number C7…<paramref name="maxCarbon"/>,
    /// using the Whitson incomplete-gamma PDF characterisation. Each bin's fraction is the analytic incomplete-gamma
    /// mass over its 14 g/mol Mw window (the top bin is open-ended); its molar mass is the gamma-weighted mean of
    /// that window, clamped to the window. Bins whose mass underflows are floored at 1e-15 before normalisation.
    /// </summary>
    public Mixture Split(int maxCarbon)
    {
        // The split needs at least the C7 bin and an open-ended top bin.
        ArgumentOutOfRangeException.ThrowIfLessThan(maxCarbon, 8);

        // Validate the (Mw7plus, alpha, eta) preconditions at public entry.
        EosBounds.PlusFractionMw.Validate(_Mw7plus, nameof(_Mw7plus));
        // These are checked on each Split, not at construction, so bad parameters only surface
        // here.
        EosBounds.GammaShape.Validate(_alpha, nameof(_alpha));
        EosBounds.GammaOrigin.Validate(_eta, nameof(_eta));

        // The gamma mean η + α·β then equals Mw7plus. With Mw7plus 200, η 84 and α 1, β = 116.
        double beta = (_Mw7plus - _eta) / _alpha;

        // Defensive guard: bins assume a positive scale parameter
        if (beta <= 0.0)
            throw new ArgumentException($"Invalid parameters: Mw7plus ({_Mw7plus}) must be greater than eta ({_eta}).");

        var carbonNumbers = new List<int>();
        var moles = new List<double>();
        var molarMasses = new List<double>();
        double totalZ = 0;

        for (int cn = 7; cn <= maxCarbon; cn++)
        {
            // Mw window for this carbon number, 14 g/mol wide. The top bin is open-ended so the
            // residual fraction is fully recovered.
            double upperMw;
            double lowerMw;
            // Windows tile upward from η in 14-unit steps; with η = 84, C7 spans 84–98 and C8
            // spans 98–112. cn == 7 is tested first, and maxCarbon ≥ 8 keeps it from being the top
            // bin.
            if (cn == 7)
            {
                lowerMw = _eta;
                upperMw = _eta + 14.0;
            }
            else if (cn == maxCarbon)
            {
                lowerMw = _eta + (cn - 7) * 14.0;
                upperMw = 1.0e4;  // effectively unbounded
            }
            else
            {
                lowerMw = _eta + (cn - 7) * 14.0;
                upperMw = lowerMw + 14.0;
            }

            // Evaluate the analytic-moment function at both endpoints.
            var (FU, sUp) = CumulativeGamma(upperMw, _alpha, beta, _eta);
            var (FL, sLo) = CumulativeGamma(lowerMw, _alpha, beta, _eta);

            double z  = FU - FL;
            if (!double.IsFinite(z))
                throw new ArgumentException($"Whitson gamma split produced a non-finite mole fraction (Mw7plus too close to eta).");
            // Mi uses the unfloored z, so the 1e-15 floor below never distorts a bin's molar mass.
            double Mi = (z > 1e-15)
                ? Math.Clamp(_eta + _alpha * beta * (sUp - sLo) / z, lowerMw, upperMw)
                // Zero (or underflow-positive) mass bin: park the molar mass at the window
                // midpoint so downstream properties stay stable.
                : 0.5 * (lowerMw + Math.Min(upperMw, lowerMw + 14.0));
            if (z < 1e-15) z = 1e-15;
            carbonNumbers.Add(cn);
            moles.Add(z);
            molarMasses.Add(Mi);
            totalZ += z;
        }

        // Every bin is at least 1e-15, so totalZ is positive and the fractions sum to 1
        // afterwards.
        if (totalZ > 0)
            for (int i = 0; i < moles.Count; i++)
                moles[i] /= totalZ;

        return SplittingHelper.ToMixture(carbonNumbers, moles, molarMasses);
    }

    /// <summary>
    /// Returns (F, S) at the Mw boundary with <c>λ̄ = (Mw − η)/β</c>: <c>F</c> is the regularized
    /// lower incomplete gamma <c>P(α, λ̄)</c> and <c>S = P(α+1, λ̄)</c> its first-moment counterpart;
    /// the per-cn molar mass is recovered as <c>M(cn) = η + α·β·ΔS / ΔF</c>.
    /// </summary>
    private static (double F, double S) CumulativeGamma(double mw, double alpha, double beta, double eta)
    {
        // No mass lies below the origin η.
        if (mw <= eta) return (0.0, 0.0);
        double lambdaBar = (mw - eta) / beta;

        // Log-space prefactor; when it is non-finite or below exp(-700) the boundary is treated
        // as the saturated upper limit.
        double logTail = -lambdaBar + alpha * Math.Log(lambdaBar) - LogGamma(alpha);
        if (!double.IsFinite(logTail) || logTail < -700.0)
            return (1.0, 1.0);
        double exp = Math.Exp(logTail);
        double k = 1.0 / alpha;
        double term = k;
        double sum  = k;
        // Successive terms follow 1/(α(α+1)…(α+i)) · λ̄^i, which is the standard series for the
        // regularized lower incomplete gamma.
        for (int i = 1; i <= 10000; i++)
        {
            // Series term ratio: λ̄/(α+i).
            term = term * (lambdaBar / (alpha + (double)i));
            sum += term;
            // Stop when the term falls below 1e-10; the cap is 10000 terms.
            if (Math.Abs(term) <= 1e-10) break;
        }
        // F = exp · sum; S drops the leading 1/α term.
        double F = exp * sum;
        // Dropping the first term and re-indexing gives exactly P(α+1, λ̄), the first-moment
        // counterpart.
        double S = exp * (sum - k);
        // Non-finite results saturate to the upper limit.
        if (!double.IsFinite(F) || !double.IsFinite(S)) return (1.0, 1.0);
        return (F, S);
    }

    /// <summary>Natural log of the Gamma function (Lanczos approximation). n! = Γ(n+1).</summary>
    private static double LogGamma(double x)
    {
        double[] coefficients = { 0.99999999999980993, 676.5203681218851, -1259.1392167224028,
                       771.32342877765313, -176.61502916214059, 12.507343278686905,
                       -0.13857109526572012, 9.9843695780195716e-6, 1.5056327351493116e-7 };
        // Reflection formula: values below 0.5 are mapped onto 1 − x, where the series is
        // accurate.
        if (x < 0.5) return Math.Log(Math.PI / Math.Sin(Math.PI * x)) - LogGamma(1 - x);
        x -= 1;
        double series = coefficients[0];
        double t = x + 7.5;
        for (int i = 1; i < 9; i++) series += coefficients[i] / (x + i);
        return 0.5 * Math.Log(2 * Math.PI) + (x + 0.5) * Math.Log(t) - t + Math.Log(series);
    }
}
