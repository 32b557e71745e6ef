using System;
using System.Collections.Generic;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Eos;

public sealed partial class CubicEoS : IPhaseModel
{
    /// <summary>
    /// The gas constant in J/(mol·K).
    /// </summary>
    private const double R = 8.314462618;

    public int N { get; }
    public string Name => _equation.Name;

    public CubicEquation Equation => _equation;
    public IAlphaFunction AlphaFunction => _alphaFunction;
    public IMixingRule MixingRule => _mixingRule;
    public IVolumeTranslation? VolumeTranslation => _volumeTranslation;
    public IReadOnlyList<string> Warnings => ModelWarnings.For(this);

    private readonly double[] _Tc;
    private readonly double[] _Pc;
    private readonly double[] _omega;
    private readonly double[,] _kij;
    private readonly CubicEquation _equation;
    private readonly IAlphaFunction _alphaFunction;
    private readonly IMixingRule _mixingRule;
    private readonly IVolumeTranslation? _volumeTranslation;
    private readonly double[]? _componentShift;

    double IPhaseModel.Z(double T, double P, Mixture mixture, Phase phase)
    {
        var all = Z(T, P, mixture);
        // The liquid phase takes the first root and the vapor phase the last. With one real root,
        // both phases read the same value.
        return phase == Phase.Liquid ? all[0] : all[^1];
    }

    double IPhaseModel.MolarVolume(double T, double P, Mixture mixture, Phase phase)
    {
        var all = MolarVolume(T, P, mixture);
        return phase == Phase.Liquid ? all[0] : all[^1];
    }

    DerivedPhaseProperties IPhaseModel.EvaluateDerived(double T, double P, Mixture mixture, Phase phase)
        => EvaluateDerived(T, P, mixture, phase);

    double IPhaseModel.EnthalpyIdealGas(double T, Mixture mixture) => MixtureProperties.EnthalpyIdealGas(mixture, T);
    double IPhaseModel.EntropyIdealGas(double T, double P, Mixture mixture) => MixtureProperties.EntropyIdealGas(mixture, T, P);

    /// <summary>Critical temperatures of the components, exposed internally.</summary>
    internal double[] TcArray => _Tc;

    /// <summary>
    /// The binary interaction parameters this model was built with (symmetric, zero diagonal), or
    /// <see langword="null"/> when there are none. Returned as-is — callers must not modify it.
    /// </summary>
    public double[,]? Kij => _kij;

    public CubicEoS(
        CubicEquation equation,
        IAlphaFunction alphaFunction,
        IMixingRule mixingRule,
        Component[] components,
        double[,]? kij = null,
        IVolumeTranslation? volumeTranslation = null)
    {
        _equation = equation;
        _alphaFunction = alphaFunction;
        _mixingRule = mixingRule;
        _volumeTranslation = volumeTranslation;
        N = components.Length;

        _Tc = new double[N];
        _Pc = new double[N];
        _omega = new double[N];
        for (int i = 0; i < N; i++)
        {
            _Tc[i] = components[i].Tc;
            _Pc[i] = components[i].Pc;
            _omega[i] = components[i].Omega;
        }

        // ValidateKij returns the same matrix it was given, so the model shares it with the
        // caller.
        _kij = ValidateKij(kij, N);
        // This must run after N and the critical-property arrays are set, because ComponentShifts
        // reads all of them.
        _componentShift = ComponentShifts();
    }

    public CubicEoS(
        CubicEquation equation,
        IAlphaFunction alphaFunction,
        IMixingRule mixingRule,
        double[] Tc,
        double[] Pc,
        double[] omega,
        double[,]? kij = null,
        IVolumeTranslation? volumeTranslation = null)
    {
        if (Tc.Length != Pc.Length || Pc.Length != omega.Length)
            throw new ArgumentException("All arrays must have the same length.");

        _equation = equation;
        _alphaFunction = alphaFunction;
        _mixingRule = mixingRule;
        _volumeTranslation = volumeTranslation;
        N = Tc.Length;
        // These arrays are kept by reference, so later changes by the caller alter the model. The
        // component constructor copies into its own arrays instead.
        _Tc = Tc;
        _Pc = Pc;
        _omega = omega;
        _kij = ValidateKij(kij, N);
        _componentShift = ComponentShifts();
    }

    // Volume translation: reported volumes are the cubic's volumes minus a shift that is linear in
    // composition, so the shift is precomputed once per component.
    internal double[]? ComponentShift => _componentShift;

    private double[]? ComponentShifts()
    {
        if (_volumeTranslation is null)
            return null;
        var shifts = new double[N];
        var basis = new double[N];
        try
        {
            for (int i = 0; i < N; i++)
            {
                // The basis must be cleared each pass. Otherwise the previous unit entry stays set
                // and the second call would see two components at 1.0.
                System.Array.Clear(basis);
                basis[i] = 1.0;
                // Each shift is the correction at a unit composition. Per-component values summed
                // by mole fraction reproduce the mixture correction only because that correction
                // is linear in composition.
                shifts[i] = _volumeTranslation.MixtureCorrection(basis, _Tc, _Pc, _omega);
            }
        }
        catch (System.ArgumentException ex)
        {
            // An ArgumentException from the translation is rewrapped under the volumeTranslation
            // parameter name, so construction fails rather than leaving a model without shifts.
            throw new System.ArgumentException(
                $"Volume translation '{_volumeTranslation.Name}' does not cover this model's {N} component(s): {ex.Message}",
                "volumeTranslation", ex);
        }
        return shifts;
    }

