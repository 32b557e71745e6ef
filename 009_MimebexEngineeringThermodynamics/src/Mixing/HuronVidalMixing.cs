using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Activity;
using Mimebex.Engineering.Thermodynamics.Models;
using static System.Math;

namespace Mimebex.Engineering.Thermodynamics.Mixing;

/// <summary>
/// The Huron–Vidal mixing rule: a single excess-Gibbs capability supplies the attraction,
/// <code>
/// a_m = (Σᵢ zᵢ bᵢ) · ( Σᵢ zᵢ aᵢ/bᵢ − g^E(T, z)/λ )
/// b_m = Σᵢ zᵢ bᵢ
/// </code>
/// where <b>λ = ln[(1 + δ₁)/(1 + δ₂)]/(δ₁ − δ₂)</b> is taken from the equation's delta roots.
/// The kij matrix is accepted by the signatures and ignored — pure Huron–Vidal carries no
/// binary interaction parameter.
/// </summary>
public sealed class HuronVidalMixing : IMixingRule
{
    /// <summary>The canonical name.</summary>
    public const string CanonicalName = "Huron-Vidal";

    /// <summary>The warning that this rule ignores a kij matrix.</summary>
    public const string KijIgnoredWarning =
        "Huron-Vidal does not use binary interaction parameters; the kij matrix on this model is ignored.";

    /// <summary>
    /// This must match GibbsExcessSupport's constant so that RT and g^E agree between the two.
    /// </summary>
    private const double GasConstant = 8.314462618;       // J/(mol·K)

    private readonly IActivityModel _activity;
    private readonly string[] _parameterWarnings;

    /// <summary>Wraps an already-complete activity model.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="activity"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="equation"/> does not have two distinct
    /// delta roots.</exception>
    public HuronVidalMixing(IActivityModel activity, CubicEquation equation)
        : this(activity ?? throw new ArgumentNullException(nameof(activity)), equation, Array.Empty<string>())
    {
    }

    /// <summary>
    /// This is the only constructor that accepts a null model. The public constructor throws on
    /// null first, and FromInter passes null on purpose for incomplete columns.
    /// </summary>
    private HuronVidalMixing(IActivityModel activity, CubicEquation equation, IReadOnlyList<string> warnings)
    {
        _activity = activity;
        // λ is computed even for an incomplete instance, so an unsuitable equation throws at
        // construction, not at first use.
        Lambda = LambdaFor(equation);
        _parameterWarnings = warnings is { Count: > 0 } ? warnings.ToArray() : Array.Empty<string>();
    }

    /// <summary>Builds a Huron–Vidal rule from the NeqSim Huron–Vidal activity columns.
    /// Missing parameters are incompleteness, not an exception: the returned
    /// <see cref="ParameterWarnings"/> then name what is absent and the rule refuses
    /// <see cref="Am"/>/<see cref="DAmDT"/>/<see cref="D2AmDT2"/> and
    /// <see cref="FillCompositionDerivatives"/> with a
    /// <see cref="MissingActivityParametersException"/>, while <see cref="Bm"/> runs normally.</summary>
    /// <param name="componentNames">The fluid's components, by name — the inter key.</param>
    /// <param name="equation">The cubic equation the rule is used with (for λ).</param>
    /// <exception cref="ArgumentException"><paramref name="equation"/> does not have two distinct
    /// delta roots.</exception>
    public static HuronVidalMixing FromInter(IReadOnlyList<string> componentNames, CubicEquation equation)
    {
        var resolution = NeqSimInterParameters.Resolve(
            componentNames, NeqSimActivityColumns.HuronVidal);
        return resolution.IsComplete
            ? new HuronVidalMixing(resolution.ToModel(), equation, Array.Empty<string>())
            : new HuronVidalMixing(null!, equation, resolution.Warnings);
    }

    /// <summary>The name this rule carries.</summary>
    public string Name => CanonicalName;

