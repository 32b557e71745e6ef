/*
 * Computes the Wong-Sandler mixture co-volume and attractive parameter for a cubic equation, along
 * with their first and second temperature derivatives and their composition derivatives. Every
 * public evaluation starts in Evaluate. It checks the inputs, makes sure an activity model is
 * present, and forms three quantities: the second-virial sum Q over B_i = b_i − a_i/RT, the
 * mole-fraction sum S of a_i/b_i, and G^E. Evaluate refuses a co-volume that is not positive. The
 * derivative methods reuse that MixtureParameters result and add slope terms from
 * CoVolumeTemperatureDerivative and then CoVolumeSecondDerivative; the second takes the first's
 * TemperatureSlope as input. Λ, the optional second-virial kij copy, the names and the warnings
 * are all fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Activity;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Mixing;

/// <summary>
/// The Wong-Sandler mixing rule: the mixture parameters are fixed by a second-virial sum and the
/// excess Gibbs energy of an activity model.
/// </summary>
/// <remarks>
/// <para>
/// The mixture co-volume and mixture attractive parameter are
/// <d>b<sub>m</sub> = Σ Σ z<sub>i</sub>z<sub>j</sub> (1 − k<sub>ij</sub>)<sup>2</sup> [(b − a/RT)<sub>i</sub> + (b − a/RT)<sub>j</sub>] / 2 / D</d>
/// with <d>D = 1 + (G<sup>E</sup> / Λ − Σ z<sub>i</sub> a<sub>i</sub> / b<sub>i</sub>) / (R T)</d>
/// and
/// <d>a<sub>m</sub> = b<sub>m</sub> [ Σ z<sub>i</sub> a<sub>i</sub> / b<sub>i</sub> − G<sup>E</sup> / Λ ]</d>
/// with <d>G<sup>E</sup></d> from the activity model and Λ the Huron-Vidal infinite-pressure factor
/// of the cubic equation.
/// </para>
/// <para>
/// A non-positive or non-finite mixture co-volume is refused with
/// <see cref="NonPositiveMixtureCoVolumeException"/>.
/// </para>
/// <para>
/// <c>kij</c> passed to this type is a second-virial <c>KIJWS</c> and is not the cubic k<sub>ij</sub>;
/// the cubic k<sub>ij</sub> arguments of the mixing-rule interface are ignored.
/// </para>
/// </remarks>
public sealed partial class WongSandlerMixing : IMixingRule
{
    /// <summary>The name of this mixing rule.</summary>
    public const string CanonicalName = "Wong-Sandler";

    /// <summary>
    /// The warning raised when a cubic binary interaction parameter matrix is offered against
    /// Wong-Sandler.
    /// </summary>
    public const string KijIgnoredWarning =
        "Wong-Sandler does not use the cubic binary interaction parameters; the kij matrix on this " +
        "model is ignored. Its second-virial kij is KIJWS.";

    /// <summary>
    /// Null only for a model built from an incomplete parameter set; RequireActivity turns that
    /// into an exception on the first evaluation.
    /// </summary>
    private readonly IActivityModel? _activity;
    /// <summary>
    /// Private copy of the second-virial kij, or null meaning every cross factor is 1.
    /// </summary>
    private readonly double[,]? _kij;
    private readonly string[] _parameterWarnings;
    private readonly string[]? _names;

    /// <summary>
    /// Shared by both public entry points, so Λ is resolved here and an equation without a
    /// Huron-Vidal factor fails at construction rather than at first use.
    /// </summary>
    private WongSandlerMixing(IActivityModel? activity, CubicEquation equation, double[,]? kij,
        IReadOnlyList<string> warnings, IReadOnlyList<string>? componentNames)
    {
        _activity = activity;
        Lambda = LambdaFor(equation);
        _kij = kij;
        // Stored as an empty array rather than null, so ParameterWarnings never returns null.
        _parameterWarnings = warnings is null || warnings.Count == 0 ? [] : warnings.ToArray();
        // An empty name list is treated like none, which makes ComponentLabel fall back to
        // "component i".
        _names = componentNames is null || componentNames.Count == 0 ? null : componentNames.ToArray();
    }

    /// <summary>
    /// Initializes Wong-Sandler from an activity model and the parameter-namespace second-virial
    /// <c>KIJWS</c> matrix.
    /// </summary>
    /// <param name="activity">Excess-Gibbs-energy model.</param>
    /// <param name="equation">The cubic equation, which fixes Λ.</param>
    /// <param name="secondVirialKij">Symmetric <c>KIJWS</c>; <c>null</c> is all zero.</param>
    /// <param name="componentNames">Component names, carried so a non-physical state names its components.</param>
    public WongSandlerMixing(IActivityModel activity, CubicEquation equation, double[,]? secondVirialKij = null,
        IReadOnlyList<string>? componentNames = null)
        : this(activity ?? throw new ArgumentNullException(nameof(activity)), equation,
            CopyKij(secondVirialKij), [], componentNames)
    {
    }

    /// <summary>
    /// Builds Wong-Sandler for a set of components using NeqSim's shipped interaction columns.
    /// </summary>
    /// <remarks>
    /// An incomplete parameter set returns a model whose <see cref="ParameterWarnings"/> say what is
    /// missing; it does not throw here.
    /// </remarks>
    /// <param name="componentNames">Component names in composition order.</param>
    /// <param name="equation">The cubic equation, which fixes Λ.</param>
    public static WongSandlerMixing FromInter(IReadOnlyList<string> componentNames, CubicEquation equation)
    {
        // The resolution decides between the two return paths below, based on whether every needed
        // interaction value was found.
        NeqSimActivityResolution resolution =
            NeqSimInterParameters.Resolve(componentNames, NeqSimActivityColumns.WongSandler);
        if (!resolution.IsComplete)
        {
            // No activity model and no kij. The warnings are kept so that
            // MissingActivityParametersException can report what was missing when the model is
            // first evaluated.
            return new WongSandlerMixing(null, equation, null, resolution.Warnings, resolution.Components);
        }
        // Here the resolved component list is used both as the names and as the order for the
        // second-virial kij.
        return new WongSandlerMixing(resolution.ToModel(), equation,
            NeqSimInterParameters.WongSandlerKij(resolution.Components), [], resolution.Components);
    }

    /// <inheritdoc />
    public string Name => CanonicalName;

    /// <summary>The Huron-Vidal infinite-pressure factor Λ of the cubic equation.</summary>
    public double Lambda { get; }

    /// <inheritdoc />
    public IActivityModel? Activity => _activity;

    /// <inheritdoc />
    public IReadOnlyList<string> ParameterWarnings => _parameterWarnings;

    /// <summary>The parameter-namespace second-virial <c>KIJWS</c>; zero when none was supplied.</summary>
    public double SecondVirialKij(int row, int column)
    {
        // Indexes the stored copy directly, so an index outside its size throws
        // IndexOutOfRangeException.
        return _kij is null ? 0.0 : _kij[row, column];
    }

    /// <inheritdoc />
    /// <remarks>
    /// The user <c>kij</c> is unused.
    /// </remarks>
    public double Am(double temperature, double[] z, double[] a, double[] b, double[,] kij)
    {
        // Each call reruns Evaluate in full, including the activity model, because nothing is
        // cached between calls. The kij argument does not take part.
        return Evaluate(temperature, z, a, b).Attractive;
    }

    /// <inheritdoc />
    public double Bm(double temperature, double[] z, double[] a, double[] b)
    {
        // Evaluate has already refused any non-positive or non-finite result, so this is always
        // positive and finite.
        return Evaluate(temperature, z, a, b).CoVolume;
    }

    /// <inheritdoc />
    public double DBmDT(double temperature, double[] z, double[] a, double[] daDT, double[] b)
    {
        // Evaluate runs before the daDT check, so an error about temperature, buffers, missing
        // activity or co-volume is reported first.
        MixtureParameters parameters = Evaluate(temperature, z, a, b);
        int n = z.Length;
        if (daDT == null || daDT.Length < n) throw new ArgumentException($"∂a/∂T must be at least {n} long.");
        // Only the first-derivative helper is needed here; its BmPrime is (Q′ − bm·D′)/D.
        return CoVolumeTemperatureDerivative(temperature, z, a, daDT, b, parameters).BmPrime;
    }

    /// <inheritdoc />
    public double DAmDT(double temperature, double[] z, double[] a, double[] b, double[] daDT, double[,] kij)
    {
        MixtureParameters parameters = Evaluate(temperature, z, a, b);
        int n = z.Length;
        if (daDT == null || daDT.Length < n) throw new ArgumentException($"∂a/∂T must be at least {n} long.");
        TemperatureSlope slope = CoVolumeTemperatureDerivative(temperature, z, a, daDT, b, parameters);
        // am = bm·q with q = S − G^E/Λ. This is the same bracket Evaluate multiplies by the
        // co-volume.
        double q = parameters.SumAOverB - parameters.ExcessGibbs / Lambda;
        // Product rule: am′ = bm′·q + bm·q′, where WPrime is q′.
        return slope.BmPrime * q + parameters.CoVolume * slope.WPrime;
    }

    /// <inheritdoc />
    public double D2BmDT2(double temperature, double[] z, double[] a, double[] daDT, double[] d2aDT2, double[] b)
    {
        MixtureParameters parameters = Evaluate(temperature, z, a, b);
        int n = z.Length;
        if (daDT == null || daDT.Length < n) throw new ArgumentException($"∂a/∂T must be at least {n} long.");
        if (d2aDT2 == null || d2aDT2.Length < n) throw new ArgumentException($"∂²a/∂T² must be at least {n} long.");

        // The first-derivative slope has to be computed first, because the second-derivative
        // formula uses bm′ and D′.
        TemperatureSlope slope = CoVolumeTemperatureDerivative(temperature, z, a, daDT, b, parameters);
        return CoVolumeSecondDerivative(temperature, z, a, daDT, d2aDT2, b, parameters, slope).BmSecond;
    }

    /// <inheritdoc />
    public double D2AmDT2(double temperature, double[] z, double[] a, double[] b, double[] daDT, double[] d2aDT2,
        double[,] kij)
    {
        MixtureParameters parameters = Evaluate(temperature, z, a, b);
        int n = z.Length;
        if (daDT == null || daDT.Length < n) throw new ArgumentException($"∂a/∂T must be at least {n} long.");
        if (d2aDT2 == null || d2aDT2.Length < n) throw new ArgumentException($"∂²a/∂T² must be at least {n} long.");

        TemperatureSlope slope = CoVolumeTemperatureDerivative(temperature, z, a, daDT, b, parameters);
        SecondTemperature second =
            CoVolumeSecondDerivative(temperature, z, a, daDT, d2aDT2, b, parameters, slope);

        // am = bm·q as in DAmDT; the second derivative follows the product rule twice.
        double q = parameters.SumAOverB - parameters.ExcessGibbs / Lambda;
        // q″ = S″ − G^E″/Λ, with both pieces taken from the second-derivative helper.
        double qSecond = second.SumSecond - second.D2GdT2 / Lambda;
        // am″ = bm″·q + 2·bm′·q′ + bm·q″.
        return second.BmSecond * q + 2.0 * slope.BmPrime * slope.WPrime + parameters.CoVolume * qSecond;
    }

    /// <inheritdoc />
    /// <remarks>
    /// Differentiates the Σ Σ mixing rule with the (1 − k)² cross factor and the activity model's
    /// ln γ<sub>i</sub>. The user <c>kij</c> is unused.
    /// </remarks>
    public void FillCompositionDerivatives(double temperature, double[] z, double[] a, double[] b, double[,] kij,
        double am, double bm, Span<double> aBarOverAm, Span<double> bBarOverBm)
    {
        // Called first to validate the inputs and to obtain Q and D. The caller's am and bm are
        // then used as given in the formulas below.
        MixtureParameters parameters = Evaluate(temperature, z, a, b);
        int n = z.Length;
        if (aBarOverAm.Length < n || bBarOverBm.Length < n)
        {
            throw new ArgumentException($"Destination buffers must be at least {n} long.");
        }
        // am is a divisor in aBarOverAm, so zero or a non-finite value is refused before the loop.
        if (!double.IsFinite(am) || am == 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(am), am,
                "Mixture attractive parameter must be finite and nonzero.");
        }

        // Scratch space lives on the stack for up to 64 components; above that a heap array is
        // used. The same pattern appears in the other helpers.
        Span<double> bPure = n <= 64 ? stackalloc double[n] : new double[n];
        FillB(temperature, a, b, n, bPure);

        Span<double> lnGamma = n <= 64 ? stackalloc double[n] : new double[n];
        // Not null here because Evaluate has already run RequireActivity.
        _activity!.FillLnGamma(temperature, z, lnGamma);

        // R·T with R = 8.314462618 J/(mol·K), the same gas constant used throughout this type.
        double rt = 8.314462618 * temperature;
        double denominator = parameters.Denominator;
        double d2 = denominator * denominator;

        for (int i = 0; i < n; i++)
        {
            double weighted = 0.0;
            for (int k = 0; k < n; k++)
            {
                // weighted_i = Σ_k z_k (1 − k_ik)² (B_i + B_k), which is ∂(n²Q)/∂n_i divided by n.
                weighted += z[k] * CrossFactor(i, k) * (bPure[i] + bPure[k]);
            }

            // The partial molar form of D: ∂(nD)/∂n_i = 1 + ln γ_i/Λ − a_i/(b_i RT). It uses ln
            // γ_i as the partial molar G^E/RT.
            double intro = 1.0 + lnGamma[i] / Lambda - a[i] / b[i] / rt;
            // The partial molar form of q = S − G^E/Λ, that is a_i/b_i − RT·ln γ_i/Λ.
            double sigma = a[i] / b[i] - rt / Lambda * lnGamma[i];

            // ∂(n·am)/∂n_i = bBar_i·q + bm·sigma_i. Writing bBar_i·q as am·bBar_i/bm with bm = Q/D
            // gives am·weighted/Q − am·intro/D.
            double aBarNumerator = am * (weighted / parameters.SecondVirialSum) + bm * sigma - am * (intro / denominator);
            // Quotient rule on n·bm = n²Q/(nD): (weighted·D − Q·intro)/D².
            double bBarNumerator = (weighted * denominator - parameters.SecondVirialSum * intro) / d2;

            aBarOverAm[i] = aBarNumerator / am;
            bBarOverBm[i] = bBarNumerator / bm;
        }
    }

    /// <summary>
    /// Validates, then computes Q, S, G^E, D, bm and am in a single pass. Every public evaluation
    /// depends on this snapshot.
    /// </summary>
    private MixtureParameters Evaluate(double temperature, double[] z, double[] a, double[] b)
    {
        RequireActivity();
        int n = CheckBuffers(temperature, z, a, b);

        Span<double> bPure = n <= 64 ? stackalloc double[n] : new double[n];
        FillB(temperature, a, b, n, bPure);

        // Q, the second-virial sum over B_i = b_i − a_i/RT, with the (1 − k)² cross factors
        // applied.
        double secondVirialSum = Weighted(z, bPure);

        double sumAOverB = 0.0;
        for (int i = 0; i < n; i++)
        {
            sumAOverB += z[i] * a[i] / b[i];
        }

        // The activity model returns G^E/RT, so it is multiplied by RT to give G^E in J/mol.
        double excessGibbs = 8.314462618 * temperature * _activity!.ExcessGibbsOverRT(temperature, z);
        double q = excessGibbs / Lambda - sumAOverB;
        // D = 1 + (G^E/Λ − S)/RT. Example: at 300 K, RT ≈ 2494.3; if G^E/Λ − S = −1247.2, then D ≈
        // 0.5 and bm ≈ 2Q.
        double denominator = 1.0 + q / (8.314462618 * temperature);
        double coVolume = secondVirialSum / denominator;

        // The negated comparison also catches NaN, since NaN > 0 is false.
        if (!(coVolume > 0.0) || !double.IsFinite(coVolume))
        {
            throw Refuse(temperature, z, a, b, denominator, secondVirialSum, coVolume);
        }

        // am = bm·(S − G^E/Λ), using bm only after it has passed the check.
        double attractive = coVolume * (sumAOverB - excessGibbs / Lambda);
        return new MixtureParameters(secondVirialSum, sumAOverB, excessGibbs, denominator, coVolume, attractive);
    }

    /// <summary>
    /// Only builds the exception; Evaluate throws it, so the stack trace points at the evaluation.
    /// </summary>
    private NonPositiveMixtureCoVolumeException Refuse(double temperature, double[] z, double[] a, double[] b,
        double denominator, double secondVirial, double coVolume)
    {
        List<string> components = [];
        double rt = 8.314462618 * temperature;
        for (int i = 0; i < z.Length; i++)
        {
            // a/(bRT) < 1 is the same as B_i = b_i − a_i/RT > 0, meaning that component's own
            // second-virial term is positive.
            if (a[i] / (b[i] * rt) < 1.0)
            {
                components.Add(ComponentLabel(i));
            }
        }
        string lowRatios = components.Count == 0
            ? "No component has a/(bRT) < 1."
            : "Components with a/(bRT) < 1: " + string.Join(", ", components) + ".";

        string denominatorSummary;
        // A zero or non-finite D makes Q/D infinite or NaN, so that case is described first.
        if (!double.IsFinite(denominator) || denominator == 0.0)
        {
            denominatorSummary = $"The co-volume denominator is {denominator}, so the mixture co-volume is not finite.";
        }
        else if (denominator <= 0.0)
        {
            // D ≤ 0 while not zero: a positive Q divided by it gives a negative bm.
            denominatorSummary =
                $"The co-volume denominator is {denominator} (≤ 0) and the second-virial sum is {secondVirial}; " +
                $"the mixture co-volume is {coVolume}.";
        }
        else
        {
            // D > 0 with a non-positive bm can only come from Q ≤ 0, so the message points at Q
            // rather than D.
            denominatorSummary =
                $"The co-volume denominator is {denominator} (> 0) and the second-virial sum is {secondVirial}. " +
                "They have opposite signs, so the mixture co-volume is negative. The denominator itself is not ≤ 0.";
        }

        // The message combines the co-volume, the temperature, the denominator case and the
        // low-ratio component list.
        string reason =
            $"Wong-Sandler mixture co-volume is {coVolume} m3/mol at {temperature} K, which is not a physical " +
            $"co-volume. {denominatorSummary} {lowRatios} A constant binary parameter cannot keep the " +
            "co-volume positive for hydrogen with a hydrocarbon (Huang, Sandler and Orbey, 1994).";
        return new NonPositiveMixtureCoVolumeException(temperature, denominator, secondVirial, coVolume, reason);
    }

    /// <summary>
    /// Computes Σ_i Σ_j z_i z_j c_ij (t_i + t_j)/2 by visiting each unordered pair once. Example: z
    /// = (0.5, 0.5), t = (1, 3), no kij gives 0.25 + 0.75 + 0.25·4 = 2.0. Used for Q, Q′ and Q″.
    /// </summary>
    private double Weighted(double[] z, Span<double> term)
    {
        int n = z.Length;
        double sum = 0.0;
        for (int i = 0; i < n; i++)
        {
            sum += z[i] * z[i] * term[i];
            for (int k = i + 1; k < n; k++)
            {
                // The pair (i, k) stands for both (i, k) and (k, i), so the halving in the formula
                // cancels and no /2 appears.
                sum += CrossFactor(i, k) * z[i] * z[k] * (term[i] + term[k]);
            }
        }
        return sum;
    }

    /// <summary>(1 − k<sub>ij</sub>)²; 1 for the self term and when no second-virial k<sub>ij</sub> was supplied.</summary>
    private double CrossFactor(int i, int j)
    {
        // The self term always gets 1, whatever the diagonal of kij holds.
        if (i == j || _kij is null)
        {
            return 1.0;
        }
        // Indices are ordered so that only the upper triangle of kij is read.
        if (i > j)
        {
            int swap = j;
            j = i;
            i = swap;
        }
        // Example: k = 0.1 gives (0.9)² = 0.81.
        double small = 1.0 - _kij[i, j];
        return small * small;
    }

    /// <summary>
    /// B_i = b_i − a_i/RT, the per-component second-virial term that feeds Q.
    /// </summary>
    private static void FillB(double temperature, double[] a, double[] b, int n, Span<double> destination)
    {
        double rt = 8.314462618 * temperature;
        for (int i = 0; i < n; i++)
        {
            destination[i] = b[i] - a[i] / rt;
        }
    }

    /// <summary>
    /// B_i′ = −a_i′/RT + a_i/(R T²), with b treated as independent of temperature.
    /// </summary>
    private static void FillDB(double temperature, double[] a, double[] daDT, int n, Span<double> destination)
    {
        double rt = 8.314462618 * temperature;
        double rt2 = rt * temperature;
        for (int i = 0; i < n; i++)
        {
            destination[i] = -daDT[i] / rt + a[i] / rt2;
        }
    }

    /// <summary>
    /// B_i″ = −a_i″/RT + 2a_i′/(R T²) − 2a_i/(R T³), from differentiating FillDB again.
    /// </summary>
    private static void FillD2B(double temperature, double[] a, double[] daDT, double[] d2aDT2, int n,
        Span<double> destination)
    {
        double rt = 8.314462618 * temperature;
        double rt2 = rt * temperature;
        double rt3 = rt2 * temperature;
        for (int i = 0; i < n; i++)
        {
            destination[i] = -d2aDT2[i] / rt + 2.0 * daDT[i] / rt2 - 2.0 * a[i] / rt3;
        }
    }

    /// <summary>
    /// ∂b<sub>m</sub>/∂T and ∂[Σ z a/b − G<sup>E</sup>/Λ]/∂T at fixed composition. From b<sub>m</sub> = Q/D,
    /// b<sub>m</sub>′ = (Q′ − b<sub>m</sub>·D′)/D.
    /// </summary>
    private TemperatureSlope CoVolumeTemperatureDerivative(double temperature, double[] z, double[] a,
        double[] daDT, double[] b, MixtureParameters parameters)
    {
        int n = z.Length;
        double rt = 8.314462618 * temperature;
        Span<double> dB = n <= 64 ? stackalloc double[n] : new double[n];
        FillDB(temperature, a, daDT, n, dB);
        // Q′ = Σ Σ z_i z_j (1 − k_ij)² (B_i′ + B_j′)/2.
        double secondVirialPrime = Weighted(z, dB);

        double sumPrime = 0.0;
        for (int i = 0; i < n; i++)
        {
            // S′ = Σ z_i a_i′/b_i, again holding b_i fixed.
            sumPrime += z[i] * daDT[i] / b[i];
        }

        // G^E = RT·g with g = G^E/RT, so G^E′ = R·g + RT·g′.
        double dGeOverRt = _activity!.DExcessGibbsOverRTByDT(temperature, z);
        // parameters.ExcessGibbs / T equals R·g, which avoids dividing G^E by RT again.
        double excessPrime = parameters.ExcessGibbs / temperature + rt * dGeOverRt;

        // D = 1 + g/Λ − S/(RT), so D′ = g′/Λ − S′/(RT) + S/(R·T²).
        double denominatorPrime = dGeOverRt / Lambda - sumPrime / rt + parameters.SumAOverB / (rt * temperature);
        // Uses D from Evaluate; D is known to be nonzero because the co-volume passed its check.
        double bmPrime = (secondVirialPrime - parameters.CoVolume * denominatorPrime) / parameters.Denominator;
        // q′ = S′ − G^E′/Λ. DAmDT and D2AmDT2 use it.
        double wPrime = sumPrime - excessPrime / Lambda;
        return new TemperatureSlope(bmPrime, wPrime, secondVirialPrime, denominatorPrime, excessPrime, dGeOverRt);
    }

    /// <summary>
    /// ∂²b<sub>m</sub>/∂T², ∂²[Σ z a/b]/∂T² and ∂²G<sup>E</sup>/∂T². From b<sub>m</sub>·D = Q,
    /// b<sub>m</sub>″ = (Q″ − 2b<sub>m</sub>′D′ − b<sub>m</sub>·D″)/D.
    /// </summary>
    private SecondTemperature CoVolumeSecondDerivative(double temperature, double[] z, double[] a, double[] daDT,
        double[] d2aDT2, double[] b, MixtureParameters parameters, TemperatureSlope slope)
    {
        // Q″ and S″ are computed afresh, and S′ is recomputed instead of being read from the
        // slope.
        int n = z.Length;
        double rt = 8.314462618 * temperature;
        double rt2 = rt * temperature;
        double rt3 = rt2 * temperature;
        Span<double> d2B = n <= 64 ? stackalloc double[n] : new double[n];
        FillD2B(temperature, a, daDT, d2aDT2, n, d2B);
        double secondVirialSecond = Weighted(z, d2B);

        double sumPrime = 0.0;
        double sumSecond = 0.0;
        for (int i = 0; i < n; i++)
        {
            sumPrime += z[i] * daDT[i] / b[i];
            sumSecond += z[i] * d2aDT2[i] / b[i];
        }

        // g″ from the activity model. g′ comes in through slope.DGeOverRt, so the activity model
        // is not asked for it again.
        double d2GeOverRt = _activity!.D2ExcessGibbsOverRTByDT2(temperature, z);
        // G^E″ = 2R·g′ + RT·g″.
        double excessSecond = 2.0 * 8.314462618 * slope.DGeOverRt + rt * d2GeOverRt;
        // D″ = g″/Λ − S″/(RT) + 2S′/(R·T²) − 2S/(R·T³).
        double denominatorSecond = d2GeOverRt / Lambda - sumSecond / rt + 2.0 * sumPrime / rt2
                                   - 2.0 * parameters.SumAOverB / rt3;
        // From bm·D = Q differentiated twice: Q″ = bm″D + 2bm′D′ + bm·D″.
        double bmSecond = (secondVirialSecond - 2.0 * slope.BmPrime * slope.DPrime
                           - parameters.CoVolume * denominatorSecond) / parameters.Denominator;
        return new SecondTemperature(bmSecond, sumSecond, excessSecond);
    }

    private string ComponentLabel(int index)
    {
        // Uses the stored name when it exists, is in range and is non-empty; otherwise uses the
        // index.
        return _names is not null && index < _names.Length && _names[index] is { Length: > 0 }
            ? _names[index]
            : "component " + index;
    }

    /// <summary>
    /// Called by Evaluate before any activity call, so every evaluation path of a model without
    /// parameters fails here with the stored warnings.
    /// </summary>
    private void RequireActivity()
    {
        if (_activity is null)
        {
            throw new MissingActivityParametersException(_parameterWarnings);
        }
    }

    /// <summary>
    /// Λ comes from the Huron-Vidal rule. Its ArgumentException is wrapped so the message names the
    /// equation, and the original is kept as the inner exception.
    /// </summary>
    private static double LambdaFor(CubicEquation equation)
    {
        try
        {
            return HuronVidalMixing.LambdaFor(equation);
        }
        catch (ArgumentException inner)
        {
            throw new ArgumentException(
                "Wong-Sandler uses the Huron-Vidal infinite-pressure factor Λ, which is not defined for " +
                equation.Name + ".", nameof(equation), inner);
        }
    }

    /// <summary>
    /// Returns an independent copy, so later changes to the caller's array do not reach this model.
    /// </summary>
    private static double[,]? CopyKij(double[,]? kij)
    {
        if (kij is null)
        {
            return null;
        }
        int n = kij.GetLength(0);
        // The matrix must be square. Its size is not compared with the component count here.
        if (n < 1 || kij.GetLength(1) != n)
        {
            throw new ArgumentException("Second-virial kij must be square and non-empty.", nameof(kij));
        }
        double[,] result = new double[n, n];
        for (int i = 0; i < n; i++)
        {
            for (int j = 0; j < n; j++)
            {
                // NaN or infinity anywhere, including the lower triangle that CrossFactor never
                // reads, is refused.
                if (!double.IsFinite(kij[i, j]))
                {
                    throw new ArgumentOutOfRangeException(nameof(kij), $"k[{i},{j}] is not finite.");
                }
                result[i, j] = kij[i, j];
            }
        }
        return result;
    }

    /// <summary>
    /// Returns z.Length as the component count. Entries in a and b beyond that length are ignored.
    /// </summary>
    private static int CheckBuffers(double temperature, double[] z, double[] a, double[] b)
    {
        // The negated form also rejects NaN temperatures.
        if (!(temperature > 0.0) || !double.IsFinite(temperature))
        {
            throw new ArgumentOutOfRangeException(nameof(temperature), temperature, "Temperature must be positive and finite.");
        }
        if (z is null) throw new ArgumentNullException(nameof(z));
        if (a is null) throw new ArgumentNullException(nameof(a));
        if (b is null) throw new ArgumentNullException(nameof(b));

        int n = z.Length;
        if (n < 1) throw new ArgumentException("At least one component is required.", nameof(z));
        if (a.Length < n || b.Length < n)
        {
            throw new ArgumentException($"Parameter buffers must be at least {n} long.");
        }
        for (int i = 0; i < n; i++)
        {
            // b_i > 0 is required because a_i/b_i appears in S and in every derivative.
            if (!(b[i] > 0.0) || !double.IsFinite(b[i]))
            {
                throw new ArgumentOutOfRangeException(nameof(b), $"Co-volume [{i}] is {b[i]}.");
            }
            if (!double.IsFinite(a[i]))
            {
                throw new ArgumentOutOfRangeException(nameof(a), $"Attractive parameter [{i}] is not finite.");
            }
        }
        return n;
    }

    /// <summary>
    /// A snapshot produced by Evaluate and passed unchanged to every derivative helper.
    /// </summary>
    private readonly struct MixtureParameters(double secondVirialSum, double sumAOverB, double excessGibbs,
        double denominator, double coVolume, double attractive)
    {
        /// <summary>Σ Σ z<sub>i</sub>z<sub>j</sub> (1 − k<sub>ij</sub>)² [(b − a/RT)<sub>i</sub> + (b − a/RT)<sub>j</sub>]/2.</summary>
        public double SecondVirialSum { get; } = secondVirialSum;
        /// <summary>
        /// S = Σ z_i a_i/b_i.
        /// </summary>
        public double SumAOverB { get; } = sumAOverB;
        /// <summary>
        /// G^E in J/mol, already multiplied by RT.
        /// </summary>
        public double ExcessGibbs { get; } = excessGibbs;
        /// <summary>
        /// D; bm = Q/D.
        /// </summary>
        public double Denominator { get; } = denominator;
        public double CoVolume { get; } = coVolume;
        /// <summary>
        /// am = bm·(S − G^E/Λ).
        /// </summary>
        public double Attractive { get; } = attractive;
    }

    /// <summary>
    /// Holds the first-temperature-derivative pieces that CoVolumeSecondDerivative and DAmDT need.
    /// </summary>
    private readonly struct TemperatureSlope(double bmPrime, double wPrime, double bPrime, double dPrime,
        double ePrime, double dGeOverRt)
    {
        /// <summary>∂b<sub>m</sub>/∂T holding composition fixed.</summary>
        public double BmPrime { get; } = bmPrime;

        /// <summary>∂[Σ z<sub>i</sub>a<sub>i</sub>/b<sub>i</sub> − G<sup>E</sup>/Λ]/∂T.</summary>
        public double WPrime { get; } = wPrime;

        /// <summary>
        /// Q′, the temperature slope of the second-virial sum.
        /// </summary>
        public double BPrime { get; } = bPrime;

        /// <summary>
        /// D′, used in the 2·bm′·D′ term of bm″.
        /// </summary>
        public double DPrime { get; } = dPrime;

        /// <summary>
        /// G^E′ = R·g + RT·g′.
        /// </summary>
        public double EPrime { get; } = ePrime;

        /// <summary>
        /// g′ = ∂(G^E/RT)/∂T, reused for G^E″ = 2R·g′ + RT·g″.
        /// </summary>
        public double DGeOverRt { get; } = dGeOverRt;
    }

    /// <summary>
    /// The second-derivative pieces that D2BmDT2 and D2AmDT2 combine.
    /// </summary>
    private readonly struct SecondTemperature(double bmSecond, double sumSecond, double d2GdT2)
    {
        /// <summary>∂²b<sub>m</sub>/∂T².</summary>
        public double BmSecond { get; } = bmSecond;

        /// <summary>∂²[Σ z<sub>i</sub>a<sub>i</sub>/b<sub>i</sub>]/∂T².</summary>
        public double SumSecond { get; } = sumSecond;

        /// <summary>∂²G<sup>E</sup>/∂T².</summary>
        public double D2GdT2 { get; } = d2GdT2;
    }
}
