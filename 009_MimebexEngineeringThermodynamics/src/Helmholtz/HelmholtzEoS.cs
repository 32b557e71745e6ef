using System;
using System.Collections.Generic;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Helmholtz;

/// <summary>
/// A phase model on a residual Helmholtz energy α(T, ρ, x) = aʳ/RT: the pressure
/// P = ρRT(1 + ρ∂α/∂ρ), the density roots at (T, P), and the fugacity coefficients, departures
/// and derivative properties that follow from α. The ideal-gas part comes from the model when it
/// carries one (<see cref="IIdealGasModel"/>), otherwise from the components' Cp correlations.
/// </summary>
/// <remarks>
/// At (T, P) the vapour root is searched upward from the ideal-gas density and the liquid root
/// downward from twice the model's reducing density; a root is kept only on a mechanically stable
/// branch (∂P/∂ρ &gt; 0). Where one branch has no root the other root serves both phases, and where
/// neither has one a <see cref="NoDensityRootException"/> is thrown.
/// </remarks>
public sealed class HelmholtzEoS : IPhaseModel
{
    /// <summary>The liquid search starts at this multiple of the reducing density.</summary>
    private const double LiquidStart = 2.0;

    /// <summary>Growth of the density while the liquid search looks for a point above the pressure.</summary>
    private const double LiquidGrowth = 1.2;

    private const int VapourIterations = 200;

    /// <summary>The liquid search stalls when it has not converged within this many steps.</summary>
    private const int LiquidIterations = 60;

    /// <summary>The further steps a liquid-recovery scope allows a stalled liquid search.</summary>
    private const int RecoveryIterations = 400;

    private const double RelativeDensityTolerance = 1e-13;

    private readonly IResidualHelmholtzModel _model;
    private readonly Component[] _components;

    [ThreadStatic] private static RootCache? t_cache;