    internal double MixtureShift(double[] z)
    {
        if (_componentShift is null)
            return 0.0;
        // Linear in composition. For z = (0.5, 0.5) and shifts (2e-6, 4e-6), the mixture shift is
        // 3e-6.
        double shift = 0;
        for (int i = 0; i < N; i++)
            shift += z[i] * _componentShift[i];
        return shift;
    }

    private static double[,]? ValidateKij(double[,]? kij, int n)
    {
        if (kij is null) return null;
        if (kij.GetLength(0) != n || kij.GetLength(1) != n)
            throw new ArgumentException("kij matrix must be N x N.");
        for (int i = 0; i < n; i++)
        {
            // Zero diagonal and symmetry are tested with exact equality. An asymmetry as small as
            // 1e-17 is rejected.
            if (kij[i, i] != 0.0)
                throw new ArgumentException($"kij diagonal must be zero (kij[{i},{i}] = {kij[i, i]}).");
            for (int j = i + 1; j < n; j++)
                if (kij[i, j] != kij[j, i])
                    throw new ArgumentException($"kij matrix must be symmetric (kij[{i},{j}] = {kij[i, j]}, kij[{j},{i}] = {kij[j, i]}).");
        }
        return kij;
    }

    private static void ValidateTemperature(double T) => EosBounds.Temperature.Validate(T);

    private static void ValidatePressure(double P) => EosBounds.Pressure.Validate(P);

    public double[] ComponentA(double T)
    {
        ValidateTemperature(T);
        var result = new double[N];
        FillComponentA(T, result);
        return result;
    }

    /// <summary>
    /// Zero-allocation variant of <see cref="ComponentA"/>: writes the N values into a caller-owned
    /// buffer. Identical results. Must have <see cref="N"/> or more elements.
    /// </summary>
    public void FillComponentA(double T, double[] a)
    {
        System.ArgumentNullException.ThrowIfNull(a);
        if (a.Length < N)
            throw new ArgumentException($"Buffer length must be at least {N}.", nameof(a));
        var alpha = _alphaFunction.Alpha(T, _Tc, _omega);
        for (int i = 0; i < N; i++)
            a[i] = _equation.OmegaA * Math.Pow(R * _Tc[i], 2) / _Pc[i] * alpha[i];
    }

    public double[] ComponentB()
    {
        var result = new double[N];
        FillComponentB(result);
        return result;
    }

    /// <summary>
    /// Zero-allocation variant of <see cref="ComponentB"/>: writes the N values into a caller-owned
    /// buffer. Identical results. Must have <see cref="N"/> or more elements.
    /// </summary>
    public void FillComponentB(double[] b)
    {
        System.ArgumentNullException.ThrowIfNull(b);
        if (b.Length < N)
            throw new ArgumentException($"Buffer length must be at least {N}.", nameof(b));
        for (int i = 0; i < N; i++)
            b[i] = _equation.OmegaB * R * _Tc[i] / _Pc[i];
    }

    public double[] ComponentDaDT(double T)
    {
        ValidateTemperature(T);
        var dAlpha = _alphaFunction.DAlphaDT(T, _Tc, _omega);
        var result = new double[N];
        for (int i = 0; i < N; i++)
            result[i] = _equation.OmegaA * Math.Pow(R * _Tc[i], 2) / _Pc[i] * dAlpha[i];
        return result;
    }

    /// <summary>dam/dT of the mixture.</summary>
    public double DAmDT(double T, Mixture mixture)
    {
        ValidateConsistentWith(mixture);
        var z = mixture.MoleFractionsArray;
        var ai = ComponentA(T);
        var bi = ComponentB();
        var dAi = ComponentDaDT(T);
        return _mixingRule.DAmDT(T, z, ai, bi, dAi, _kij);
    }

    /// <summary>d²am/dT² of the mixture.</summary>
    public double D2AmDT2(double T, Mixture mixture)
    {
        ValidateConsistentWith(mixture);
        var z = mixture.MoleFractionsArray;
        return _mixingRule.D2AmDT2(T, z, ComponentA(T), ComponentB(), ComponentDaDT(T), ComponentD2aDT2(T), _kij);
    }

    /// <summary>d²(a_i)/dT² for each pure component.</summary>
    public double[] ComponentD2aDT2(double T)
    {
        ValidateTemperature(T);
        var d2Alpha = _alphaFunction.D2AlphaDT2(T, _Tc, _omega);
        var result = new double[N];
        for (int i = 0; i < N; i++)
            result[i] = _equation.OmegaA * Math.Pow(R * _Tc[i], 2) / _Pc[i] * d2Alpha[i];
        return result;
    }

    public double Am(double T, Mixture mixture)
    {
        ValidateConsistentWith(mixture);
        var z = mixture.MoleFractionsArray;
        var ai = ComponentA(T);
        return _mixingRule.Am(T, z, ai, ComponentB(), _kij);
    }

    public double Bm(double T, Mixture mixture)
    {
        ValidateConsistentWith(mixture);
        var z = mixture.MoleFractionsArray;
        var ai = ComponentA(T);
        return _mixingRule.Bm(T, z, ai, ComponentB());
    }

    /// <summary>
    /// dBₘ/dT if the mixing rule carries a temperature-dependent covolume, else 0.
    /// </summary>
    internal double DBmDT(double T, Mixture mixture)
    {
        // Only WongSandlerMixing has a temperature-dependent covolume. Every other rule is treated
        // as dbₘ/dT = 0.
        if (_mixingRule is not Mixing.WongSandlerMixing)
            return 0.0;
        ValidateConsistentWith(mixture);
        return ((Mixing.WongSandlerMixing)_mixingRule).DBmDT(T, mixture.MoleFractionsArray, ComponentA(T), ComponentDaDT(T), ComponentB());
    }