    /// <summary>The λ coefficient of the a_m equation for the equation in use,
    /// λ = ln[(1 + δ₁)/(1 + δ₂)]/(δ₁ − δ₂).</summary>
    public double Lambda { get; }

    /// <summary>The excess-Gibbs activity model the rule reads, or <see langword="null"/> when the
    /// rule was built from incomplete imported columns — the reason
    /// <see cref="Am"/>/<see cref="DAmDT"/>/<see cref="D2AmDT2"/> cannot run.</summary>
    public IActivityModel Activity => _activity;

    /// <summary>The incompleteness warnings an imported instance raises
    /// <see cref="Am"/>/<see cref="DAmDT"/>/<see cref="D2AmDT2"/> with — empty when the activity
    /// model is complete. <see cref="Bm"/> never needs the activity parameters.</summary>
    public IReadOnlyList<string> ParameterWarnings => _parameterWarnings;

    /// <summary>λ = ln[(1 + δ₁)/(1 + δ₂)]/(δ₁ − δ₂), from the δ₁/δ₂ roots of
    /// <paramref name="equation"/>.</summary>
    /// <exception cref="ArgumentException">δ₁ − δ₂ is not positive.</exception>
    public static double LambdaFor(CubicEquation equation)
    {
        double delta1 = equation.Delta1;
        double delta2 = equation.Delta2;

        double denominator = delta1 - delta2;
        // Equal roots would divide by zero, and a NaN difference also fails this comparison.
        if (!(denominator > 0.0))
            throw new ArgumentException(
                "Huron-Vidal is defined for an equation with two distinct volume roots. " +
                $"{equation.Name} has δ₁ − δ₂ = {denominator}.",
                nameof(equation));

        // Example: δ₁ = 1 + √2 and δ₂ = 1 − √2 give ln(3.414/0.586)/2.828 ≈ 0.623, while δ₁ = 1
        // and δ₂ = 0 give ln 2 ≈ 0.693. 1 + δ₂ must be positive for the logarithm to be finite.
        return Log((1.0 + delta1) / (1.0 + delta2)) / denominator;
    }

    /// <summary>a_m = (Σᵢ zᵢ bᵢ)·( Σᵢ zᵢ aᵢ/bᵢ − g^E/λ ), in Pa·m⁶/mol².</summary>
    /// <exception cref="MissingActivityParametersException">An imported instance whose activity
    /// model is incomplete (<see cref="ParameterWarnings"/> says what is absent).</exception>
    public double Am(double temperature, double[] z, double[] a, double[] b, double[,] kij)
    {
        // CoVolume runs first, so a bad z or b is reported before an incomplete instance throws
        // from SumAOverB.
        double bm = CoVolume(z, b);
        double sumAlphaB = SumAOverB(z, a, b);
        double molarExcessGibbs = MolarExcessGibbs(temperature, z);
        // kij is unused. Example: bm = 3e-5, Σ zᵢaᵢ/bᵢ = 1.5e4 J/mol, g^E = 300 J/mol and λ =
        // 0.623 give 3e-5·(1.5e4 − 481.5) ≈ 0.436.
        return bm * (sumAlphaB - molarExcessGibbs / Lambda);
    }

    /// <summary>b_m = Σᵢ zᵢ bᵢ.</summary>
    public double Bm(double temperature, double[] z, double[] a, double[] b) => CoVolume(z, b);

