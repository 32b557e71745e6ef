using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Activity;
using Mimebex.Engineering.Thermodynamics.Models;
using static System.Math;

namespace Mimebex.Engineering.Thermodynamics.Mixing;

/// <summary>
/// Composition support for mixing rules that read <c>g^E</c>. An activity-based rule holds a
/// <see cref="IActivityModel"/>, or it holds none and is explicitly incomplete.
/// </summary>
internal sealed class GibbsExcessSupport
{
    /// <summary>
    /// This must match HuronVidalMixing's constant so that both form the same RT.
    /// </summary>
    private const double GasConstant = 8.314462618;       // J/(mol·K)

    private readonly IActivityModel _activity;
    private readonly string[] _warnings;

    private GibbsExcessSupport(IActivityModel activity, IReadOnlyList<string> warnings)
    {
        _activity = activity;
        // The list is copied, so later changes to the caller's list do not reach Warnings. A null
        // or empty list shares the empty array.
        _warnings = warnings is { Count: > 0 } ? warnings.ToArray() : Array.Empty<string>();
    }

    /// <summary>A completely specified, directly supplied capability.</summary>
    public static GibbsExcessSupport Direct(IActivityModel activity)
    {
        if (activity is null)
            throw new ArgumentNullException(nameof(activity));
        return new GibbsExcessSupport(activity, Array.Empty<string>());
    }

    /// <summary>Builds the support from imported NeqSim columns. Incompleteness is deferred: the
    /// residual warnings travel with the instance and are raised by <see cref="Require"/>.</summary>
    public static GibbsExcessSupport FromInter(
        IReadOnlyList<string> componentNames, NeqSimActivityColumns columns)
    {
        var resolution = NeqSimInterParameters.Resolve(componentNames, columns);
        if (!resolution.IsComplete)
            return new GibbsExcessSupport(null!, resolution.Warnings);             // missing-parameter residual
        return new GibbsExcessSupport(resolution.ToModel(), Array.Empty<string>());
    }

    /// <summary>The model, or <see langword="null"/> when the imported columns were incomplete.</summary>
    public IActivityModel Activity => _activity;

    /// <summary>The residual warnings — empty unless the support is incomplete.</summary>
    public IReadOnlyList<string> Warnings => _warnings;

    /// <summary>Raises the point's <see cref="MissingActivityParametersException"/> when the support
    /// is incomplete. Called by every code path that actually needs the capability.</summary>
    public void Require()
    {
        if (_activity is null)
            throw new MissingActivityParametersException(_warnings);
    }

    public double ExcessGibbsOverRT(double temperature, double[] z)
    {
        Require();
        // The ! only quiets nullable analysis; Require has already thrown when the model is
        // absent.
        return _activity!.ExcessGibbsOverRT(temperature, z);
    }

    public double DExcessGibbsOverRTByDT(double temperature, double[] z)
    {
        Require();
        return _activity!.DExcessGibbsOverRTByDT(temperature, z);
    }

    public double D2ExcessGibbsOverRTByDT2(double temperature, double[] z)
    {
        Require();
        return _activity!.D2ExcessGibbsOverRTByDT2(temperature, z);
    }

    public void FillLnGamma(double temperature, double[] z, Span<double> lnGamma)
    {
        Require();
        _activity!.FillLnGamma(temperature, z, lnGamma);
    }

    // --- Shared reductions. ----------------------------------------------------------------

    /// <summary>b_m = Σᵢ zᵢ bᵢ (m³/mol), after shape validation.</summary>
    public static double CoVolume(double[] z, double[] b)
    {
        // b_m needs no attractive parameters. With requireA false and a null, CheckBuffers skips
        // every a check.
        int n = CheckBuffers(z, null!, b, requireA: false);
        double bm = 0.0;
        for (int i = 0; i < n; i++) bm += z[i] * b[i];
        // Written as !(bm > 0) so NaN is rejected too. Every bᵢ is already positive, so bm ≤ 0
        // means the z entries are zero or negative, e.g. z = {0, 0}.
        if (!(bm > 0.0) || !double.IsFinite(bm))
            throw new ArgumentOutOfRangeException(nameof(b), bm, "Mixture co-volume must be positive.");
        return bm;
    }