    public HelmholtzEoS(IResidualHelmholtzModel model, IReadOnlyList<Component> components)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(components);
        if (components.Count != model.ComponentCount)
            throw new ArgumentException(
                $"The model carries {model.ComponentCount} components and {components.Count} were given.",
                nameof(components));
        _model = model;
        // The list is copied, so later changes to the caller's list do not reach this model.
        _components = [.. components];
    }

    /// <summary>The residual Helmholtz model.</summary>
    public IResidualHelmholtzModel Model => _model;

    /// <summary>The components, in the model's order.</summary>
    public IReadOnlyList<Component> Components => _components;

    public int N => _components.Length;

    private double R => _model.GasConstant;

    /// <summary>The state of <paramref name="mixture"/> at (T, P) on the given root.</summary>
    public State StateAt(double T, double P, Mixture mixture, Phase phase)
    {
        ArgumentNullException.ThrowIfNull(mixture);
        if (mixture.N != N)
            throw new ArgumentException($"The mixture has {mixture.N} components and the model {N}.", nameof(mixture));
        return new State(this, mixture, T, P, phase);
    }

    // --- Density roots --------------------------------------------------------------------------

    /// <summary>The vapour and liquid molar densities (mol/m³) at (T, P); equal when there is one root.</summary>
    public (double Vapour, double Liquid) DensityRoots(double T, double P, ReadOnlySpan<double> x)
    {
        var roots = DensityRootsWithFlags(T, P, x);
        return (roots.Vapour, roots.Liquid);
    }

    /// <summary>The vapour and liquid molar densities with whether each was found on its own branch.</summary>
    /// <exception cref="NoDensityRootException">Neither branch has a root.</exception>
    public DensityRootPair DensityRootsWithFlags(double T, double P, ReadOnlySpan<double> x)
    {
        Validate(T, P, x);
        var scope = LiquidRecoveryScope.For(this);
        bool recover = scope?.Recover ?? false;

        var cache = t_cache;
        if (cache is not null && cache.Matches(this, T, P, x, recover))
        {
            if (cache.Stalled) scope?.ReportMissed();
            return cache.Roots;
        }

        double vapour = VapourRoot(T, P, x);
        double liquid = LiquidRoot(T, P, x, recover, out bool stalled);
        if (stalled && !recover) scope?.ReportMissed();

        bool vapourFound = double.IsFinite(vapour);
        bool liquidFound = double.IsFinite(liquid);
        if (!vapourFound && !liquidFound)
            throw new NoDensityRootException(T, P,
                $"No density root at T = {T} K and P = {P} Pa on either the vapour or the liquid branch.");

        var roots = new DensityRootPair(
            vapourFound ? vapour : liquid,
            liquidFound ? liquid : vapour,
            vapourFound,
            liquidFound);
        t_cache = new RootCache(this, T, P, x.ToArray(), recover, stalled, roots);
        return roots;
    }

    /// <summary>The molar density (mol/m³) of the given root.</summary>
    public double Density(double T, double P, ReadOnlySpan<double> x, Phase phase)
    {
        var roots = DensityRootsWithFlags(T, P, x);
        return phase == Phase.Liquid ? roots.Liquid : roots.Vapour;
    }

    private (double P, double DPdRho) Pressure(double T, double rho, ReadOnlySpan<double> x)
    {
        var r = _model.Evaluate(T, rho, x);
        double RT = R * T;
        return (rho * RT * (1.0 + r.RhoAlphaRho), RT * (1.0 + 2.0 * r.RhoAlphaRho + r.Rho2AlphaRhoRho));
    }

    /// <summary>
    /// Newton upward from the ideal-gas density, kept inside the bracket it builds. Passing into
    /// the unstable region (∂P/∂ρ ≤ 0) still below the pressure means the vapour branch never
    /// reaches it: NaN.
    /// </summary>
    private double VapourRoot(double T, double P, ReadOnlySpan<double> x)
    {
        double rho = P / (R * T);
        double lo = 0.0, hi = double.PositiveInfinity;
        for (int iteration = 0; iteration < VapourIterations; iteration++)
        {
            var (p, dp) = Pressure(T, rho, x);
            if (!double.IsFinite(p) || !double.IsFinite(dp))
            {
                // Past the model's density range: the root lies below.
                hi = rho;
                rho = 0.5 * (lo + hi);
                continue;
            }

            double f = p - P;
            if (f == 0.0) return dp > 0.0 ? rho : double.NaN;
            if (f < 0.0)
            {
                if (!(dp > 0.0)) return double.NaN;
                lo = rho;
            }
            else
            {
                hi = rho;
            }

            double next = dp > 0.0 ? rho - f / dp : double.NaN;
            if (!(next > lo && next < hi))
                next = double.IsPositiveInfinity(hi) ? 2.0 * rho : 0.5 * (lo + hi);
            if (Math.Abs(next - rho) <= RelativeDensityTolerance * rho)
                return Pressure(T, next, x).DPdRho > 0.0 ? next : double.NaN;
            rho = next;
        }
        return double.NaN;
    }

    /// <summary>
    /// Marches up from twice the reducing density to a stable point above the pressure, then
    /// Newton downward inside the bracket. Reaching the unstable region still above the pressure
    /// means the liquid branch never comes down to it: NaN. A search that has not converged within
    /// its step budget has stalled; a recovery scope lets it run on.
    /// </summary>
    private double LiquidRoot(double T, double P, ReadOnlySpan<double> x, bool recover, out bool stalled)
    {
        stalled = false;
        double reducing = _model.ReducingDensity(x);
        if (!(reducing > 0.0) || !double.IsFinite(reducing)) return double.NaN;

        double rho = LiquidStart * reducing;
        double lo = double.NaN, hi = double.NaN, lastFinite = 0.0;
        for (int step = 0; step < 200 && double.IsNaN(hi); step++)
        {
            var (p, dp) = Pressure(T, rho, x);
            if (!double.IsFinite(p) || !double.IsFinite(dp))
            {
                // Past the model's density range (a packing limit): close in on it from below.
                rho = 0.5 * (lastFinite + rho);
                continue;
            }
            lastFinite = rho;
            if (p > P && dp > 0.0) hi = rho;
            else
            {
                if (p < P) lo = rho;
                rho *= LiquidGrowth;
            }
        }
        if (double.IsNaN(hi)) return double.NaN;

        rho = hi;
        int budget = LiquidIterations + (recover ? RecoveryIterations : 0);
        for (int iteration = 0; iteration < budget; iteration++)
        {
            var (p, dp) = Pressure(T, rho, x);
            double f = p - P;
            if (!double.IsFinite(f) || !double.IsFinite(dp)) return double.NaN;
            if (f == 0.0) return dp > 0.0 ? rho : double.NaN;
            if (f > 0.0)
            {
                // Above the pressure yet unstable: the liquid branch ends before the pressure.
                if (!(dp > 0.0) && double.IsNaN(lo)) return double.NaN;
                hi = rho;
            }
            else
            {
                lo = rho;
            }

            double next = dp > 0.0 ? rho - f / dp : double.NaN;
            double floor = double.IsNaN(lo) ? 0.0 : lo;
            if (!(next > floor && next < hi))
                next = double.IsNaN(lo) ? 0.5 * rho : 0.5 * (lo + hi);
            if (Math.Abs(next - rho) <= RelativeDensityTolerance * rho)
                return Pressure(T, next, x).DPdRho > 0.0 ? next : double.NaN;
            rho = next;
        }

        stalled = true;
        return double.NaN;
    }

    // --- Phase properties -------------------------------------------------------------------------

    /// <summary>
    /// ln φᵢ on the given root: α + ρ∂α/∂ρ + ∂α/∂xᵢ − Σₖ xₖ ∂α/∂xₖ − ln Z, the composition
    /// derivatives taken at constant T and ρ with every xₖ independent.
    /// </summary>
    public void LnFugacityCoefficients(double T, double P, ReadOnlySpan<double> x, Phase phase, Span<double> lnPhi)
    {
        int n = N;
        if (lnPhi.Length < n) throw new ArgumentException($"ln φ must be at least {n} long.", nameof(lnPhi));
        double rho = Density(T, P, x, phase);
        var r = _model.Evaluate(T, rho, x);
        double lnZ = Math.Log(1.0 + r.RhoAlphaRho);

        Span<double> dAlphaDx = n <= 64 ? stackalloc double[n] : new double[n];
        dAlphaDx.Clear();
        _model.CompositionDerivatives(T, rho, x, dAlphaDx);
        double weighted = 0.0;
        for (int k = 0; k < n; k++)
            if (x[k] != 0.0) weighted += x[k] * dAlphaDx[k];

        for (int i = 0; i < n; i++)
            lnPhi[i] = r.Alpha + r.RhoAlphaRho + dAlphaDx[i] - weighted - lnZ;
    }

    /// <summary>
    /// The phase-identification parameter Π = 2 − ρ[(∂²P/∂ρ∂T)/(∂P/∂T) − (∂²P/∂ρ²)/(∂P/∂ρ)]
    /// (Venkatarathnam and Oellrich, 2011) on the given root: above 1 liquid-like, below 1
    /// vapour-like. The second density derivatives are central differences of the analytic first ones.
    /// </summary>
    public double PhaseIdentification(double T, double P, ReadOnlySpan<double> x, Phase phase)
    {
        double rho = Density(T, P, x, phase);
        double h = 1e-5 * rho;
        var mid = Partials(T, rho, x);
        var up = Partials(T, rho + h, x);
        var down = Partials(T, rho - h, x);
        double d2PdRho2 = (up.DPdRho - down.DPdRho) / (2.0 * h);
        double d2PdRhodT = (up.DPdT - down.DPdT) / (2.0 * h);
        return 2.0 - rho * (d2PdRhodT / mid.DPdT - d2PdRho2 / mid.DPdRho);
    }

    /// <summary>∂P/∂ρ at constant T and ∂P/∂T at constant ρ.</summary>
    private (double DPdRho, double DPdT) Partials(double T, double rho, ReadOnlySpan<double> x)
    {
        var r = _model.Evaluate(T, rho, x);
        return (R * T * (1.0 + 2.0 * r.RhoAlphaRho + r.Rho2AlphaRhoRho),
                rho * R * (1.0 + r.RhoAlphaRho + r.RhoTAlphaRhoT));
    }

    /// <summary>The molar ideal-gas heat capacity at T, in J/(mol·K).</summary>
    public double IdealGasHeatCapacity(double T, ReadOnlySpan<double> x)
    {
        if (_model is IIdealGasModel idealGas) return idealGas.IdealGasHeatCapacity(T, x);
        double cp = 0.0;
        for (int i = 0; i < x.Length; i++)
            if (x[i] != 0.0) cp += x[i] * _components[i].CpIdealGas(T);
        return cp;
    }

    /// <summary>Opens a scope in which a stalled liquid-root search on this model is either let
    /// run on (<paramref name="recover"/>) or, when not, recorded in
    /// <see cref="LiquidRecoveryScope.MissedStalledLiquid"/>. Dispose closes it.</summary>
    public LiquidRecoveryScope BeginLiquidRecoveryScope(bool recover) => new(this, recover);

    double IPhaseModel.Z(double T, double P, Mixture mixture, Phase phase)
    {
        var x = Composition(mixture);
        return P / (Density(T, P, x, phase) * R * T);
    }

    double IPhaseModel.MolarVolume(double T, double P, Mixture mixture, Phase phase)
        => 1.0 / Density(T, P, Composition(mixture), phase);

    double[] IPhaseModel.FugacityCoefficient(double T, double P, Mixture mixture, Phase phase)
    {
        var lnPhi = new double[N];
        LnFugacityCoefficients(T, P, Composition(mixture), phase, lnPhi);
        for (int i = 0; i < lnPhi.Length; i++) lnPhi[i] = Math.Exp(lnPhi[i]);
        return lnPhi;
    }

    /// <summary>h − h⁰ = RT(ρ∂α/∂ρ − T∂α/∂T).</summary>
    double IPhaseModel.EnthalpyDeparture(double T, double P, Mixture mixture, Phase phase)
    {
        var x = Composition(mixture);
        var r = _model.Evaluate(T, Density(T, P, x, phase), x);
        return R * T * (r.RhoAlphaRho - r.TAlphaT);
    }

    /// <summary>s − s⁰(T, P) = R(−T∂α/∂T − α + ln Z).</summary>
    double IPhaseModel.EntropyDeparture(double T, double P, Mixture mixture, Phase phase)
    {
        var x = Composition(mixture);
        var r = _model.Evaluate(T, Density(T, P, x, phase), x);
        return R * (-r.TAlphaT - r.Alpha + Math.Log(1.0 + r.RhoAlphaRho));
    }

    double IPhaseModel.EnthalpyIdealGas(double T, Mixture mixture)
        => _model is IIdealGasModel idealGas
            ? idealGas.IdealGasEnthalpy(T, mixture.MoleFractions)
            : MixtureProperties.EnthalpyIdealGas(mixture, T);

    /// <summary>The model's ideal-gas entropy carries no mixing or pressure term, so both are added
    /// here as <see cref="MixtureProperties.EntropyIdealGas"/> adds them.</summary>
    double IPhaseModel.EntropyIdealGas(double T, double P, Mixture mixture)
    {
        if (_model is not IIdealGasModel idealGas) return MixtureProperties.EntropyIdealGas(mixture, T, P);
        var x = mixture.MoleFractions;
        double s = idealGas.IdealGasEntropy(T, x), composition = 0.0;
        for (int i = 0; i < x.Length; i++)
            if (x[i] > 0.0) composition += x[i] * Math.Log(x[i]);
        return s - R * composition - R * Math.Log(P / MixtureProperties.ReferencePressure);
    }

    DerivedPhaseProperties IPhaseModel.EvaluateDerived(double T, double P, Mixture mixture, Phase phase)
    {
        var x = Composition(mixture);
        double rho = Density(T, P, x, phase);
        var r = _model.Evaluate(T, rho, x);
        double v = 1.0 / rho;

        double dPdRho = R * T * (1.0 + 2.0 * r.RhoAlphaRho + r.Rho2AlphaRhoRho);
        double dPdT = rho * R * (1.0 + r.RhoAlphaRho + r.RhoTAlphaRhoT);
        double dPdV = -rho * rho * dPdRho;
        // ∂²P/∂T² at constant ρ needs a third derivative of α, so it is a central difference of
        // the analytic ∂P/∂T.
        double dT = 1e-4 * T;
        double d2PdT2 = (Partials(T + dT, rho, x).DPdT - Partials(T - dT, rho, x).DPdT) / (2.0 * dT);

        // Cvʳ/R = −2T∂α/∂T − T²∂²α/∂T²; Cp − Cv = −T(∂P/∂T)²/(∂P/∂v).
        double cvDeparture = -R * (2.0 * r.TAlphaT + r.T2AlphaTT);
        double cpIdeal = IdealGasHeatCapacity(T, x);
        double cv = cpIdeal - R + cvDeparture;
        double cp = cv - T * dPdT * dPdT / dPdV;

        double dVdT = -dPdT / dPdV;
        double kappaS = -(cp / cv) * dPdV / mixture.MolecularWeight;

        return new DerivedPhaseProperties(
            CpDeparture: cp - cpIdeal,
            CvDeparture: cvDeparture,
            Cp: cp,
            Cv: cv,
            JouleThomson: (T * dVdT - v) / cp,
            SpeedOfSound: kappaS > 0.0 ? v * Math.Sqrt(kappaS) : double.NaN,
            IsothermalCompressibility: -1.0 / (v * dPdV),
            ThermalExpansivity: -dPdT / (v * dPdV),
            DPdT: dPdT,
            DPdV: dPdV,
            D2PdT2: d2PdT2,
            MolarVolume: v);
    }

    private double[] Composition(Mixture mixture)
    {
        ArgumentNullException.ThrowIfNull(mixture);
        if (mixture.N != N)
            throw new ArgumentException($"The mixture has {mixture.N} components and the model {N}.", nameof(mixture));
        return mixture.MoleFractionsArray;
    }

    private void Validate(double T, double P, ReadOnlySpan<double> x)
    {
        if (!(T > 0.0) || !double.IsFinite(T))
            throw new ArgumentOutOfRangeException(nameof(T), T, "Temperature must be positive and finite.");
        if (!(P > 0.0) || !double.IsFinite(P))
            throw new ArgumentOutOfRangeException(nameof(P), P, "Pressure must be positive and finite.");
        if (x.Length != N)
            throw new ArgumentException($"{x.Length} mole fractions for {N} components.", nameof(x));
    }

    /// <summary>The last roots found on this thread, so the several reads one flash step makes at
    /// one (T, P, x) solve the density once.</summary>
    private sealed record RootCache(
        HelmholtzEoS Owner, double T, double P, double[] X, bool Recover, bool Stalled, DensityRootPair Roots)
    {
        public bool Matches(HelmholtzEoS owner, double t, double p, ReadOnlySpan<double> x, bool recover) =>
            ReferenceEquals(owner, Owner) && t == T && p == P && recover == Recover && x.SequenceEqual(X);
    }

    /// <summary>
    /// The vapour and liquid molar densities at one (T, P, x). A branch without a root of its own
    /// (<see cref="VapourFound"/> or <see cref="LiquidFound"/> false) reads the other branch's root.
    /// </summary>
    public readonly record struct DensityRootPair(double Vapour, double Liquid, bool VapourFound, bool LiquidFound)
    {
        /// <summary>Whether the two roots are one, within a relative <paramref name="tolerance"/>.</summary>
        public bool IsSingleRoot(double tolerance) =>
            Math.Abs(Liquid - Vapour) <= tolerance * Math.Max(Math.Abs(Liquid), Math.Abs(Vapour));
    }

    /// <summary>
    /// A scope on one thread and one model, opened by <see cref="BeginLiquidRecoveryScope"/>. With
    /// recovery off, a liquid-root search that stalls falls back to the vapour root and sets
    /// <see cref="MissedStalledLiquid"/>; with recovery on it is run to convergence. Scopes nest, and
    /// disposing one restores the one it opened inside.
    /// </summary>
    public sealed class LiquidRecoveryScope : IDisposable
    {
        [ThreadStatic] private static LiquidRecoveryScope? t_current;

        private readonly HelmholtzEoS _owner;
        private readonly LiquidRecoveryScope? _outer;
        private bool _disposed;

        internal LiquidRecoveryScope(HelmholtzEoS owner, bool recover)
        {
            _owner = owner;
            Recover = recover;
            _outer = t_current;
            t_current = this;
        }

        /// <summary>Whether stalled liquid searches are let run on in this scope.</summary>
        public bool Recover { get; }

        /// <summary>Whether a liquid search stalled in this scope and was not recovered.</summary>
        public bool MissedStalledLiquid { get; private set; }

        internal void ReportMissed() => MissedStalledLiquid = true;

        /// <summary>The innermost open scope of <paramref name="owner"/> on this thread, if any.</summary>
        internal static LiquidRecoveryScope? For(HelmholtzEoS owner)
        {
            for (var scope = t_current; scope is not null; scope = scope._outer)
                if (ReferenceEquals(scope._owner, owner)) return scope;
            return null;
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            if (ReferenceEquals(t_current, this)) t_current = _outer;
        }
    }
}