    public double Pressure(double T, double v, Mixture mixture)
    {
        ValidateTemperature(T);
        double am = Am(T, mixture), bm = Bm(T, mixture);
        double u = _equation.U, w = _equation.W;
        // The generic cubic: U and W select the equation through the attraction denominator v² +
        // U·bₘ·v + W·bₘ².
        return R * T / (v - bm) - am / (v * v + u * bm * v + w * bm * bm);
    }

    // P depends only on the EoS volume, which is the reported volume plus the constant translation
    // shift, so the partials are taken at that volume.

    public double DPdT(double T, double v, Mixture mixture)
        => PartialsAtReportedVolume(T, v, mixture).DPdT;

    public double DPdV(double T, double v, Mixture mixture)
        => PartialsAtReportedVolume(T, v, mixture).DPdV;

    public double D2PdT2(double T, double v, Mixture mixture)
        => PartialsAtReportedVolume(T, v, mixture).D2PdT2;

    public double[] Z(double T, double P, Mixture mixture)
    {
        ValidateTemperature(T);
        ValidatePressure(P);
        double am = Am(T, mixture), bm = Bm(T, mixture);
        // A = aₘP/(RT)² and B = bₘP/(RT) are the dimensionless parameters of the cubic in Z.
        double A = am * P / Math.Pow(R * T, 2);
        double B = bm * P / (R * T);
        return CubicRoots.FindZRoots(_equation.U, _equation.W, A, B);
    }

    public double[] MolarVolume(double T, double P, Mixture mixture)
    {
        var z = mixture.MoleFractionsArray;
        var zRoots = Z(T, P, mixture);
        var roots = new double[zRoots.Length];
        for (int i = 0; i < zRoots.Length; i++)
        {
            roots[i] = zRoots[i] * R * T / P;
            // The same composition-weighted shift is subtracted from every root, so the root
            // ordering is kept.
            roots[i] -= MixtureShift(z);
        }
        return roots;
    }

    public double Density(double T, double P, Mixture mixture, Phase phase = Phase.Vapor)
    {
        var z = mixture.MoleFractionsArray;
        var zRoots = Z(T, P, mixture);
        // As with the interface members, the liquid phase takes the first root and the vapor phase
        // the last.
        double zPhase = phase == Phase.Liquid ? zRoots[0] : zRoots[^1];
        double v = zPhase * R * T / P;
        v -= MixtureShift(z);
        return mixture.MolecularWeight / v;
    }

    public double[] FugacityCoefficient(double T, double P, Mixture mixture, Phase phase = Phase.Vapor)
    {
        ValidateTemperature(T);
        ValidatePressure(P);
        ValidateConsistentWith(mixture);
        var a = ComponentA(T);
        var b = ComponentB();
        var phi = new double[N];
        FillFugacityCoefficient(T, P, mixture.MoleFractionsArray, phase, a, b, phi);
        return phi;
    }

    /// <summary>
    /// Throws <see cref="ArgumentException"/> when <paramref name="mixture"/> does not have the
    /// <see cref="N"/> components this model was built for.
    /// </summary>
    public void ValidateConsistentWith(Mixture mixture)
    {
        System.ArgumentNullException.ThrowIfNull(mixture);
        if (mixture.N != N)
            throw new ArgumentException($"The mixture has {mixture.N} component(s) but the EoS was built for {N}.", nameof(mixture));
    }

    /// <summary>
    /// Zero-allocation variant of <see cref="FugacityCoefficient"/>: fills <paramref name="phi"/>
    /// (at least <see cref="N"/>) with the fugacity coefficients on <paramref name="phase"/>'s root
    /// at composition <paramref name="z"/>, from <paramref name="a"/> and <paramref name="b"/>
    /// filled by <see cref="FillComponentA"/> and <see cref="FillComponentB"/> at <paramref name="T"/>.
    /// </summary>
    public void FillFugacityCoefficient(double T, double P, double[] z, Phase phase, double[] a, double[] b, double[] phi)
    {
        System.ArgumentNullException.ThrowIfNull(z);
        System.ArgumentNullException.ThrowIfNull(a);
        System.ArgumentNullException.ThrowIfNull(b);
        System.ArgumentNullException.ThrowIfNull(phi);
        if (z.Length < N || a.Length < N || b.Length < N || phi.Length < N)
            throw new ArgumentException("All buffers must be at least N long.");
        double U = _equation.U, W = _equation.W, d = _equation.SqrtDiscriminant;
        double am = _mixingRule.Am(T, z, a, b, _kij), bm = _mixingRule.Bm(T, z, a, b);
        double A = am * P / (R * T * R * T);
        double B = bm * P / (R * T);
        // The liquid phase takes the smallest root and the vapor phase the largest, as in Z.
        CubicRoots.FindZRootPair(U, W, A, B, out double ZL, out double ZV, out _);
        Span<double> aBarOverAm = stackalloc double[z.Length];
        Span<double> bBarOverBm = stackalloc double[z.Length];
        _mixingRule.FillCompositionDerivatives(T, z, a, b, _kij, am, bm, aBarOverAm, bBarOverBm);
        FillOnRoot(T, P, phase == Phase.Liquid ? ZL : ZV, A, B, U, d, aBarOverAm, bBarOverBm, phi);
    }

