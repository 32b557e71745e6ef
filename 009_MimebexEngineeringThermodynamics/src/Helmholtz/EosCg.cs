using System.Diagnostics;
using System.Reflection;
using System.Text.Json;

namespace Mimebex.Engineering.Thermodynamics.Helmholtz;

/// <summary>
/// The Gernert-Span multiparameter mixture model: the exact mixing rule that <see cref="Gerg2008"/>
/// approximates.
/// </summary>
/// <remarks>
/// Gernert &amp; Span 2016 give the residual Helmholtz energy of a mixture as its departure from
/// composition-weighted ideal mixing of the pure-fluid multiparameter equations,
/// <para><c>a_r(δ,τ,x) = Σᵢ xᵢ·a°ᵢ(δ,τ) + Σ_{i&lt;j} xᵢxⱼ·F·Σ_k n_k·δ^(d_k)·τ^(t_k)·exp(−δ^(l_k))</c>.</para>
/// <para>Each pure fluid's function is that fluid's own single-component equation (the exact pure
/// model, also used for the mixture's pure limits); each departure is the state-free, empirical
/// multiparameter expression of Table 6.2, <c>F·n·δ^d·τ^t·exp(−δˡ)</c>, on the Kunz-Wagner reducing
/// state.</para>
/// </remarks>
public sealed class EosCg : IResidualHelmholtzModel, IIdealGasModel
{
    // Components and binaries as npmixmodels lists them: the components in its pure-fluid library,
    // the binaries in mixparams.yaml (F = 1 throughout that file, so the form factor needn't be carried).
    private const string ResourceName = "Mimebex.Engineering.Thermodynamics.Helmholtz.Data.eoscg.json";

    private readonly Pure[] _pures;
    private readonly Departure[] _departures;
    private readonly KunzWagnerReducing _reducing;

    public EosCg(IReadOnlyList<Models.Component> components)
    {
        ArgumentNullException.ThrowIfNull(components);
        var data = Data.Value;
        int n = components.Count;

        _pures = new Pure[n];
        var names = new string[n];
        for (int i = 0; i < n; i++)
        {
            // Resolve the requested name (so an alias such as "R134a" finds "Refrigerant134a"),
            // then take the model's own component data.
            names[i] = Models.ComponentDatabase.TryGet(components[i].Name, out var resolved) ? resolved.Name : components[i].Name;
            // The lookup uses the resolved name, but the exception reports the name as requested.
            var c = data.Components.FirstOrDefault(c => c.Name == names[i])
                    ?? throw new ComponentNotInModelException(components[i].Name, "EOS-CG", ComponentNames);

            // Names are compared after alias resolution, so an alias and its canonical name
            // together are rejected as a duplicate.
            if (Array.IndexOf(names, names[i], 0, i) >= 0)
                throw new ArgumentException($"{names[i]} appears twice; EOS-CG takes each component once.", nameof(components));

            _pures[i] = new Pure(c);
        }

        // A single component keeps its own gas constant (the mixture's constant then *is* that of
        // its pure limit); a mixture takes the model's.
        GasConstant = n == 1 ? _pures[0].GasConstant : data.MixtureGasConstant;

        // One departure per present pair, reordered where necessary so it multiplies xᵢxⱼ with its
        // first name as i; beta inverts when the names swap (npmixmodels reduce_mixmodel).
        var binaries = new List<(int I, int J, double BetaV, double GammaV, double BetaT, double GammaT)>();
        var departures = new List<Departure>();
        for (int i = 0; i < n; i++)
        {
            for (int j = i + 1; j < n; j++)
            {
                string first = names[i], second = names[j];
                // Single throws unless exactly one binary row, in either order, exists for every
                // pair requested.
                var pair = data.Binaries.Single(x => (x.First == first && x.Second == second) || (x.First == second && x.Second == first));
                // Only beta inverts on a swap; gamma keeps its value. For example, BetaT = 1.25
                // stored as (B, A) becomes 0.8 for (A, B).
                bool alreadyOrdered = pair.First == first;
                binaries.Add((i, j,
                    alreadyOrdered ? pair.BetaV : 1 / pair.BetaV, pair.GammaV,
                    alreadyOrdered ? pair.BetaT : 1 / pair.BetaT, pair.GammaT));

                // A departure table is optional. A pair without one still enters through the
                // reducing functions.
                var table = data.Departures.SingleOrDefault(x => (x.First == first && x.Second == second) || (x.First == second && x.Second == first));
                if (table != null)
                    departures.Add(new Departure(i, j, table.F, table.Compiled()));
            }
        }
        // Only pairs with a departure table are kept, so this array can be shorter than the number
        // of pairs.
        _departures = [.. departures];

        _reducing = new KunzWagnerReducing(
            [.. _pures.Select(p => p.ReducingTemperature)],
            [.. _pures.Select(p => p.ReducingDensity)],
            binaries);
    }