    /// <summary>Σᵢ zᵢ aᵢ/(bᵢRT), Σᵢ zᵢ (aᵢ/(bᵢRT))² and Σᵢ zᵢ ln(b_m/bᵢ), for a given b_m.</summary>
    public static ReducedSums Sums(double temperature, double[] z, double[] a, double[] b, double bm)
    {
        // Nothing is validated here. Callers must pass buffers already checked by CheckBuffers, at
        // least z.Length long, and bm > 0, since Log(bm/bᵢ) needs a positive ratio.
        int n = z.Length;
        double RT = GasConstant * temperature;             // J/mol
        double sumAlpha = 0.0;                             // Σᵢ zᵢ aᵢ / (bᵢ RT)
        double sumAlphaSquared = 0.0;
        double logCoVolume = 0.0;                          // Σᵢ zᵢ ln(b_m / bᵢ)
        for (int i = 0; i < n; i++)
        {
            // Example: a = 0.5 Pa·m⁶/mol², b = 3e-5 m³/mol and T = 300 K give RT ≈ 2494.3 J/mol
            // and alpha ≈ 6.68.
            double alpha = a[i] / (b[i] * RT);
            sumAlpha += z[i] * alpha;
            sumAlphaSquared += z[i] * alpha * alpha;
            // For a single component with z = {1}, bm equals b[0] and this sum is 0.
            logCoVolume += z[i] * Log(bm / b[i]);
        }
        return new ReducedSums(sumAlpha, sumAlphaSquared, logCoVolume);
    }

    /// <summary>Checks the length contract shared by every rule: <paramref name="z"/> and
    /// <paramref name="b"/> (and <paramref name="a"/>, when required) must be at least as long as
    /// the composition, and every co-volume must be positive and finite. Returns the component
    /// count.</summary>
    public static int CheckBuffers(double[] z, double[] a, double[] b, bool requireA)
    {
        if (z is null) throw new ArgumentNullException(nameof(z));
        if (b is null) throw new ArgumentNullException(nameof(b));
        if (requireA && a is null) throw new ArgumentNullException(nameof(a));

        int n = z.Length;
        if (n < 1) throw new ArgumentException("At least one component is required.", nameof(z));
        // Longer buffers are accepted; entries past n are ignored.
        if (b.Length < n || (requireA && a.Length < n))
            throw new ArgumentException($"Parameter buffers must be at least {n} long.");

        for (int i = 0; i < n; i++)
        {
            // !(b > 0) rejects zero, negatives and NaN; IsFinite rejects infinity.
            if (!(b[i] > 0.0) || !double.IsFinite(b[i]))
                throw new ArgumentOutOfRangeException(nameof(b), $"Co-volume [{i}] is {b[i]}.");
            // A supplied a is checked even when requireA is false.
            if (a is not null && !double.IsFinite(a[i]))
                throw new ArgumentOutOfRangeException(nameof(a), $"Attractive parameter [{i}] is not finite.");
        }
        return n;
    }

    // --- Domain guards. --------------------------------------------------------------------

    /// <summary>Throws unless <paramref name="equation"/> is Peng–Robinson (u = 2, w = −1) or
    /// Soave–Redlich–Kwong (u = 1, w = 0).</summary>
    public static void RequireCubic(CubicEquation equation, string ruleName)
    {
        // The comparison is exact: U and W must hold exactly these values, not merely close ones.
        bool peng = equation.U == 2.0 && equation.W == -1.0;
        bool soave = equation.U == 1.0 && equation.W == 0.0;
        if (!peng && !soave)
            throw new ArgumentException(
                $"{ruleName} is defined for Peng-Robinson (u = 2, w = -1) and Soave-Redlich-Kwong (u = 1, w = 0). " +
                $"{equation.Name} has u = {equation.U}, w = {equation.W}.",
                nameof(equation));
    }

    /// <summary>Whether <paramref name="equation"/> is Peng–Robinson (u = 2, w = −1).</summary>
    public static bool IsPengRobinson(CubicEquation equation)
        => equation.U == 2.0 && equation.W == -1.0;

    /// <summary>Σᵢ zᵢ aᵢ/(bᵢRT), Σᵢ zᵢ (aᵢ/(bᵢRT))² and Σᵢ zᵢ ln(b_m/bᵢ).</summary>
    public readonly struct ReducedSums
    {
        public ReducedSums(double sumAlpha, double sumAlphaSquared, double logCoVolume)
        {
            SumAlpha = sumAlpha;
            SumAlphaSquared = sumAlphaSquared;
            LogCoVolume = logCoVolume;
        }

        public double SumAlpha { get; }
        public double SumAlphaSquared { get; }
        public double LogCoVolume { get; }
    }
}