    /// <summary>
    /// Fills <paramref name="phiL"/> and <paramref name="phiV"/> (each at least <see cref="N"/>) with
    /// the fugacity coefficients on the smaller and the larger cubic root at one composition.
    /// Returns <see langword="true"/> when the cubic has a single real root; both arrays then hold
    /// the same coefficients.
    /// </summary>
    internal bool FillFugacityCoefficientPair(double T, double P, double[] z, double[] a, double[] b, double[] phiL, double[] phiV)
    {
        System.ArgumentNullException.ThrowIfNull(z);
        System.ArgumentNullException.ThrowIfNull(a);
        System.ArgumentNullException.ThrowIfNull(b);
        System.ArgumentNullException.ThrowIfNull(phiL);
        System.ArgumentNullException.ThrowIfNull(phiV);
        if (z.Length < N || a.Length < N || b.Length < N || phiL.Length < N || phiV.Length < N)
            throw new ArgumentException("All buffers must be at least N long.");
        double U = _equation.U, W = _equation.W, d = _equation.SqrtDiscriminant;
        double am = _mixingRule.Am(T, z, a, b, _kij), bm = _mixingRule.Bm(T, z, a, b);
        // This must equal the A used by Z so that both paths find the same roots for the same
        // state.
        double A = am * P / (R * T * R * T);
        double B = bm * P / (R * T);
        CubicRoots.FindZRootPair(U, W, A, B, out double ZL, out double ZV, out int rootCount);
        // Mixture-level mixing-rule partials, reused for every component of both phases.
        Span<double> aBarOverAm = stackalloc double[z.Length];
        Span<double> bBarOverBm = stackalloc double[z.Length];
        _mixingRule.FillCompositionDerivatives(T, z, a, b, _kij, am, bm, aBarOverAm, bBarOverBm);
        FillOnRoot(T, P, ZL, A, B, U, d, aBarOverAm, bBarOverBm, phiL);
        // A single real root gives both phases the same coefficients.
        if (rootCount == 1)
        {
            // Only the first N entries are copied, and entries of phiV beyond N are left
            // untouched.
            System.MemoryExtensions.AsSpan(phiL, 0, N).CopyTo(phiV);
            return true;
        }
        FillOnRoot(T, P, ZV, A, B, U, d, aBarOverAm, bBarOverBm, phiV);
        return false;
    }

    /// <summary>
    /// Fills <paramref name="phi"/> with the fugacity coefficients of the single cubic root
    /// <paramref name="Zi"/>, using the given mixing-rule partials.
    /// </summary>
    private void FillOnRoot(double T, double P, double Zi, double A, double B, double u, double d,
        ReadOnlySpan<double> aBarOverAm, ReadOnlySpan<double> bBarOverBm, double[] phi)
    {
        double logPart0 = Math.Log(Zi - B);
        double ad_bd = A / (B * d);
        // ln(Zi − B) needs Zi > B, and the log ratio needs both arguments positive. Otherwise the
        // coefficients come out NaN.
        double logRatio = Math.Log((2 * Zi + B * (u + d)) / (2 * Zi + B * (u - d)));
        for (int i = 0; i < N; i++)
        {
            double aBar = aBarOverAm[i];
            double bBar = bBarOverBm[i];
            double lnPhi = bBar * (Zi - 1) - logPart0 + ad_bd * (bBar - aBar) * logRatio;
            if (_componentShift != null)
                lnPhi -= _componentShift[i] * P / (R * T);
            phi[i] = Math.Exp(lnPhi);
        }
    }

    public double[] Fugacity(double T, double P, Mixture mixture, Phase phase = Phase.Vapor)
    {
        var z = mixture.MoleFractionsArray;
        var phi = FugacityCoefficient(T, P, mixture, phase);
        var fug = new double[N];
        for (int i = 0; i < N; i++)
            fug[i] = phi[i] * z[i] * P;
        return fug;
    }

    public double[] KValues(double T, double P, Mixture liquid, Mixture vapor)
    {
        var phiL = FugacityCoefficient(T, P, liquid, Phase.Liquid);
        var phiV = FugacityCoefficient(T, P, vapor, Phase.Vapor);
        var k = new double[N];
        for (int i = 0; i < N; i++)
            k[i] = phiL[i] / phiV[i];
        return k;
    }

    public double EnthalpyDepartureDimensionless(double T, double P, Mixture mixture, Phase phase = Phase.Vapor)
    {
        double U = _equation.U, W = _equation.W, d = _equation.SqrtDiscriminant;
        double am = Am(T, mixture), bm = Bm(T, mixture), dAmDT = DAmDT(T, mixture);
        double B = bm * P / (R * T);
        var zRoots = Z(T, P, mixture);
        double zPhase = phase == Phase.Liquid ? zRoots[0] : zRoots[^1];
        double dp = Math.Log((2 * zPhase + B * (U + d)) / (2 * zPhase + B * (U - d)));
        // Dimensionless form: H_dep/(RT) = Z − 1 + (T·aₘ′ − aₘ)/(bₘ·R·T·d)·ln ratio − c·P/(RT).
        double T_term = (T * dAmDT - am) / (bm * R * T * d);
        // The translation lowers the enthalpy departure by c·P, which is c·P/(RT) in dimensionless
        // units.
        double shiftTerm = MixtureShift(mixture.MoleFractionsArray) * P / (R * T);
        double result = zPhase - 1 + T_term * dp - shiftTerm;
        if (_mixingRule is Mixing.WongSandlerMixing)
            result += CoVolumeTemperatureExtra(T, P, mixture, zPhase, am, bm);
        return result;
    }

