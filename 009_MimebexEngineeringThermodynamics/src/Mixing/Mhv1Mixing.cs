using System;
using System.Collections.Generic;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Activity;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Numerics;

namespace Mimebex.Engineering.Thermodynamics.Mixing;

#region Documentation
/// <summary>
///     Modified Huron–Vidal first-order mixing rule (MHV1) for a cubic equation of state:
///     <para><c>a_m = b_m [ Σ(z_i a_i/b_i) − (RT/Q)(gᴱ/RT + co-volume logarithm term) ]</c></para>
///     where gᴱ is the excess Gibbs energy of the activity model at the mixture temperature and composition, and
///     Q is the EOS-family constant: 0.53 for Peng–Robinson, 0.593 otherwise (SRK).
///     <para>
///         The kij matrix is part of the mixing-rule contract and is ignored here.
///     </para>
/// </summary>
#endregion
public sealed class Mhv1Mixing : IMixingRule {
    public const string CanonicalName = "MHV1";

    #region Documentation
    /// <summary>
    ///     EOS-family constant for Peng–Robinson.
    /// </summary>
    #endregion
    public const double PengRobinsonQ = 0.53;

    #region Documentation
    /// <summary>
    ///     EOS-family constant for SRK.
    /// </summary>
    #endregion
    public const double SrkQ = 0.593;

    #region Documentation
    /// <summary>Recorded when the kij matrix is supplied; MHV1 does not use it.</summary>
    #endregion
    public const string KijIgnoredWarning =
        "MHV1 does not use binary interaction parameters; the kij matrix on this model is ignored.";

    private readonly GibbsExcessSupport _activity;

    /// <summary>
    /// Q is fixed here, so one instance serves one EOS family; switching between Peng–Robinson and
    /// SRK needs a new rule.
    /// </summary>
    private Mhv1Mixing(GibbsExcessSupport activity, CubicEquation equation) {
        _activity = activity ?? throw new ArgumentNullException(nameof(activity));
        Q = QFor(equation);
    }

    #region Documentation
    /// <summary>
    ///     Builds the rule from an activity model.
    /// </summary>
    /// <param name="activity">The activity model supplying gᴱ.</param>
    /// <param name="equation">The cubic EOS; sets Q.</param>
    #endregion
    public Mhv1Mixing(IActivityModel activity, CubicEquation equation)
        : this(GibbsExcessSupport.Direct(activity), equation) { }

    #region Documentation
    /// <summary>
    ///     Builds the rule from the NRTL columns of the NeqSim interaction data for the named components.
    /// </summary>
    /// <param name="componentNames">The component names, in mixture order.</param>
    /// <param name="equation">The cubic EOS; sets Q.</param>
    #endregion
    public static Mhv1Mixing FromInter(IReadOnlyList<string> componentNames, CubicEquation equation)
        => new Mhv1Mixing(GibbsExcessSupport.FromInter(componentNames, NeqSimActivityColumns.Nrtl), equation);

    public string Name => CanonicalName;

    public double Q { get; }

    public IActivityModel Activity => _activity.Activity;

    public IReadOnlyList<string> ParameterWarnings => _activity.Warnings;

    #region Documentation
    /// <summary>
    ///     Returns the EOS-family constant Q for a cubic equation.
    /// </summary>
    #endregion
    public static double QFor(CubicEquation equation) {
        // Any cubic that IsPengRobinson does not recognise gets the SRK constant.
        GibbsExcessSupport.RequireCubic(equation, CanonicalName);
        return GibbsExcessSupport.IsPengRobinson(equation) ? PengRobinsonQ : SrkQ;
    }

    /// <summary>
    /// kij is taken for the contract and never read. 8.314462618 is the molar gas constant in
    /// J/(mol·K).
    /// </summary>
    public double Am(double temperature, double[] z, double[] a, double[] b, double[,]? kij) {
        // Prepare returns the mixture co-volume b_m itself, not its inverse; the product below is
        // the b_m[...] of the summary formula.
        double invB = Prepare(temperature, z, a, b, out GibbsExcessSupport.ReducedSums sums, out double excessOverRt);
        double attraction = 0.0;
        // Divides by every b[i]; Prepare has already run CheckBuffers, which requires every
        // co-volume positive.
        for (int i = 0; i < z.Length; i++) attraction += z[i] * a[i] / b[i];
        return invB * (attraction - 8.314462618 * temperature * (excessOverRt + sums.LogCoVolume) / Q);
    }

    public double Bm(double temperature, double[] z, double[] a, double[] b) => GibbsExcessSupport.CoVolume(z, b);