    /// <summary>The pure components this model contains, with the canonical names of <see cref="ComponentNames"/>.</summary>
    public static IReadOnlyList<string> ComponentNames
        => [.. Data.Value.Components.Select(c => c.Name)];

    /// <summary>
    /// <paramref name="names"/> resolved to the model's canonical component data, for the models
    /// that aggregate these mixtures.
    /// </summary>
    /// <remarks>
    /// The pure-fluid limits are <em>this component's</em> multiparameter equations, so the
    /// molecular weight that belongs with those pure models travels with the component rather
    /// than with the calling model.
    /// </remarks>
    public static Models.Component[] Components(IReadOnlyList<string> names)
    {
        ArgumentNullException.ThrowIfNull(names);
        var data = Data.Value;
        return [.. names.Select(name =>
        {
            var resolved = Models.ComponentDatabase.TryGet(name, out var c) ? c : default;
            var component = resolved with { };
            // An unresolved name keeps no canonical name, finds no entry here and throws with the
            // name as given.
            var pure = data.Components.FirstOrDefault(c => c.Name == component.Name)
                       ?? throw new ComponentNotInModelException(name, "EOS-CG", ComponentNames);
            // The molecular weight the multiparameter model assumed when it fit its constants, so
            // the ideal-gas terms and the density are theirs.
            component = component with { Mw = pure.MolarMass };
            return component;
        })];
    }

    /// <summary>Whether <paramref name="component"/> is one of this model's pure fluids.</summary>
    /// <remarks>
    /// Resolved the way the model itself does, so an alias such as "R134a" counts.
    /// </remarks>
    public static bool Covers(Models.Component component)
    {
        var name = Models.ComponentDatabase.TryGet(component.Name, out var resolved) ? resolved.Name : component.Name;
        return Data.Value.Components.Any(c => c.Name == name);
    }

    public int ComponentCount => _pures.Length;

    public double GasConstant { get; }

    public ResidualHelmholtz Evaluate(double T, double rho, ReadOnlySpan<double> x)
    {
        // The empty span requests no composition derivatives, which lets Sum skip absent
        // components and pairs.
        var sum = Sum(T, rho, x, _reducing.At(x), []);

        // From the reduced helmholtz_free_energy derivatives:
        // (dδ, dδδ, dτ, dττ) ← (ar, δ·dar/dδ, τ·dar/dτ, δ²·d²ar/dδ², τ²·d²ar/dτ², δτ·d²ar/dδdτ).
        return new ResidualHelmholtz(sum.A, sum.DeltaA, sum.Delta2A,
            -sum.TauA, sum.Tau2A + 2 * sum.TauA, -sum.DeltaTauA);
    }

    public void CompositionDerivatives(double T, double rho, ReadOnlySpan<double> x, Span<double> dAlphaDx)
    {
        var reducing = _reducing.At(x);
        // Sum assigns each pure term into dAlphaDx rather than adding to it, so the span needn't
        // be cleared first. It must hold at least ComponentCount entries.
        var sum = Sum(T, rho, x, reducing, dAlphaDx);

        // dar/dxₖ through Tr and Vr; the reducing functions carry no empirical constants, so it
        // holds for the whole model. reduce_polymix_departure's dar_dxi.
        for (int k = 0; k < x.Length; k++)
            dAlphaDx[k] += sum.DeltaA * reducing.DVr[k] / reducing.Vr + sum.TauA * reducing.DTr[k] / reducing.Tr;
    }