    /// <summary>The extra departure term for a temperature-dependent covolume.</summary>
    private double CoVolumeTemperatureExtra(double T, double P, Mixture mixture, double zi, double am, double bm)
    {
        if (_mixingRule is not Mixing.WongSandlerMixing ws)
            return 0.0;
        var z = mixture.MoleFractionsArray;
        double dBmDT = ws.DBmDT(T, z, ComponentA(T), ComponentDaDT(T), ComponentB());
        // An exact zero skips the extra term, so a Wong-Sandler mixture with a constant covolume
        // matches the plain result.
        if (dBmDT == 0.0)
            return 0.0;
        double U = _equation.U, d = _equation.SqrtDiscriminant;
        double bP = bm * P / (R * T);
        double lp = Math.Log((2 * zi + bP * (U + d)) / (2 * zi + bP * (U - d)));
        // This is the untranslated volume taken from the root, which is the volume the cubic is
        // evaluated at.
        double vm = zi * R * T / P;
        double xL = 0.5 * (U + d);
        double xM = 0.5 * (U - d);
        // L is the bₘ-derivative of the log ratio at this volume.
        double L = xL / (vm + xL * bm) - xM / (vm + xM * bm);
        return dBmDT * (-am / (R * bm * bm * d) * lp - T / (vm - bm) + am / (bm * R * d) * L);
    }

    /// <summary>
    /// The internal energy departure (U − U_ig) at temperature <paramref name="T"/> and reported
    /// molar volume <paramref name="v"/>; the volume-translation shift is added back before the
    /// cubic is evaluated. Returns NaN when that volume is not above bₘ.
    /// </summary>
    /// <remarks>
    /// This is the cubic departure (T·daₘ/dT − aₘ)·ln((2v+bₘU+bₘd)/(2v+bₘU−bₘd))/(bₘd) plus, for a
    /// temperature-dependent covolume, the bₘ' extra term. It is not routed through
    /// <see cref="EnthalpyDepartureDimensionless"/>.
    /// </remarks>
    internal double InternalEnergyDepartureAtVolume(double T, double v, Mixture mixture)
    {
        double U = _equation.U, d = _equation.SqrtDiscriminant;
        double am = Am(T, mixture), bm = Bm(T, mixture);
        // The reported volume is turned back into the EoS volume before the cubic terms are
        // evaluated.
        double vEos = v + MixtureShift(mixture.MoleFractionsArray);
        // The negated comparison also returns NaN for a NaN volume or a NaN bₘ.
        if (!(vEos > bm))
            return double.NaN;
        double dp = Math.Log((2 * vEos + bm * (U + d)) / (2 * vEos + bm * (U - d)));
        double dep = (T * DAmDT(T, mixture) - am) / (bm * d) * dp;
        if (_mixingRule is not Mixing.WongSandlerMixing ws)
            return dep;
        var z = mixture.MoleFractionsArray;
        double dBmDT = ws.DBmDT(T, z, ComponentA(T), ComponentDaDT(T), ComponentB());
        if (dBmDT == 0.0)
            return dep;
        double xL = 0.5 * (U + d);
        double xM = 0.5 * (U - d);
        double L = xL / (vEos + xL * bm) - xM / (vEos + xM * bm);
        dep += dBmDT * (T * am * L / (bm * d) - T * am * dp / (bm * d * bm) - R * T * T / (vEos - bm));
        return dep;
    }

    public double EnthalpyDeparture(double T, double P, Mixture mixture, Phase phase = Phase.Vapor)
        => R * T * EnthalpyDepartureDimensionless(T, P, mixture, phase);

    public double EntropyDepartureDimensionless(double T, double P, Mixture mixture, Phase phase = Phase.Vapor)
    {
        double U = _equation.U, W = _equation.W, d = _equation.SqrtDiscriminant;
        double bm = Bm(T, mixture), dAmDT = DAmDT(T, mixture);
        double B = bm * P / (R * T);
        var zRoots = Z(T, P, mixture);
        double zPhase = phase == Phase.Liquid ? zRoots[0] : zRoots[^1];
        double logterm = Math.Log((2 * zPhase + B * (U + d)) / (2 * zPhase + B * (U - d)));
        double dep_dAmdT = dAmDT / (bm * R * d);
        // ln(Z − B) requires Z > B on the chosen root, and gives NaN otherwise.
        double result = Math.Log(zPhase - B) + dep_dAmdT * logterm;
        if (_mixingRule is Mixing.WongSandlerMixing)
            result += CoVolumeTemperatureExtra(T, P, mixture, zPhase, Am(T, mixture), bm);
        return result;
    }

    public double EntropyDeparture(double T, double P, Mixture mixture, Phase phase = Phase.Vapor)
        => R * EntropyDepartureDimensionless(T, P, mixture, phase);

    public static double CpIdealGas(double T, Mixture mixture)
    {
        ValidateTemperature(T);
        var z = mixture.MoleFractionsArray;
        var comps = mixture.ComponentsArray;
        double result = 0;
        for (int i = 0; i < z.Length; i++)
            result += z[i] * comps[i].CpIdealGas(T);
        return result;
    }

    public static double CvIdealGas(double T, Mixture mixture)
        => CpIdealGas(T, mixture) - R;

    public double CpDeparture(double T, double P, Mixture mixture, Phase phase = Phase.Vapor)
        => EvaluateDerived(T, P, mixture, phase).CpDeparture;

    public double Cp(double T, double P, Mixture mixture, Phase phase = Phase.Vapor)
        => EvaluateDerived(T, P, mixture, phase).Cp;