    /// <summary>da_m/dT at fixed composition:
    /// da_m/dT = (Σᵢzᵢbᵢ)·[ Σᵢzᵢ(∂aᵢ/∂T)/bᵢ − (∂g^E/∂T)/λ ], with
    /// ∂g^E/∂T = R·(g^E/RT + T·∂(g^E/RT)/∂T).</summary>
    /// <exception cref="MissingActivityParametersException">An imported instance whose activity
    /// model is incomplete.</exception>
    /// <exception cref="ArgumentException"><paramref name="daDT"/> is <see langword="null"/> or too short.</exception>
    public double DAmDT(double temperature, double[] z, double[] a, double[] b, double[] daDT, double[,] kij)
    {
        // Unlike Am, this check comes before the buffers, so an incomplete instance throws here
        // even on malformed input.
        RequireActivity();
        int n = CheckBuffers(z, a, b, requireA: true);
        if (daDT is null || daDT.Length < n) throw new ArgumentException($"∂a/∂T must be at least {z?.Length ?? 0} long.");

        double bm = 0.0;
        double sumAlphaBT = 0.0;                 // Σᵢ zᵢ (∂aᵢ/∂T) / bᵢ
        for (int i = 0; i < n; i++)
        {
            bm += z[i] * b[i];
            sumAlphaBT += z[i] * daDT[i] / b[i];
        }
        double gOverRT = _activity.ExcessGibbsOverRT(temperature, z);
        double excessGibbsTempDeriv = _activity.DExcessGibbsOverRTByDT(temperature, z);
        // From g^E = RT·(g^E/RT), the T-derivative is R·(g^E/RT) + RT·∂(g^E/RT)/∂T. Example:
        // g^E/RT = 0.2, slope −0.001 1/K and T = 300 K give R·(0.2 − 0.3) ≈ −0.831 J/(mol·K).
        double excessMolarEntropy = GasConstant * (gOverRT + temperature * excessGibbsTempDeriv);   // ∂g^E/∂T
        return bm * (sumAlphaBT - excessMolarEntropy / Lambda);
    }

    /// <summary>d²a_m/dT² at fixed composition:
    /// d²a_m/dT² = b_m·[ Σᵢ zᵢ (∂²aᵢ/∂T²)/bᵢ − (∂²g^E/∂T²)/λ ], with
    /// ∂²g^E/∂T² = R·(2·∂(g^E/RT)/∂T + T·∂²(g^E/RT)/∂T²).</summary>
    /// <exception cref="MissingActivityParametersException">An imported instance whose activity
    /// model is incomplete.</exception>
    /// <exception cref="ArgumentException"><paramref name="d2aDT2"/> is <see langword="null"/> or too short.</exception>
    public double D2AmDT2(double temperature, double[] z, double[] a, double[] b, double[] daDT, double[] d2aDT2, double[,] kij)
    {
        RequireActivity();
        int n = CheckBuffers(z, a, b, requireA: true);
        if (d2aDT2 is null || d2aDT2.Length < n) throw new ArgumentException($"∂²a/∂T² must be at least {z?.Length ?? 0} long.");

        double bm = 0.0;
        double sum2AlphaBTT = 0.0;               // Σᵢ zᵢ (∂²aᵢ/∂T²) / bᵢ
        for (int i = 0; i < n; i++)
        {
            bm += z[i] * b[i];
            sum2AlphaBTT += z[i] * d2aDT2[i] / b[i];
        }
        double dGRT_dT = _activity.DExcessGibbsOverRTByDT(temperature, z);
        double d2GRT_dTT = _activity.D2ExcessGibbsOverRTByDT2(temperature, z);
        // Differentiating R·(G + T·G′) once more gives R·(2G′ + T·G″). g^E/RT itself drops out,
        // which is why it is not fetched here.
        double excessMolarEntropyTempDeriv = GasConstant * (2.0 * dGRT_dT + temperature * d2GRT_dTT);   // ∂²g^E/∂T²
        return bm * (sum2AlphaBTT - excessMolarEntropyTempDeriv / Lambda);
    }