    public double ReducingDensity(ReadOnlySpan<double> x)
    {
        // The reducing density is the reciprocal of the mixture's reducing volume.
        return 1 / _reducing.At(x).Vr;
    }

    // The ideal-gas functions are composition-weighted; reduce_polymix ideal_gas.

    public double IdealGasHeatCapacity(double T, ReadOnlySpan<double> x)
    {
        double cp = 1;
        for (int i = 0; i < x.Length; i++)
            if (x[i] != 0)
                cp -= x[i] * _pures[i].IdealGas(T).Cv;
        // cp/R starts at 1 because cp − cv = R for an ideal gas. Each present fluid's Cv part is
        // weighted by its fraction.
        return GasConstant * cp;
    }

    /// <summary>
    /// Both ideal-gas differences are referenced to 298.15 K, so each is zero there.
    /// </summary>
    public double IdealGasEnthalpy(double T, ReadOnlySpan<double> x) => Enthalpy(T, x) - Enthalpy(298.15, x);

    public double IdealGasEntropy(double T, ReadOnlySpan<double> x) => Entropy(T, x) - Entropy(298.15, x);

    private double Enthalpy(double T, ReadOnlySpan<double> x)
    {
        double h = 1;
        for (int i = 0; i < x.Length; i++)
            if (x[i] != 0)
                h += x[i] * _pures[i].IdealGas(T).Hr;
        // h = R·T·(1 + Σ xᵢ·Hr), with zero fractions contributing nothing.
        return GasConstant * T * h;
    }

    private double Entropy(double T, ReadOnlySpan<double> x)
    {
        double s = Math.Log(T);
        for (int i = 0; i < x.Length; i++)
        {
            if (x[i] != 0)
            {
                var (ar, hr, cv) = _pures[i].IdealGas(T);
                // Each fluid adds xᵢ·(hr − ar) on top of ln T.
                s += x[i] * (hr - ar);
            }
        }
        return GasConstant * s;
    }

    /// <summary>The reduced mixture ar/R and its δ and τ derivatives, including any composition derivatives requested.</summary>
    private ReducedDerivatives Sum(double T, double rho, ReadOnlySpan<double> x, KunzWagnerReducing.Values reducing, Span<double> dAlphaDx)
    {
        // For example, rho = 10 with Vr = 0.1 gives δ = 1, and Tr = 300 K at T = 600 K gives τ =
        // 0.5.
        double delta = rho * reducing.Vr;
        double tau = reducing.Tr / T;
        // The logarithms are taken once and shared by every term. rho = 0 makes lnDelta −∞.
        double lnDelta = Math.Log(delta), lnTau = Math.Log(tau);
        bool wantComposition = !dAlphaDx.IsEmpty;

        var sum = new ReducedDerivatives();

        // Σᵢ xᵢ·a°ᵢ — each fluid's own original equation.
        for (int i = 0; i < _pures.Length; i++)
        {
            // A zero mole fraction is skipped only when no composition derivatives are wanted,
            // because ∂ar/∂xᵢ still needs that fluid's aᵢ at xᵢ = 0.
            if (x[i] == 0 && !wantComposition)
                continue;

            // Every pure equation is evaluated at the mixture's δ and τ, not at its own reducing
            // state.
            var pure = _pures[i].Residual.Evaluate(delta, tau, lnDelta, lnTau);
            sum = sum.Add(pure, x[i]);
            if (wantComposition)
                dAlphaDx[i] = pure.A;
        }

        // Σ_{i<j} xᵢxⱼF·Σ_k …; dar/dxₖ gains x_other·F·a, with a from this pair's own sum rather
        // than the total.
        foreach (var departure in _departures)
        {
            double weightI = x[departure.I], weightJ = x[departure.J];
            // When either fraction is zero, xᵢxⱼ is zero, but ∂(xᵢxⱼ)/∂xᵢ = xⱼ is not, so the term
            // is still evaluated for composition derivatives.
            if ((weightI == 0 || weightJ == 0) && !wantComposition)
                continue;

            var term = departure.Terms.Evaluate(delta, tau, lnDelta, lnTau);
            sum = sum.Add(term, weightI * weightJ * departure.F);
            if (wantComposition)
            {
                dAlphaDx[departure.I] += weightJ * departure.F * term.A;
                dAlphaDx[departure.J] += weightI * departure.F * term.A;
            }
        }

        return sum;
    }