    public double DAmDT(double temperature, double[] z, double[] a, double[] b, double[] daDT, double[,]? kij) {
        double invB = Prepare(temperature, z, a, b, out GibbsExcessSupport.ReducedSums sums, out double excessOverRt);
        RequireDerivative(daDT, z.Length, "∂a/∂T");
        double attraction = 0.0;
        for (int i = 0; i < z.Length; i++) attraction += z[i] * daDT[i] / b[i];
        // Product rule on R·T·(gᴱ/RT + log term)/Q gives R times the bracket plus R·T times the
        // slope of gᴱ/RT. The co-volume logarithm term contributes no slope here.
        double excessSlope = _activity.DExcessGibbsOverRTByDT(temperature, z);
        double rt = 8.314462618 * temperature;
        return invB * attraction
               - invB * 8.314462618 / Q * (excessOverRt + sums.LogCoVolume)
               - invB * rt / Q * excessSlope;
    }

    public double D2AmDT2(double temperature, double[] z, double[] a, double[] b, double[] daDT, double[] d2aDT2,
        double[,]? kij) {
        double invB = Prepare(temperature, z, a, b, out GibbsExcessSupport.ReducedSums sums, out double excessOverRt);
        // daDT is not read: the second derivative of Σzᵢaᵢ/bᵢ needs only d2aDT2.
        RequireDerivative(d2aDT2, z.Length, "∂²a/∂T²");
        double attraction = 0.0;
        for (int i = 0; i < z.Length; i++) attraction += z[i] * d2aDT2[i] / b[i];
        double excessSlope = _activity.DExcessGibbsOverRTByDT(temperature, z);
        double excessCurvature = _activity.D2ExcessGibbsOverRTByDT2(temperature, z);
        // d²(T·gᴱ/RT)/dT² = 2·slope + T·curvature; the log term drops out as in DAmDT.
        return invB * (attraction
                       - 8.314462618 / Q * (2.0 * excessSlope + temperature * excessCurvature));
    }

    public void FillCompositionDerivatives(double temperature, double[] z, double[] a, double[] b, double[,]? kij,
        double am, double bm, Span<double> aBarOverAm, Span<double> bBarOverBm) {
        // This path does not go through Prepare, so it repeats the activity check itself.
        _activity.Require();
        int n = GibbsExcessSupport.CheckBuffers(z, a, b, requireA: true);
        if (aBarOverAm.Length < n || bBarOverBm.Length < n) {
            throw new ArgumentException($"Destination buffers must be at least {n} long.");
        }

        // bm feeds Math.Log(bm / b[i]) and the ratios; zero, negative or NaN would spoil every
        // output. The negated comparison also rejects NaN.
        if (!(bm > 0.0) || !double.IsFinite(bm)) {
            throw new ArgumentOutOfRangeException(nameof(bm), bm, "Mixture co-volume must be positive.");
        }

        // Every entry is divided by am.
        if (!double.IsFinite(am) || am == 0.0) {
            throw new ArgumentOutOfRangeException(nameof(am), am, "Mixture attractive parameter must be finite and nonzero.");
        }

        // Up to 64 entries (512 bytes) go on the stack; larger mixtures allocate, so stack use
        // stays bounded.
        Span<double> lnGamma = n <= 64 ? stackalloc double[n] : new double[n];
        _activity.FillLnGamma(temperature, z, lnGamma);
        // Holds R·T/Q, not R·T.
        double rt = 8.314462618 * temperature / Q;
        for (int i = 0; i < n; i++) {
            double bRatio = b[i] / bm;
            double logBRatio = Math.Log(bm / b[i]);
            // The bracket is (1/n)·∂(n²a_m)/∂nᵢ, so the z-weighted sum of aBarOverAm comes to 2,
            // the same check as for van der Waals mixing.
            double bracket = bRatio * am + bm * (a[i] / b[i])
                             - bm * rt * (lnGamma[i] + logBRatio)
                             + rt * (bm - b[i]);
            aBarOverAm[i] = bracket / am;
            bBarOverBm[i] = bRatio;
        }
    }

    /// <summary>
    /// Shared by Am and both T derivatives: validates, then returns b_m with gᴱ/RT and the reduced
    /// sums at the same T and z.
    /// </summary>
    private double Prepare(double temperature, double[] z, double[] a, double[] b,
        out GibbsExcessSupport.ReducedSums sums, out double excessOverRt) {
        _activity.Require();
        GibbsExcessSupport.CheckBuffers(z, a, b, requireA: true);
        double bm = GibbsExcessSupport.CoVolume(z, b);
        excessOverRt = _activity.ExcessGibbsOverRT(temperature, z);
        sums = GibbsExcessSupport.Sums(temperature, z, a, b, bm);
        return bm;
    }

    /// <summary>
    /// Only the length is checked; entries are used as given.
    /// </summary>
    private static void RequireDerivative(double[] derivative, int n, string name) {
        if (derivative is null || derivative.Length < n) {
            throw new ArgumentException($"{name} must be at least {n} long.");
        }
    }
}