    public double CvDeparture(double T, double P, Mixture mixture, Phase phase = Phase.Vapor)
        => EvaluateDerived(T, P, mixture, phase).CvDeparture;

    public double Cv(double T, double P, Mixture mixture, Phase phase = Phase.Vapor)
        => EvaluateDerived(T, P, mixture, phase).Cv;

    public double Gamma(double T, double P, Mixture mixture, Phase phase = Phase.Vapor)
    {
        var d = EvaluateDerived(T, P, mixture, phase);
        return d.Cp / d.Cv;
    }

    public double JouleThomson(double T, double P, Mixture mixture, Phase phase = Phase.Vapor)
    {
        double value = EvaluateDerived(T, P, mixture, phase).JouleThomson;
        EosBounds.JouleThomson.Validate(value);
        return value;
    }

    public double SpeedOfSound(double T, double P, Mixture mixture, Phase phase = Phase.Vapor)
    {
        double value = EvaluateDerived(T, P, mixture, phase).SpeedOfSound;
        EosBounds.SpeedOfSound.Validate(value);
        return value;
    }

    public double IsothermalCompressibility(double T, double P, Mixture mixture, Phase phase = Phase.Vapor)
    {
        double value = EvaluateDerived(T, P, mixture, phase).IsothermalCompressibility;
        EosBounds.IsothermalCompressibility.Validate(value);
        return value;
    }

    public double ThermalExpansivity(double T, double P, Mixture mixture, Phase phase = Phase.Vapor)
    {
        double value = EvaluateDerived(T, P, mixture, phase).ThermalExpansivity;
        EosBounds.ThermalExpansivity.Validate(value);
        return value;
    }

    /// <summary>
    /// All caloric/mechanical properties of <paramref name="mixture"/> at <c>(T, P)</c> on the given
    /// <paramref name="phase"/>'s root, evaluated from the shared analytic P-v-T partials.
    /// See <see cref="IPhaseModel.EvaluateDerived"/>.
    /// </summary>
    internal DerivedPhaseProperties EvaluateDerived(double T, double P, Mixture mixture, Phase phase)
    {
        ValidateTemperature(T);
        ValidatePressure(P);
        ValidateConsistentWith(mixture);

        var zRoots = Z(T, P, mixture);
        double zPhase = phase == Phase.Liquid ? zRoots[0] : zRoots[^1];
        // The cubic root gives the untranslated EoS volume. All P-v-T partials are taken there,
        // and the shift is subtracted only for the reported volume used in the volume-based
        // properties below.
        double vEos = zPhase * R * T / P;
        double shift = MixtureShift(mixture.MoleFractionsArray);
        double vReported = vEos - shift;

        var p = PartialsAtEosVolume(T, vEos, mixture);
        double CvDep = CvDepartureAt(T, vEos, p);
        double Cv = CvIdealGas(T, mixture) + CvDep;
        // Cp − Cv = −T·(∂P/∂T)²/(∂P/∂v). This is positive wherever ∂P/∂v < 0, so on a mechanically
        // unstable root Cp can fall below Cv.
        double cpMinusCv = -T * p.DPdT * p.DPdT / p.DPdV;
        double Cp = Cv + cpMinusCv;
        double CpIg = CpIdealGas(T, mixture);

        double dVdT = -p.DPdT / p.DPdV; // (∂v/∂T) at constant P
        // μJT = (T·(∂v/∂T)_P − v)/Cp. The shift depends on composition and critical constants
        // only, never on T, so ∂v/∂T is the same for reported and EoS volumes. Only the trailing v
        // uses the reported value.
        double muJT = (T * dVdT - vReported) / Cp;
        // κT = −1/(v·∂P/∂v) is positive only where ∂P/∂v < 0.
        double kappaT = -1.0 / (vReported * p.DPdV); // 1/Pa, >0 stable
        double alphaP = -p.DPdT / (vReported * p.DPdV); // thermal expansivity
        // Sound speed c = v·√(−(Cp/Cv)·(∂P/∂v)/M). κS holds the quantity under the root, divided
        // by the mixture molecular weight.
        double kappaS = -(Cp / Cv) * p.DPdV / mixture.MolecularWeight;
        // A non-positive volume or κS gives NaN here rather than an exception. The public
        // SpeedOfSound wrapper then applies the EosBounds check to that value.
        double speedOfSound = vReported > 0 && kappaS > 0 ? vReported * Math.Sqrt(kappaS) : double.NaN;

        return new DerivedPhaseProperties(
            CpDeparture: Cp - CpIg,
            CvDeparture: CvDep,
            Cp: Cp,
            Cv: Cv,
            JouleThomson: muJT,
            SpeedOfSound: speedOfSound,
            IsothermalCompressibility: kappaT,
            ThermalExpansivity: alphaP,
            DPdT: p.DPdT,
            DPdV: p.DPdV,
            D2PdT2: p.D2PdT2,
            MolarVolume: vReported);
    }

    /// <summary>
    /// Central finite difference of <see cref="EnthalpyDeparture"/> in temperature at constant
    /// pressure, as a cross-check for the analytic <see cref="CpDeparture"/>.
    /// </summary>
    internal double CpDepartureFiniteDifference(double T, double P, Mixture mixture, Phase phase, double dT)
    {
        double hPlus = EnthalpyDeparture(T + dT, P, mixture, phase);
        double hMinus = EnthalpyDeparture(T - dT, P, mixture, phase);
        // The error scales with dT². A zero dT gives 0/0.
        return (hPlus - hMinus) / (2 * dT);
    }