    private static EosCgData Load()
    {
        using var stream = typeof(EosCg).Assembly.GetManifestResourceStream(ResourceName)
            ?? throw new UnreachableException($"Embedded resource {ResourceName} is missing.");
        return JsonSerializer.Deserialize<EosCgData>(stream, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
               ?? throw new UnreachableException($"Embedded resource {ResourceName} is empty.");
    }

    /// <summary>
    /// Lazy built from a factory alone loads and parses the resource once, on first use, even
    /// across threads.
    /// </summary>
    private static readonly Lazy<EosCgData> Data = new(Load);

    /// <summary>A pure fluid's multiparameter equation.</summary>
    /// <remarks>
    /// The reducing temperature and density here are the multiparameter model's own.
    /// </remarks>
    private sealed class Pure(EosCgComponent data)
    {
        private readonly IdealGasTerms _idealGas = new(data.IdealGas.LogTau, data.IdealGas.PlanckEinstein, data.IdealGas.Power);

        public double GasConstant { get; } = data.GasConstant;
        public double ReducingTemperature { get; } = data.ReducingTemperature;
        public double ReducingDensity { get; } = data.ReducingDensity;
        public MultiparameterTerms Residual { get; } = data.Residual.Compiled();

        /// <summary>The composition-weightable ideal-gas part (<c>pure_a0_contribution</c>).</summary>
        public (double Ar, double Hr, double Cv) IdealGas(double T) => _idealGas.Evaluate(ReducingTemperature / T);
    }

    /// <summary>A departure function F·n·δ^d·τ^t·exp(−δˡ) on this pair's reducing state.</summary>
    private sealed record Departure(int I, int J, double F, MultiparameterTerms Terms);

    // ----- the embedded model, i.e. eoscg.json -----

    private sealed record EosCgData(
        double MixtureGasConstant,     // xTx_polymix.json's Ru
        EosCgComponent[] Components,
        EosCgBinary[] Binaries,
        EosCgDeparture[] Departures);

    private sealed record EosCgComponent(
        string Name,
        double GasConstant,
        double MolarMass,
        double ReducingTemperature,    // of the multiparameter model; metric
        double ReducingDensity,
        EosCgTerms Residual,
        EosCgIdealGas IdealGas);

    private record EosCgTerms(
        double[][] Exponential,        // terms_exp_new.yaml: n·δ^d·τ^t
        double[][] Gaussian,           // terms_gauss_new.yaml: n·δ^d·τ^t·exp(−η(δ−ε)²−β(τ−γ)²)
        double[][] Gerg,               // MultiFluidApproximation/term.py: n·δ^d·τ^t·exp(−α(δ−ε)²−β(δ−γ))
        double[][] NonAnalytic)        // MultiFluidApproximation/term.py: n·Δᵇ·δΨ, Ψ = exp(−C(δ−1)²−D(τ−1)²), Δ = θ²+B[(δ−1)²]^a
    {
        // Compiled once; the JSON files are immutable and the models outlive every call.
        private MultiparameterTerms? _compiled;

        /// <summary>
        /// The compiled terms are cached per record, so every model built from the same loaded data
        /// shares one compilation.
        /// </summary>
        public MultiparameterTerms Compiled() => _compiled ??= new MultiparameterTerms(Exponential, Gaussian, Gerg, NonAnalytic);
    }

    private sealed record EosCgIdealGas(
        double LogTau,
        double[][] PlanckEinstein,
        double[][] Power);

    private sealed record EosCgBinary(string First, string Second, double BetaV, double GammaV, double BetaT, double GammaT);

    private sealed record EosCgDeparture(
        string First,
        string Second,
        double F,
        double[][] Exponential,
        double[][] Gaussian,
        double[][] Gerg,
        double[][] NonAnalytic) : EosCgTerms(Exponential, Gaussian, Gerg, NonAnalytic);
}