    /// <summary>Fills the two composition pieces for the mixing part:
    /// <paramref name="aBarOverAm"/>[i] = (bᵢ·a_m/b_m + b_m·aᵢ/bᵢ − b_m·RT·ln γᵢ/λ)/a_m and
    /// <paramref name="bBarOverBm"/>[i] = bᵢ/b_m.</summary>
    /// <exception cref="MissingActivityParametersException">An imported instance whose activity
    /// model is incomplete.</exception>
    public void FillCompositionDerivatives(
        double temperature, double[] z, double[] a, double[] b, double[,] kij,
        double am, double bm, Span<double> aBarOverAm, Span<double> bBarOverBm)
    {
        RequireActivity();
        int n = CheckBuffers(z, a, b, requireA: true);
        if (aBarOverAm.Length < n || bBarOverBm.Length < n)
            throw new ArgumentException($"Destination buffers must be at least {n} long.");
        if (!(bm > 0.0) || !double.IsFinite(bm)) throw new ArgumentOutOfRangeException(nameof(bm), bm, "Mixture co-volume must be positive.");
        // am is a divisor below, which is why zero is rejected.
        if (!double.IsFinite(am) || am == 0.0) throw new ArgumentOutOfRangeException(nameof(am), am, "Mixture attractive parameter must be finite and nonzero.");

        // Up to 64 components the ln γ buffer lives on the stack (512 bytes); beyond that a heap
        // array avoids a large stackalloc.
        Span<double> lnGamma = n <= 64 ? stackalloc double[n] : new double[n];
        _activity.FillLnGamma(temperature, z, lnGamma);

        // This is RT/λ. Example: T = 300 K and λ ≈ 0.623 give about 4.0e3 J/mol.
        double rcoef = GasConstant * temperature / Lambda;
        for (int i = 0; i < n; i++)
        {
            // When am is this rule's a_m and the ln γᵢ average to g^E/RT, Σ zᵢ·aBarOverAm[i] = 2
            // and Σ zᵢ·bBarOverBm[i] = 1.
            double rComponent = b[i] * (am / bm) + bm * (a[i] / b[i]) - bm * rcoef * lnGamma[i];
            aBarOverAm[i] = rComponent / am;
            bBarOverBm[i] = b[i] / bm;
        }
    }

    private double CoVolume(double[] z, double[] b)
    {
        int n = CheckBuffers(z, null!, b, requireA: false);
        double bm = 0.0;
        for (int i = 0; i < n; i++) bm += z[i] * b[i];
        return bm;
    }

    private double SumAOverB(double[] z, double[] a, double[] b)
    {
        // This guard is what makes Am throw MissingActivityParametersException on an incomplete
        // instance.
        RequireActivity();
        int n = CheckBuffers(z, a, b, requireA: true);
        double sum = 0.0;
        for (int i = 0; i < n; i++) sum += z[i] * a[i] / b[i];
        return sum;
    }

    private double MolarExcessGibbs(double temperature, double[] z)
    {
        RequireActivity();
        return GasConstant * temperature * _activity.ExcessGibbsOverRT(temperature, z);   // g^E, J/mol
    }

    private void RequireActivity()
    {
        if (_activity is null) throw new MissingActivityParametersException(_parameterWarnings);
    }

    private static int CheckBuffers(double[] z, double[] a, double[] b, bool requireA)
    {
        if (z is null) throw new ArgumentNullException(nameof(z));
        if (b is null) throw new ArgumentNullException(nameof(b));
        if (requireA && a is null) throw new ArgumentNullException(nameof(a));

        int n = z.Length;
        if (n < 1) throw new ArgumentException("At least one component is required.", nameof(z));
        if (b.Length < n || (requireA && a.Length < n))
            throw new ArgumentException($"Parameter buffers must be at least {n} long.");

        for (int i = 0; i < n; i++)
        {
            if (!(b[i] > 0.0) || !double.IsFinite(b[i]))
                throw new ArgumentOutOfRangeException(nameof(b), $"Co-volume [{i}] is {b[i]}.");
            if (a is not null && !double.IsFinite(a[i]))
                throw new ArgumentOutOfRangeException(nameof(a), $"Attractive parameter [{i}] is not finite.");
        }
        return n;
    }
}