    /// <summary>
    /// Central finite difference of the internal energy departure in temperature at constant
    /// reported volume.
    /// </summary>
    internal double CvDepartureFiniteDifference(double T, double vReported, Mixture mixture, double dT)
    {
        double depPlus = InternalEnergyDepartureAtVolume(T + dT, vReported, mixture);
        double depMinus = InternalEnergyDepartureAtVolume(T - dT, vReported, mixture);
        return (depPlus - depMinus) / (2 * dT);
    }

    /// <summary>
    /// Approximate central finite difference of the internal energy departure, derived from the
    /// enthalpy departure at constant pressure. <see cref="CvDepartureFiniteDifference"/> works at
    /// constant volume instead.
    /// </summary>
    internal double CvDepartureLegacyFiniteDifference(double T, double P, Mixture mixture, Phase phase, double dT)
    {
        double ZPlus = phase == Phase.Liquid ? Z(T + dT, P, mixture)[0] : Z(T + dT, P, mixture)[^1];
        double ZMinus = phase == Phase.Liquid ? Z(T - dT, P, mixture)[0] : Z(T - dT, P, mixture)[^1];

        double depHPlus = EnthalpyDeparture(T + dT, P, mixture, phase);
        double depHMinus = EnthalpyDeparture(T - dT, P, mixture, phase);

        // U = H − P·v, and P·v = R·T·Z, so the internal energy departure is the enthalpy departure
        // minus R·T·(Z − 1).
        double depUPlus = depHPlus - R * (T + dT) * (ZPlus - 1);
        double depUMinus = depHMinus - R * (T - dT) * (ZMinus - 1);

        return (depUPlus - depUMinus) / (2 * dT);
    }

    // ------------------------------------------------------------------
    // Shared P-v-T analytic partials engine. The caloric derivatives
    // above are built on PartialsAtEosVolume's analytic ∂P/∂T|V and ∂P/∂V|T.
    // ------------------------------------------------------------------

    /// <summary>
    /// The P-v-T derivatives of the cubic at one state on this model's mixing rule, together with the
    /// mixture parameters they were built from.
    /// </summary>
    private readonly struct PtvPartials
    {
        public PtvPartials(double dPdT, double dPdV, double d2PdT2, double bm, double d2Am, double am, double dAm, double db, double d2b)
        {
            DPdT = dPdT; DPdV = dPdV; D2PdT2 = d2PdT2; Bm = bm; D2Am = d2Am; Am = am; DAm = dAm; Db = db; D2b = d2b;
        }

        /// <summary>∂P/∂T at constant v (Pa/K).</summary>
        public double DPdT { get; }
        /// <summary>∂P/∂v at constant T.</summary>
        public double DPdV { get; }
        /// <summary>∂²P/∂T² at constant v (Pa/K²).</summary>
        public double D2PdT2 { get; }
        /// <summary>Mixing-rule covolume bₘ at this T.</summary>
        public double Bm { get; }
        /// <summary>Mixing-rule second temperature derivative d²aₘ/dT².</summary>
        public double D2Am { get; }
        /// <summary>Mixing rule aₘ.</summary>
        public double Am { get; }
        /// <summary>daₘ/dT.</summary>
        public double DAm { get; }
        /// <summary>dbₘ/dT — 0 unless the mixing rule has a temperature-dependent covolume.</summary>
        public double Db { get; }
        /// <summary>d²bₘ/dT² — 0 unless the mixing rule has a temperature-dependent covolume.</summary>
        public double D2b { get; }
    }

    /// <summary>
    /// Analytic ∂P/∂T|V, ∂P/∂V|T and ∂²P/∂T²|V of P(v,T) = R·T/(v−bₘ) − aₘ(T)/(v²+U·bₘ·v+W·bₘ²) at an
    /// EoS (untranslated) molar volume, including a temperature-dependent covolume when the mixing
    /// rule provides one.
    /// </summary>
    private PtvPartials PartialsAtEosVolume(double T, double vEos, Mixture mixture)
    {
        var z = mixture.MoleFractionsArray;
        var ai = ComponentA(T);
        var dAi = ComponentDaDT(T);
        var d2Ai = ComponentD2aDT2(T);
        var bi = ComponentB();

        double am = _mixingRule.Am(T, z, ai, bi, _kij);
        double dAmDT = _mixingRule.DAmDT(T, z, ai, bi, dAi, _kij);
        double d2AmDT2 = _mixingRule.D2AmDT2(T, z, ai, bi, dAi, d2Ai, _kij);
        double bm = _mixingRule.Bm(T, z, ai, bi);

        // The negated comparison also rejects a NaN volume. InternalEnergyDepartureAtVolume
        // returns NaN for the same condition instead of throwing.
        if (!(vEos > bm))
            throw new ArgumentOutOfRangeException(nameof(vEos), vEos, "Molar volume is not above bm; the cubic has no state there.");
        double u = _equation.U, w = _equation.W;
        double vm_b = vEos - bm;
        double paren = vEos * vEos + u * bm * vEos + w * bm * bm;
        if (!(paren > 0))
            throw new ArgumentOutOfRangeException(nameof(vEos), vEos, "The cubic attraction denominator is not positive at this volume.");

        // Covolume temperature dependence: zero pair when Bm does not depend on T.
        double dBmDT = 0.0;
        double d2BmDT2 = 0.0;
        if (_mixingRule is Mixing.WongSandlerMixing ws)
        {
            dBmDT = ws.DBmDT(T, z, ai, dAi, bi);
            d2BmDT2 = ws.D2BmDT2(T, z, ai, dAi, d2Ai, bi);
        }

        double dParenDv = 2 * vEos + u * bm; // ∂paren/∂v
        double paren2 = paren * paren;

        // ∂P/∂v at constant T
        double dPdV = -R * T / (vm_b * vm_b) + am * dParenDv / paren2;
        // ∂P/∂T at constant v with bₘ frozen
        double dPdT = R / vm_b - dAmDT / paren;
        // ∂²P/∂T² at constant v with bₘ frozen
        double d2PdT2 = -d2AmDT2 / paren;

        // Chain-rule terms through bₘ(T).
        if (dBmDT != 0.0 || d2BmDT2 != 0.0)
        {
            // paren depends on bₘ through U·bₘ·v + W·bₘ², so its bₘ-derivative is U·v + 2W·bₘ. The
            // 2·am·w term below is paren's second bₘ-derivative.
            double dParenDbm = u * vEos + 2 * w * bm; // ∂paren/∂bₘ
            double vm_b2 = vm_b * vm_b;
            double dBmDT2 = dBmDT * dBmDT;
            dPdT += R * T * dBmDT / vm_b2 + am * dParenDbm * dBmDT / paren2;
            d2PdT2 += 2 * R * dBmDT / vm_b2 + R * T * d2BmDT2 / vm_b2 +
                2 * R * T * dBmDT2 / (vm_b2 * vm_b) +
                2 * dAmDT * dParenDbm * dBmDT / paren2 +
                2 * am * w * dBmDT2 / paren2 +
                am * dParenDbm * d2BmDT2 / paren2 -
                2 * am * dParenDbm * dParenDbm * dBmDT2 / (paren2 * paren);
        }

        return new PtvPartials(dPdT, dPdV, d2PdT2, bm, d2AmDT2, am, dAmDT, dBmDT, d2BmDT2);
    }

    /// <summary>
    /// <see cref="PartialsAtEosVolume"/> at a reported (translated) molar volume: the constant shift
    /// is added back to obtain the EoS volume.
    /// </summary>
    private PtvPartials PartialsAtReportedVolume(double T, double vReported, Mixture mixture)
    {
        ValidateTemperature(T);
        ValidateConsistentWith(mixture);
        // Infinity or NaN is rejected before the shift is added, so it never reaches the partials.
        if (!double.IsFinite(vReported))
            throw new ArgumentOutOfRangeException(nameof(vReported), vReported, "Molar volume must be finite.");
        // The constant translation shift is added back, because P depends only on the EoS volume.
        double vEos = vReported + MixtureShift(mixture.MoleFractionsArray);
        return PartialsAtEosVolume(T, vEos, mixture);
    }

    private double CvDepartureAt(double T, double vEos, CubicEoS.PtvPartials p)
    {
        // Cv departure = T·d²aₘ/dT²·L/bₘ, L = ln[(2v+bₘ·U+bₘ·d)/(2v+bₘ·U−bₘ·d)]/d.
        double bm = p.Bm;
        double d2Am = p.D2Am;
        double u = _equation.U, d = _equation.SqrtDiscriminant;
        // d → 0: L tends to bₘ/(v+u·bₘ/2).
        double L;
        // As d → 0, ln((2v+bₘ(u+d))/(2v+bₘ(u−d)))/d tends to 2bₘ/(2v+u·bₘ). The threshold switches
        // to that limit so the log ratio is never divided by a vanishing d.
        if (d > 1e-14)
            L = Math.Log((2 * vEos + bm * (u + d)) / (2 * vEos + bm * (u - d))) / d;
        else
            L = bm / (vEos + 0.5 * u * bm);

        // Cv_dep = T·aₘ″·L/bₘ when the covolume does not depend on temperature.
        double cvDep = T * d2Am * L / bm;
        if (p.Db == 0.0 && p.D2b == 0.0)
            return cvDep;
        return cvDep + CoVolumeCvExtra(T, vEos, p.Am, p.DAm, bm, p.Db, p.D2b, d);
    }

    /// <summary>
    /// The extra Cv departure term for a temperature-dependent covolume. <c>v</c> is the EoS volume,
    /// never the reported one.
    /// </summary>
    private double CoVolumeCvExtra(double T, double v, double am, double dam, double bm, double db, double d2b, double d)
    {
        double U = _equation.U;
        double xL = 0.5 * (U + d), xM = 0.5 * (U - d);
        double dp = Math.Log((2 * v + bm * (U + d)) / (2 * v + bm * (U - d)));
        double D1 = v + xL * bm, D2 = v + xM * bm;
        double E1 = xL / D1 - xM / D2;
        double E2 = xM * xM / (D2 * D2) - xL * xL / (D1 * D1);
        double b2 = bm * bm;
        // dLdb and d2Ldb2 are the first and second derivatives of dp/bₘ with respect to bₘ. The
        // derivative of dp with respect to bₘ is xL/D1 − xM/D2 = E1, and the derivative of E1 is
        // E2.
        double dLdb = E1 / bm - dp / b2;
        double d2Ldb2 = E2 / bm - 2.0 * E1 / b2 + 2.0 * dp / (b2 * bm);
        double I = db * dLdb;
        double J = d2b * dLdb + db * db * d2Ldb2;
        double vm = v - bm;
        return (T / d) * (2 * dam * I + am * J) - 2 * R * T * db / vm - R * T * T * d2b / vm -
            R * T * T * db * db / (vm * vm);
    }
}
