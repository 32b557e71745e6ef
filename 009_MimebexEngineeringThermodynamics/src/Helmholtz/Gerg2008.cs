/*
 * Computes the residual Helmholtz energy of a mixture and its ideal-gas heat capacity, enthalpy
 * and entropy from a parameter table read once, on first use, from an embedded JSON resource. The
 * constructor maps each caller component to a table entry and builds its pure-component terms,
 * binary reducing parameters and any departure function. Every temperature exponent goes into one
 * shared index, so a single τ-power table per τ serves all terms. Evaluate sums pure terms
 * weighted by x_i and departure terms weighted by x_i·x_j·F, and stores the result in a four-slot
 * per-thread ring that CompositionDerivatives reuses when called at the same T, ρ and x.
 * EvaluateDensityTerms takes a separate path: terms regrouped by their δ structure at construction
 * are mixed by composition into coefficients, then collapsed per temperature into degree-7
 * polynomials in δ. The per-thread caches are static and shared by all instances, so each cache
 * records its owner.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Numerics;

namespace Mimebex.Engineering.Thermodynamics.Helmholtz;

/// <summary>
/// The GERG-2008 reference equation of state for natural gas and related mixtures
/// (Kunz and Wagner 2012).
/// </summary>
/// <remarks>
/// The parameters are read from an embedded JSON table. A name the model does not know is
/// refused: <see cref="ComponentNames"/> lists the covered names.
/// </remarks>
public sealed class Gerg2008 : IResidualHelmholtzModel, IIdealGasModel
{
    /// <summary>
    /// Manifest name of the embedded parameter table; Load throws when no resource carries this
    /// name.
    /// </summary>
    private const string ResourceName =
        "Mimebex.Engineering.Thermodynamics.Helmholtz.Data.gerg2008.json";

    /// <summary>
    /// Shared by every instance and loaded on the first access to Value; because Lazy keeps a
    /// thrown exception, a failed load fails again on each later access.
    /// </summary>
    private static readonly Lazy<GergData> Data = new(Load);

    /// <summary>
    /// Indexed in the caller's component order, not table order; x and dAlphaDx are indexed the
    /// same way.
    /// </summary>
    private readonly Pure[] _pures;
    /// <summary>
    /// Size of the per-thread ring that Evaluate fills; CompositionDerivatives finds a stored state
    /// only if it came from one of this thread's last four Evaluate calls, counted across all
    /// instances.
    /// </summary>
    private const int CachedEvaluationCount = 4;
    /// <summary>
    /// One ring per thread, shared by every Gerg2008 instance on that thread, which is why each
    /// slot records its owner.
    /// </summary>
    [ThreadStatic]
    private static EvaluationCache[]? t_evaluations;
    /// <summary>
    /// Ring position Evaluate fills next; it wraps modulo CachedEvaluationCount.
    /// </summary>
    [ThreadStatic]
    private static int t_nextEvaluation;
    private readonly KunzWagnerReducing _reducing;
    /// <summary>
    /// One entry per component pair that has a departure function in the table; pairs without one
    /// contribute no departure term.
    /// </summary>
    private readonly Departure[] _departures;
    private readonly double _idealGasConstant;
    /// <summary>
    /// One-entry cache of the τ-power table for the last τ requested; FactorsAt replaces the whole
    /// record rather than changing it.
    /// </summary>
    private TauFactors? _factors;
    /// <summary>
    /// Distinct temperature exponents, placed so that position k holds the exponent registered with
    /// index k; TauFactors.Powers[k] is τ raised to _exponents[k].
    /// </summary>
    private readonly double[] _exponents;
    /// <summary>
    /// Distinct (d, c, τ-index) combinations over all pure terms; one τ power per group serves
    /// every component sharing it.
    /// </summary>
    private readonly PureDensityGroup[] _densityPureGroups;
    private readonly PureDensityContribution[] _densityPureContributions;
    /// <summary>
    /// One entry per distinct (η, ε, β, γ) departure exponential, in first-appearance order; shape
    /// s owns polynomial block 7 + s.
    /// </summary>
    private readonly DepartureDensityShape[] _densityDepartureShapes;
    private readonly DepartureDensityContribution[] _densityDepartureContributions;
    /// <summary>
    /// Number of distinct (shape, d, τ-index) departure groups; their mixed coefficients sit after
    /// the pure-group coefficients in DensityMixtureCache.Coefficients.
    /// </summary>
    private readonly int _densityDepartureGroupCount;
    /// <summary>
    /// Single per-thread composition cache for EvaluateDensityTerms, shared across instances and
    /// matched by owner and exact x.
    /// </summary>
    [ThreadStatic]
    private static DensityMixtureCache? t_densityMixture;

    /// <summary>Looks up the named components and sets their molar masses from the table.</summary>
    public static Component[] Components(IReadOnlyList<string> names)
    {
        ArgumentNullException.ThrowIfNull(names);
        var data = Data.Value;
        return [.. names.Select(name =>
        {
            // ComponentDatabase.TryGet resolves a synonym to its database name, and that name is
            // what gets matched against the table.
            var component = ComponentDatabase.TryGet(name, out var known) ? known : default;
            // The table's molar mass replaces the database value, so masses used with this model
            // come from its own table.
            if (data.Components.FirstOrDefault(c => c.Name == component.Name) is { } entry)
            {
                component = component with { Mw = entry.MolarMass };
                return component;
            }
            // Reports the name exactly as the caller passed it.
            throw new ComponentNotInModelException(name, "GERG-2008", ComponentNames);
        })];
    }

    /// <summary>True when the model carries this component under its table name or a synonym.</summary>
    public static bool Covers(Component component) => ComponentDatabase.TryGet(component.Name, out var known)
        ? Data.Value.Components.Any(c => c.Name == known.Name)
        : Data.Value.Components.Any(c => c.Name == component.Name);

    /// <summary>The table names the model covers, in table order.</summary>
    public static IReadOnlyList<string> ComponentNames => [.. Data.Value.Components.Select(c => c.Name)];

    /// <summary>Builds the model for the given components (e.g. <c>Gerg2008.Components(["methane", "ethane"])</c>).</summary>
    /// <exception cref="ComponentNotInModelException">
    /// A component of the mixture is not in GERG-2008.
    /// </exception>
    public Gerg2008(IReadOnlyList<Component> components)
    {
        ArgumentNullException.ThrowIfNull(components);
        var data = Data.Value;
        int count = components.Count;
        _pures = new Pure[count];
        var map = new int[count];
        // Shared registry of temperature exponents: the Pure and Departure constructors add to it,
        // and its final content becomes _exponents.
        var exponents = new Dictionary<double, int>();
        for (int i = 0; i < count; i++)
        {
            // Synonyms are resolved first; a name the database does not know is looked up in the
            // table as given.
            string name = ComponentDatabase.TryGet(components[i].Name, out var c) ? c.Name : components[i].Name;
            // map[i] is the table index of caller component i, or −1 when the table lacks it.
            map[i] = Array.FindIndex(data.Components, candidate => candidate.Name == name);
            if (map[i] < 0)
            {
                throw new ComponentNotInModelException(components[i].Name, "GERG-2008", ComponentNames);
            }
            // Searches only the entries before i, so two names resolving to the same table
            // component, such as a synonym and its table name, are rejected.
            if (Array.IndexOf(map, map[i], 0, i) >= 0)
            {
                throw new ArgumentException($"{name} appears twice; GERG-2008 takes each component once.", nameof(components));
            }
            _pures[i] = new Pure(data.Components[map[i]], exponents);
        }

        // GasConstant goes into the R·T and R·ln T terms of the ideal-gas methods, while
        // _idealGasConstant multiplies the tabulated sums.
        _idealGasConstant = data.IdealGasConstant;
        GasConstant = data.GasConstant;
        var reducingPairs = new List<(int I, int J, double BetaV, double GammaV, double BetaT, double GammaT)>();
        var departures = new List<Departure>();
        for (int i = 0; i < count; i++)
        {
            // Only pairs with i < j are visited, so each unordered pair gets one reducing entry
            // and at most one departure.
            for (int j = i + 1; j < count; j++)
            {
                string first = data.Components[map[i]].Name, second = data.Components[map[j]].Name;
                // Single requires exactly one binary row per pair in either order; a missing or
                // repeated row throws InvalidOperationException, not ComponentNotInModelException.
                var binary = data.Binaries.Single(x => (x.First == first && x.Second == second)
                    || (x.First == second && x.Second == first));
                // When the table lists the pair in reverse, β_v and β_T are inverted while both γ
                // values are kept; a stored (ethane, methane) row with β_v = 0.9 gives 1/0.9 ≈
                // 1.111 for a caller order of (methane, ethane).
                bool forward = binary.First == first;
                double bv = forward ? binary.BetaV : 1 / binary.BetaV;
                double bt = forward ? binary.BetaT : 1 / binary.BetaT;
                reducingPairs.Add((i, j, bv, binary.GammaV, bt, binary.GammaT));
                // Departures are optional: SingleOrDefault yields null when the table has none for
                // the pair, while a duplicated row still throws.
                var departure = data.Departures.SingleOrDefault(x => (x.First == first && x.Second == second)
                    || (x.First == second && x.Second == first));
                if (departure is not null)
                {
                    // Stored with caller indices, so Departure.I is always less than Departure.J.
                    departures.Add(new Departure(i, j, departure, exponents));
                }
            }
        }
        // Pure critical temperatures and densities plus the pair parameters feed the reducing
        // values Tr and Vr at a given x.
        _reducing = new KunzWagnerReducing(
            [.. _pures.Select(p => p.Tc)], [.. _pures.Select(p => p.RhoC)], reducingPairs);
        _departures = [.. departures];
        // Ordering by registration index turns the dictionary into an array that TauFactors.Powers
        // lines up with directly.
        _exponents = [.. exponents.OrderBy(e => e.Value).Select(e => e.Key)];

        // Density-only evaluation groups the terms by their δ and τ structure once;
        // a composition change only remixes the coefficients.
        var densityPures = new List<PureDensityGroup>();
        // Groups are keyed by (d, c, τ-index); two components that each have a d = 1, c = 0 term
        // at the same exponent share one group and add two contributions.
        var densityPureIndices = new Dictionary<(int D, int C, int Tau), int>();
        var densityPureContributions = new List<PureDensityContribution>();
        var pureDensity = new List<PureDensitySource>();
        for (int i = 0; i < _pures.Length; i++)
        {
            // Each pure term becomes one source tagged with its component index.
            _pures[i].AppendDensitySources(i, pureDensity);
        }
        foreach (var source in pureDensity)
        {
            var key = (source.D, source.C, source.Tau);
            if (!densityPureIndices.TryGetValue(key, out int group))
            {
                group = densityPures.Count;
                densityPureIndices.Add(key, group);
                densityPures.Add(new PureDensityGroup(source.D, source.C, source.Tau));
            }
            // One contribution per source, recording which group's coefficient receives n·x_i.
            densityPureContributions.Add(new PureDensityContribution(
                group, source.Component, source.N));
        }
        _densityPureGroups = [.. densityPures];
        _densityPureContributions = [.. densityPureContributions];

        var densityDepartureGroups = new List<DepartureDensityGroup>();
        var departureGroups = new Dictionary<(double Eta, double Epsilon, double Beta, double Gamma, int D, int Tau), int>();
        var departureContributions = new List<DepartureDensityContribution>();
        // Terms per exponential shape; each (shape, d, τ) group is listed once, because terms.Add
        // runs only when the group is new.
        var shapeGroups = new Dictionary<(double Eta, double Epsilon, double Beta, double Gamma), List<DepartureDensityShapeTerm>>();
        // Keeps the first-appearance order of shapes, which fixes each shape's polynomial block.
        var shapeOrder = new List<(double Eta, double Epsilon, double Beta, double Gamma)>();
        var departureDensity = new List<DepartureDensitySource>();
        foreach (var departure in _departures)
        {
            // Sources arrive with N already multiplied by the pair's F.
            departure.AppendDensitySources(departureDensity);
        }
        foreach (var source in departureDensity)
        {
            var shape = (source.Eta, source.Epsilon, source.Beta, source.Gamma);
            if (!shapeGroups.TryGetValue(shape, out var terms))
            {
                terms = [];
                shapeGroups.Add(shape, terms);
                shapeOrder.Add(shape);
            }

            // Keying also by shape keeps terms with different exponentials apart even when their d
            // and τ match.
            var key = (source.Eta, source.Epsilon, source.Beta, source.Gamma, source.D, source.Tau);
            if (!departureGroups.TryGetValue(key, out int group))
            {
                group = densityDepartureGroups.Count;
                departureGroups.Add(key, group);
                densityDepartureGroups.Add(new DepartureDensityGroup(source.D, source.Tau));
                terms.Add(new DepartureDensityShapeTerm(source.D, source.Tau, group));
            }

            // Carries both component indices because the mixed coefficient is n·F·x_i·x_j.
            departureContributions.Add(new DepartureDensityContribution(
                group, source.I, source.J, source.N));
        }

        _densityDepartureShapes = [.. shapeOrder.Select(shape => new DepartureDensityShape(
            shape.Eta, shape.Epsilon, shape.Beta, shape.Gamma, [.. shapeGroups[shape]]))];
        _densityDepartureContributions = [.. departureContributions];
        // Only the count is kept; each shape's terms already hold their group index.
        _densityDepartureGroupCount = densityDepartureGroups.Count;
    }

    /// <summary>
    /// Equals the number of components passed to the constructor.
    /// </summary>
    public int ComponentCount => _pures.Length;

    /// <summary>The gas constant of the data.</summary>
    public double GasConstant { get; }

    /// <summary>
    /// In the caller's component order, with the values taken from the table.
    /// </summary>
    public IReadOnlyList<double> MolarMasses => [.. _pures.Select(p => p.MolarMass)];

    /// <summary>Evaluates α^r and its delta-tau derivatives.</summary>
    public ResidualHelmholtz Evaluate(double T, double rho, ReadOnlySpan<double> x)
    {
        // The reducing values depend only on x; Sum derives δ and τ from them.
        var reducing = _reducing.At(x);
        // Claims the next ring slot before summing, so Sum can write per-term α values straight
        // into its arrays.
        var cache = EvaluationCacheSlot();
        // The empty dAlphaDx skips the gradient, but the slot arrays force every term to be
        // evaluated even at zero fraction, so the stored values serve any later
        // CompositionDerivatives call at this state.
        var sums = Sum(T, rho, x, reducing, [], cache.PureAlpha, cache.DepartureAlpha);
        // Stores the τ-scaled sums before conversion, as CompositionDerivatives needs them.
        cache.Set(this, T, rho, x, reducing, sums);
        var (a, deltaA, delta2A, tauA, tau2A, deltaTauA) = sums;
        // Converts τ-scaled sums to temperature-scaled ones using τ = Tr/T: T·∂α/∂T = −τ·α_τ,
        // T²·∂²α/∂T² = τ²·α_ττ + 2τ·α_τ, and δ·T·∂²α/∂δ∂T = −δτ·α_δτ; the δ-scaled sums pass
        // through unchanged.
        return new ResidualHelmholtz(a, deltaA, delta2A, -tauA, tau2A + 2 * tauA, -deltaTauA);
    }

    /// <summary>
    /// The three reduced-density contributions of α^r without any composition
    /// derivative terms. Pressure and the reduced-density Jacobian never need ∂α^r/∂x.
    /// </summary>
    internal (double A, double DeltaA, double Delta2A) EvaluateDensityTerms(
        double T, double rho, ReadOnlySpan<double> x)
    {
        var reducing = _reducing.At(x);
        // Reuses the thread's mixed coefficients when x matches exactly; otherwise they are
        // remixed and the polynomials marked stale.
        var mixture = DensityMixtureAt(x);
        // Rebuilds the δ polynomials only when T differs from the last temperature used for this
        // composition.
        PrepareDensityPolynomials(T, reducing.Tr, mixture);
        // δ is ρ times the reducing molar volume, that is ρ over the reducing density.
        var powers = new DeltaPowers(rho * reducing.Vr);
        double delta = powers.Delta;
        double a = 0, deltaA = 0, delta2A = 0;
        // Order is the exponent c of exp(−δ^c); order 0 holds the terms without an exponential.
        for (int order = 0; order <= 6; order++)
        {
            // p0, p1 and p2 are P(δ), P′(δ) and P″(δ) of this order's block.
            var (p0, p1, p2) = DensityPolynomial(mixture.Polynomials.AsSpan(order * 8, 8), delta);
            double e = order == 0 ? 1 : powers.ExpNeg(order);
            // eDerivative is δ·e′/e = −c·δ^c; for c = 2 and δ = 0.5 it is −2·0.25 = −0.5.
            double eDerivative = order == 0 ? 0 : -order * powers[order];
            // δ²·e″/e equals eDerivative² plus (c−1)·eDerivative; this holds the second part, and
            // is zero for order 0.
            double eSecondRatio = (order - 1) * eDerivative;
            // bracket·e is δ·d(P·e)/dδ, the δ·∂α/∂δ contribution; bracketDerivative·e is
            // δ²·d²(P·e)/dδ².
            double bracket = delta * p1 + p0 * eDerivative;
            double bracketDerivative = delta * delta * p2 + 2 * delta * p1 * eDerivative
                                       + p0 * (eDerivative * eDerivative + eSecondRatio);
            a += p0 * e;
            deltaA += bracket * e;
            delta2A += bracketDerivative * e;
        }
        // Each departure shape has its own block after the seven exponential-order blocks.
        for (int shapeIndex = 0; shapeIndex < _densityDepartureShapes.Length; shapeIndex++)
        {
            var shape = _densityDepartureShapes[shapeIndex];
            var (p0, p1, p2) = DensityPolynomial(
                mixture.Polynomials.AsSpan((7 + shapeIndex) * 8, 8), delta);
            double distance = delta - shape.Epsilon;
            // When η and β are both zero the exponential is exactly 1 and ε and γ have no effect,
            // so the Exp call is skipped.
            double exponential = shape.Eta != 0 || shape.Beta != 0
                ? Math.Exp(-shape.Eta * distance * distance - shape.Beta * (delta - shape.Gamma))
                : 1;
            // δ-derivative of the exponent, −2η(δ−ε) − β; its own derivative −2η enters the
            // second-order term.
            double logarithmicDerivative = -2 * shape.Eta * distance - shape.Beta;
            a += p0 * exponential;
            deltaA += delta * (p1 + p0 * logarithmicDerivative) * exponential;
            delta2A += delta * delta * (p2 + 2 * p1 * logarithmicDerivative
                + p0 * (logarithmicDerivative * logarithmicDerivative - 2 * shape.Eta))
                * exponential;
        }
        return (a, deltaA, delta2A);
    }

    private void PrepareDensityPolynomials(double T, double tr, DensityMixtureCache mixture)
    {
        // T alone serves as the key because Tr is fixed by x, and DensityMixtureAt resets T to NaN
        // on any composition change, which no temperature equals.
        if (mixture.T == T) return;
        // τ = Tr/T; the table's positions are the Tau indices stored in the groups.
        double[] tauPowers = FactorsAt(tr / T).Powers;
        // Cleared because both loops accumulate with +=.
        Array.Clear(mixture.Polynomials);
        for (int i = 0; i < _densityPureGroups.Length; i++)
        {
            var group = _densityPureGroups[i];
            // A pure group (d, c) adds its mixed n times τ^t to the δ^d slot of the exp(−δ^c)
            // block; the 8-wide layout fits d from 0 to 7 and c from 0 to 6.
            mixture.Polynomials[group.C * 8 + group.D] += mixture.Coefficients[i] * tauPowers[group.Tau];
        }
        for (int shape = 0; shape < _densityDepartureShapes.Length; shape++)
        {
            foreach (var term in _densityDepartureShapes[shape].Terms)
            {
                // Departure group coefficients follow the pure ones in Coefficients, hence the
                // offset.
                mixture.Polynomials[(7 + shape) * 8 + term.D]
                    += mixture.Coefficients[_densityPureGroups.Length + term.Group]
                       * tauPowers[term.Tau];
            }
        }
        mixture.T = T;
    }

    private static (double Value, double D1, double D2) DensityPolynomial(
        ReadOnlySpan<double> coefficients, double delta)
    {
        // Horner's scheme for a degree-7 polynomial, carrying the first and second derivatives
        // along; d2 is accumulated doubled so it ends as the full P″. With only coefficients[1] =
        // 3 the result is value 3δ, d1 = 3, d2 = 0.
        double value = coefficients[7], d1 = 0, d2 = 0;
        for (int degree = 6; degree >= 0; degree--)
        {
            // d2 is updated before d1 and d1 before value, since each uses the previous step's
            // lower-order quantity.
            d2 = d2 * delta + 2 * d1;
            d1 = d1 * delta + value;
            value = value * delta + coefficients[degree];
        }
        return (value, d1, d2);
    }

    private DensityMixtureCache DensityMixtureAt(ReadOnlySpan<double> x)
    {
        var cache = t_densityMixture;
        // Needs the same instance and exactly equal x; anything else remixes.
        if (cache is not null && ReferenceEquals(cache.Owner, this) && x.SequenceEqual(cache.X))
        {
            return cache;
        }
        int coefficientCount = _densityPureGroups.Length + _densityDepartureGroupCount;
        // Arrays are reused when their sizes fit this model; otherwise a new cache replaces the
        // old one.
        if (cache is null || cache.X.Length != x.Length
            || cache.Coefficients.Length != coefficientCount
            || cache.Polynomials.Length != 8 * (7 + _densityDepartureShapes.Length))
        {
            cache = new DensityMixtureCache(this, x.Length, coefficientCount,
                _densityDepartureShapes.Length);
        }
        else
        {
            // Cleared because the coefficients accumulate.
            Array.Clear(cache.Coefficients);
            cache.Owner = this;
        }
        for (int i = 0; i < _densityPureContributions.Length; i++)
        {
            var contribution = _densityPureContributions[i];
            // A pure group's coefficient is the sum of n·x_i over its contributions.
            cache.Coefficients[contribution.Group] += contribution.Coefficient * x[contribution.Component];
        }
        int offset = _densityPureGroups.Length;
        for (int i = 0; i < _densityDepartureContributions.Length; i++)
        {
            var contribution = _densityDepartureContributions[i];
            // A departure group's coefficient is the sum of n·F·x_i·x_j, with F already inside the
            // contribution.
            cache.Coefficients[offset + contribution.Group]
                += contribution.Coefficient * x[contribution.I] * x[contribution.J];
        }
        x.CopyTo(cache.X);
        // NaN equals no temperature, so the next PrepareDensityPolynomials always rebuilds the
        // polynomials.
        cache.T = double.NaN;
        cache.Owner = this;
        t_densityMixture = cache;
        return cache;
    }

    /// <summary>Writes ∂α^r/∂x_i, reusing a cached evaluation at the same state when there is one.</summary>
    public void CompositionDerivatives(double T, double rho, ReadOnlySpan<double> x,
        Span<double> dAlphaDx)
    {
        // A hit needs the same instance and exactly equal T, ρ and x from one of this thread's
        // last four Evaluate calls.
        if (TryEvaluationCache(T, rho, x, out var cache))
        {
            for (int i = 0; i < dAlphaDx.Length; i++)
            {
                // For the x-weighted pure sum, ∂/∂x_i is just α_i; assigning here means dAlphaDx
                // need not be cleared by the caller.
                dAlphaDx[i] = cache.PureAlpha[i];
            }
            for (int index = 0; index < _departures.Length; index++)
            {
                var departure = _departures[index];
                // Departure gradients are added on top of the pure values.
                AddDepartureGradient(dAlphaDx, departure.I, departure.J, x[departure.I],
                    x[departure.J], cache.DepartureAlpha[index], departure.F);
            }
            var reducing = cache.Reducing;
            for (int i = 0; i < dAlphaDx.Length; i++)
            {
                // Chain rule through the reducing values at fixed T and ρ: ∂δ/∂x_i = δ·DVr_i/Vr
                // and ∂τ/∂x_i = τ·DTr_i/Tr, multiplied by the stored sums δ·α_δ and τ·α_τ.
                dAlphaDx[i] += cache.Sum.DeltaA * reducing.DVr[i] / reducing.Vr
                               + cache.Sum.TauA * reducing.DTr[i] / reducing.Tr;
            }
            return;
        }

        // Without a cached state, Sum recomputes everything and writes the direct composition
        // terms itself.
        var requestedReducing = _reducing.At(x);
        var sums = Sum(T, rho, x, requestedReducing, dAlphaDx);
        for (int i = 0; i < x.Length; i++)
        {
            // Same reducing-value chain rule as the cached branch.
            dAlphaDx[i] += sums.DeltaA * requestedReducing.DVr[i] / requestedReducing.Vr
                           + sums.TauA * requestedReducing.DTr[i] / requestedReducing.Tr;
        }
    }

    /// <summary>
    /// Reciprocal of the reducing molar volume at x.
    /// </summary>
    public double ReducingDensity(ReadOnlySpan<double> x) => 1 / _reducing.At(x).Vr;

    /// <summary>Molar ideal-gas heat capacity of the mixture.</summary>
    public double IdealGasHeatCapacity(double T, ReadOnlySpan<double> x)
    {
        double c = 0;
        for (int i = 0; i < x.Length; i++)
        {
            // Zero-fraction components are skipped, so their terms are never evaluated.
            if (x[i] != 0)
            {
                // The result is the mole-fraction weighted sum of the pure values.
                c += x[i] * _pures[i].HeatCapacity(T, GasConstant, _idealGasConstant);
            }
        }
        return c;
    }

    public double IdealGasEnthalpy(double T, ReadOnlySpan<double> x)
    {
        double h = 0;
        for (int i = 0; i < x.Length; i++)
        {
            if (x[i] != 0)
            {
                // Each component is taken relative to its own value at 298.15 K, so the mixture
                // result is zero at 298.15 K for any x.
                h += x[i] * (_pures[i].Enthalpy(T, GasConstant, _idealGasConstant)
                             - _pures[i].Enthalpy(298.15, GasConstant, _idealGasConstant));
            }
        }
        return h;
    }

    public double IdealGasEntropy(double T, ReadOnlySpan<double> x)
    {
        double s = 0;
        for (int i = 0; i < x.Length; i++)
        {
            if (x[i] != 0)
            {
                // Also relative to 298.15 K; the sum holds only the temperature dependence, with
                // no pressure or x·ln x term.
                s += x[i] * (_pures[i].Entropy(T, GasConstant, _idealGasConstant)
                             - _pures[i].Entropy(298.15, GasConstant, _idealGasConstant));
            }
        }
        return s;
    }

    /// <summary>α^r with its δ-derivatives; optionally writes the composition derivatives too.</summary>
    private Sums Sum(double T, double rho, ReadOnlySpan<double> x, KunzWagnerReducing.Values reducing,
        Span<double> dAlphaDx, Span<double> pureAlpha = default, Span<double> departureAlpha = default)
    {
        // The caller supplies the reducing values so Evaluate and CompositionDerivatives can keep
        // them for their own use.
        double delta = rho * reducing.Vr;
        double tr = reducing.Tr, tau = tr / T;
        // Both tables are built once per call and shared by every pure and departure term.
        var deltaPowers = new DeltaPowers(delta);
        var tauFactors = FactorsAt(tau);
        bool wantsComposition = !dAlphaDx.IsEmpty;

        var total = default(Sums);
        for (int i = 0; i < _pures.Length; i++)
        {
            // A zero fraction adds nothing to the total, so the term is skipped unless its α is
            // wanted for the gradient or the cache.
            if (x[i] == 0 && !wantsComposition && pureAlpha.IsEmpty) continue;
            var term = _pures[i].Residual(deltaPowers, tauFactors.Powers);
            // Weighted by x_i.
            total = total.Add(term, x[i]);
            // Assigns rather than adds, so the later departure additions land on fresh values.
            if (wantsComposition) dAlphaDx[i] = term.A;
            if (!pureAlpha.IsEmpty) pureAlpha[i] = term.A;
        }
        for (int index = 0; index < _departures.Length; index++)
        {
            var departure = _departures[index];
            double xi = x[departure.I], xj = x[departure.J];
            // Same skip for departures when either fraction is zero.
            if ((xi == 0 || xj == 0) && !wantsComposition && departureAlpha.IsEmpty) continue;
            var term = departure.Residual(deltaPowers, tauFactors.Powers);
            // The departure weight is x_i·x_j·F; Departure.Residual itself leaves F out.
            total = total.Add(term, xi * xj * departure.F);
            if (wantsComposition)
            {
                AddDepartureGradient(dAlphaDx, departure.I, departure.J, xi, xj, term.A, departure.F);
            }
            if (!departureAlpha.IsEmpty)
            {
                departureAlpha[index] = term.A;
            }
        }
        return total;
    }

    private static void AddDepartureGradient(Span<double> dAlphaDx, int i, int j,
        double xi, double xj, double alpha, double f)
    {
        // Derivative of x_i·x_j·F·α with each fraction treated as independent: x_j·F·α goes to
        // component i and x_i·F·α to component j.
        double xx = alpha * f;
        dAlphaDx[i] += xj * xx;
        dAlphaDx[j] += xi * xx;
    }

    private EvaluationCache EvaluationCacheSlot()
    {
        var caches = t_evaluations;
        if (caches is null)
        {
            // The ring is created lazily per thread on its first Evaluate.
            caches = [.. Enumerable.Range(0, CachedEvaluationCount).Select(_ => new EvaluationCache())];
            t_evaluations = caches;
        }
        var cache = caches[t_nextEvaluation];
        // Round robin: the fifth Evaluate on a thread overwrites the slot the first one used.
        t_nextEvaluation = (t_nextEvaluation + 1) % CachedEvaluationCount;
        // A slot may last have served a model with another component or departure count, so its
        // arrays are resized to this model.
        if (cache.X.Length != _pures.Length)
        {
            cache.X = new double[_pures.Length];
        }
        if (cache.PureAlpha.Length != _pures.Length)
        {
            cache.PureAlpha = new double[_pures.Length];
        }
        if (cache.DepartureAlpha.Length != _departures.Length)
        {
            cache.DepartureAlpha = new double[_departures.Length];
        }
        return cache;
    }

    private bool TryEvaluationCache(double T, double rho, ReadOnlySpan<double> x,
        [NotNullWhen(true)] out EvaluationCache? cache)
    {
        if (t_evaluations is not null)
        {
            foreach (var candidate in t_evaluations)
            {
                // Exact floating-point equality; a T differing in the last bit misses, and the
                // caller recomputes.
                if (ReferenceEquals(candidate.Owner, this) && candidate.T == T && candidate.Rho == rho
                    && x.SequenceEqual(candidate.X))
                {
                    cache = candidate;
                    return true;
                }
            }
        }
        cache = null;
        return false;
    }

    private TauFactors FactorsAt(double tau)
    {
        var cache = _factors;
        // Reused only for an identical τ.
        if (cache is not null && cache.Tau == tau) return cache;
        // One logarithm serves every exponent through τ^e = exp(e·ln τ); this form needs τ > 0.
        double logTau = Math.Log(tau);
        var powers = new double[_exponents.Length];
        for (int k = 0; k < powers.Length; k++)
        {
            powers[k] = Math.Exp(_exponents[k] * logTau);
        }
        // A new object is assigned each time; an existing one is never changed.
        return _factors = new TauFactors(tau, powers);
    }

    /// <summary>Deduplicated exponents across components and departure terms.</summary>
    private static int[] Register(double[] t, Dictionary<double, int> exponents) =>
        [.. t.Select(v => exponents.TryGetValue(v, out int index)
            ? index
            : exponents[v] = exponents.Count)];

    /// <summary>Reads the embedded table.</summary>
    private static GergData Load()
    {
        var assembly = typeof(Gerg2008).Assembly;
        // A missing resource throws UnreachableException.
        using var stream = assembly.GetManifestResourceStream(ResourceName)
            ?? throw new UnreachableException($"Embedded resource {ResourceName} is missing.");
        // Property names match case-insensitively; a JSON null yields the second
        // UnreachableException.
        return JsonSerializer.Deserialize<GergData>(stream, new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
        })
            ?? throw new UnreachableException($"Embedded resource {ResourceName} is empty.");
    }

    /// <summary>
    /// One ring slot: the inputs identifying a state (owner, x, T, ρ), the reducing values,
    /// per-term α values and the summed derivatives.
    /// </summary>
    private sealed class EvaluationCache
    {
        /// <summary>
        /// Compared by reference, so slots written by another instance on the same thread never
        /// match.
        /// </summary>
        public Gerg2008? Owner;
        public double[] X = [];
        public double T;
        public double Rho;
        public KunzWagnerReducing.Values Reducing;
        /// <summary>
        /// PureAlpha[i] is the α of component i; DepartureAlpha[k] is the α of _departures[k]
        /// without F.
        /// </summary>
        public double[] PureAlpha = [];
        public double[] DepartureAlpha = [];
        /// <summary>
        /// τ-scaled sums as Sum returned them.
        /// </summary>
        public Sums Sum;

        public void Set(Gerg2008 owner, double t, double rho, ReadOnlySpan<double> x,
            KunzWagnerReducing.Values reducing, Sums sum)
        {
            // X must already have the component count, which EvaluationCacheSlot ensures.
            x.CopyTo(X);
            Owner = owner;
            T = t;
            Rho = rho;
            Reducing = reducing;
            Sum = sum;
        }
    }

    /// <summary>
    /// The six sums are α, δ·α_δ, δ²·α_δδ, τ·α_τ, τ²·α_ττ and δτ·α_δτ.
    /// </summary>
    private readonly record struct Sums(double A, double DeltaA, double Delta2A, double TauA,
        double Tau2A, double DeltaTauA)
    {
        /// <summary>
        /// Weighted accumulation; returns a new value since the struct is readonly.
        /// </summary>
        public Sums Add(Sums term, double weight) => new(
            A + weight * term.A,
            DeltaA + weight * term.DeltaA,
            Delta2A + weight * term.Delta2A,
            TauA + weight * term.TauA,
            Tau2A + weight * term.Tau2A,
            DeltaTauA + weight * term.DeltaTauA);
    }

    /// <summary>
    /// Tau here and in the other density records is an index into the τ-power table, not the
    /// exponent itself.
    /// </summary>
    private readonly record struct PureDensitySource(int Component, int D, int C, int Tau, double N);

    private readonly record struct PureDensityGroup(int D, int C, int Tau);

    private readonly record struct PureDensityContribution(int Group, int Component, double Coefficient);

    private readonly record struct DepartureDensitySource(
        int I, int J, double Eta, double Epsilon, double Beta, double Gamma, int D, int Tau,
        double N);

    private readonly record struct DepartureDensityGroup(int D, int Tau);

    private readonly record struct DepartureDensityContribution(
        int Group, int I, int J, double Coefficient);

    /// <summary>
    /// Group indexes the departure part of the mixed coefficients.
    /// </summary>
    private readonly record struct DepartureDensityShapeTerm(int D, int Tau, int Group);

    private sealed record DepartureDensityShape(
        double Eta, double Epsilon, double Beta, double Gamma, DepartureDensityShapeTerm[] Terms);

    private sealed class DensityMixtureCache(Gerg2008 owner, int componentCount,
        int coefficientCount, int shapeCount)
    {
        public Gerg2008 Owner = owner;
        /// <summary>
        /// Composition the coefficients were mixed for.
        /// </summary>
        public double[] X = new double[componentCount];
        /// <summary>
        /// Pure-group coefficients first, then departure-group coefficients.
        /// </summary>
        public double[] Coefficients = new double[coefficientCount];
        /// <summary>
        /// NaN marks the polynomials as built for no temperature.
        /// </summary>
        public double T = double.NaN;
        /// <summary>
        /// Blocks of 8 coefficients for δ^0 through δ^7: blocks 0 to 6 for exp(−δ^c) with c equal
        /// to the block number, then one block per departure shape.
        /// </summary>
        public double[] Polynomials = new double[8 * (7 + shapeCount)];
    }

    /// <summary>The shared τ-power table of one state (logarithms tabulated once).</summary>
    private sealed record TauFactors(double Tau, double[] Powers);

    /// <summary>
    /// Tables of δ^k and exp(-δ^c): the density factors shared by
    /// the pure and departure summed terms, computed once per state.
    /// </summary>
    private readonly struct DeltaPowers
    {
        /// <summary>
        /// δ^1 to δ^7 and exp(−δ^1) to exp(−δ^6); a term with d above 7 or a nonzero c above 6
        /// throws at evaluation.
        /// </summary>
        private readonly double _d1, _d2, _d3, _d4, _d5, _d6, _d7, _e1, _e2, _e3, _e4, _e5, _e6;

        public DeltaPowers(double delta)
        {
            Delta = delta;
            _d1 = delta;
            _d2 = _d1 * delta;
            _d3 = _d2 * delta;
            _d4 = _d3 * delta;
            _d5 = _d4 * delta;
            _d6 = _d5 * delta;
            _d7 = _d6 * delta;
            _e1 = Math.Exp(-_d1);
            _e2 = Math.Exp(-_d2);
            _e3 = Math.Exp(-_d3);
            _e4 = Math.Exp(-_d4);
            _e5 = Math.Exp(-_d5);
            _e6 = Math.Exp(-_d6);
        }

        public double Delta { get; }

        /// <summary>
        /// Index 0 returns 1, so terms with d = 0 need no special case.
        /// </summary>
        public double this[int k] => k switch
        {
            0 => 1,
            1 => _d1,
            2 => _d2,
            3 => _d3,
            4 => _d4,
            5 => _d5,
            6 => _d6,
            7 => _d7,
            _ => throw new ArgumentOutOfRangeException(nameof(k)),
        };

        public double ExpNeg(int c) => c switch
        {
            1 => _e1,
            2 => _e2,
            3 => _e3,
            4 => _e4,
            5 => _e5,
            6 => _e6,
            _ => throw new ArgumentOutOfRangeException(nameof(c)),
        };
    }

    /// <summary>One pure component's residual-Helmholtz terms and its ideal-gas terms.</summary>
    private sealed class Pure
    {
        private GergComponent _data;
        /// <summary>
        /// Registered τ indices; _t keeps the exponent values themselves, which multiply the τ
        /// derivatives.
        /// </summary>
        private readonly int[] _tau;
        private readonly double[] _n;
        private readonly int[] _d;
        private readonly double[] _t;
        private readonly int[] _c;

        public Pure(GergComponent data, Dictionary<double, int> exponents)
        {
            _data = data;
            _tau = Register(_data.Residual.T, exponents);
            _n = _data.Residual.N;
            // The table stores d and c as numbers; they are truncated to int for indexing.
            _d = [.. _data.Residual.D.Select(v => (int)v)];
            _t = _data.Residual.T;
            _c = [.. _data.Residual.C.Select(v => (int)v)];
            Tc = _data.CriticalTemperature;
            RhoC = _data.CriticalDensity;
            MolarMass = _data.MolarMass;
        }

        /// <summary>Critical temperature (K) and density (kmol/m3).</summary>
        public double Tc { get; }

        public double RhoC { get; }

        public double MolarMass { get; }

        /// <summary>
        /// The sum inside the density generalization, with the temperature powers
        /// kept separate from their coefficients.
        /// </summary>
        public void AppendDensitySources(int component, List<PureDensitySource> sources)
        {
            for (int term = 0; term < _n.Length; term++)
            {
                sources.Add(new PureDensitySource(
                    component, _d[term], _c[term], _tau[term], _n[term]));
            }
        }

        /// <summary>One set of residual-Helmholtz derivatives against its exponential factor.</summary>
        public Sums Residual(DeltaPowers powers, double[] tauPowers)
        {
            double a = 0, deltaA = 0, delta2A = 0, tauA = 0, tau2A = 0, deltaTauA = 0;
            for (int term = 0; term < _n.Length; term++)
            {
                int d = _d[term], c = _c[term], tauIndex = _tau[term];
                double t = _t[term];
                // n·τ^t·δ^d, multiplied below by exp(−δ^c) when c is nonzero.
                double coefficient = _n[term] * tauPowers[tauIndex] * powers[d];
                double u, derivativeMagnitude = 0;
                if (c != 0)
                {
                    double deltaC = powers[c];
                    coefficient *= powers.ExpNeg(c);
                    // u is δ·∂ln(term)/∂δ: d − c·δ^c with the exponential, d without it.
                    u = d - c * deltaC;
                    // derivativeMagnitude is −δ·du/dδ = c²·δ^c, so δ²·∂²term/∂δ² equals (u(u−1) −
                    // c²·δ^c) times the term.
                    derivativeMagnitude = c * c * deltaC;
                }
                else
                {
                    u = d;
                }
                // τ·∂term/∂τ = t·term and τ²·∂²term/∂τ² = t(t−1)·term.
                double tauTerm = t * coefficient;
                a += coefficient;
                deltaA += coefficient * u;
                delta2A += coefficient * (u * (u - 1) - derivativeMagnitude);
                tauA += tauTerm;
                tau2A += (t - 1) * tauTerm;
                deltaTauA += tauTerm * u;
            }
            return new Sums(a, deltaA, delta2A, tauA, tau2A, deltaTauA);
        }

        /// <summary>cp_i^0, with the ideal-gas sums scaled by ℜ*.</summary>
        public double HeatCapacity(double T, double r, double rStar)
        {
            // In each row term[0] is a coefficient and term[1]·Tc a temperature θ, so u = θ/T.
            double c = _data.IdealGas.N3;
            foreach (var term in _data.IdealGas.Sinh)
            {
                double u = term[1] * Tc / T;
                c += term[0] * Square(u / Math.Sinh(u));
            }
            foreach (var term in _data.IdealGas.Cosh)
            {
                double u = term[1] * Tc / T;
                c += term[0] * Square(u / Math.Cosh(u));
            }
            return r + rStar * c;
        }

        /// <summary>h_i^0 up to a constant, with the ideal-gas sums scaled by ℜ*.</summary>
        public double Enthalpy(double T, double r, double rStar)
        {
            // Each sinh row integrates to n·θ·coth(θ/T) and each cosh row to −n·θ·tanh(θ/T), with
            // θ = term[1]·Tc; differentiating these in T gives the heat-capacity terms.
            double s = _data.IdealGas.N3 * T;
            foreach (var term in _data.IdealGas.Sinh)
            {
                s += term[0] * term[1] * Tc / Math.Tanh(term[1] * Tc / T);
            }
            foreach (var term in _data.IdealGas.Cosh)
            {
                s -= term[0] * term[1] * Tc * Math.Tanh(term[1] * Tc / T);
            }
            return r * T + rStar * s;
        }

        /// <summary>s_i^0 up to a constant, with the ideal-gas sums scaled by ℜ*.</summary>
        public double Entropy(double T, double r, double rStar)
        {
            // Integral of the heat capacity over T: u·coth u − ln sinh u per sinh row and ln cosh
            // u − u·tanh u per cosh row.
            double s = _data.IdealGas.N3 * Math.Log(T);
            foreach (var term in _data.IdealGas.Sinh)
            {
                double u = term[1] * Tc / T;
                s += term[0] * (u / Math.Tanh(u) - LogSinh(u));
            }
            foreach (var term in _data.IdealGas.Cosh)
            {
                double u = term[1] * Tc / T;
                s += term[0] * (LogCosh(u) - u * Math.Tanh(u));
            }
            return r * Math.Log(T) + rStar * s;
        }

        private static double Square(double v) => v * v;

        /// <summary>
        /// From u = 20 upward the identity ln sinh u = u + ln((1 − e^(−2u))/2) avoids Math.Sinh
        /// overflowing to infinity; for u = 1000 it gives about 1000 − ln 2.
        /// </summary>
        private static double LogSinh(double u) => u < 20
            ? Math.Log(Math.Sinh(u))
            : u + Math.Log((1 - Math.Exp(-2 * u)) / 2);

        /// <summary>
        /// The matching identity for cosh is used at every u and stays finite where Math.Cosh would
        /// overflow.
        /// </summary>
        private static double LogCosh(double u) => u + Math.Log((1 + Math.Exp(-2 * u)) / 2);
    }

    /// <summary>One ordered pair's departure function.</summary>
    private sealed class Departure
    {
        private readonly Shape[] _shapes;

        public Departure(int i, int j, GergDeparture data, Dictionary<double, int> exponents)
        {
            // Registers this departure's exponents in the shared index during construction.
            _shapes = BuildShapes(data, exponents);
            I = i;
            J = j;
            // F is kept apart: Residual omits it, Sum multiplies by it and AppendDensitySources
            // folds it into N.
            F = data.F;
        }

        public int I { get; }

        public int J { get; }

        public double F { get; }

        /// <summary>Expands the departure's terms into density sources weighted by F.</summary>
        public void AppendDensitySources(List<DepartureDensitySource> sources)
        {
            foreach (var shape in _shapes)
            {
                foreach (var term in shape.Terms)
                {
                    sources.Add(new DepartureDensitySource(I, J, shape.Eta, shape.Epsilon,
                        shape.Beta, shape.Gamma, term.D, term.Tau, term.N * F));
                }
            }
        }

        /// <summary>The departure function with the same τ and δ derivatives the pure terms give.</summary>
        public Sums Residual(DeltaPowers powers, double[] tauPowers)
        {
            double delta = powers.Delta;
            double a = 0, deltaA = 0, delta2A = 0, tauA = 0, tau2A = 0, deltaTauA = 0;
            foreach (var shape in _shapes)
            {
                double dc = delta - shape.Epsilon;
                double ex = shape.Eta != 0 || shape.Beta != 0
                    ? Math.Exp(-shape.Eta * dc * dc - shape.Beta * (delta - shape.Gamma))
                    : 1;
                foreach (var term in shape.Terms)
                {
                    // The shape's exponential ex is shared by every term in it.
                    double coefficient = term.N * tauPowers[term.Tau] * powers[term.D] * ex;
                    // up is δ·∂ln(term)/∂δ = d + δ·(−2η(δ−ε) − β).
                    double up = term.D + delta * (-2 * shape.Eta * dc - shape.Beta);
                    double tauTerm = term.T * coefficient;
                    a += coefficient;
                    deltaA += coefficient * up;
                    // δ²·∂²term/∂δ² equals (up² − d − 2ηδ²) times the term, from differentiating
                    // up once more.
                    delta2A += coefficient * (up * up - term.D - 2 * shape.Eta * delta * delta);
                    tauA += tauTerm;
                    tau2A += (term.T - 1) * tauTerm;
                    deltaTauA += tauTerm * up;
                }
            }
            return new Sums(a, deltaA, delta2A, tauA, tau2A, deltaTauA);
        }

        /// <summary>
        /// Groups the terms by (eta, epsilon, beta, gamma) and merges those that share d and τ.
        /// </summary>
        private static Shape[] BuildShapes(GergDeparture data, Dictionary<double, int> exponents)
        {
            // t[i] is the registry index of term i's exponent.
            var t = Register(data.T, exponents);
            var shapes = new Dictionary<(double Eta, double Epsilon, double Beta, double Gamma),
                Dictionary<(int D, int T), (double N, double T)>>();
            for (int i = 0; i < data.N.Length; i++)
            {
                var shape = (data.Eta[i], data.Epsilon[i], data.Beta[i], data.Gamma[i]);
                if (!shapes.TryGetValue(shape, out var terms))
                {
                    shapes[shape] = terms = [];
                }
                // An equal τ index means an equal exponent, so merging keeps the first T and adds
                // the N values; two rows with d = 2 and the same exponent under one shape become
                // one term with N1 + N2.
                var key = ((int)data.D[i], t[i]);
                if (terms.TryGetValue(key, out var existing)) terms[key] = (existing.N + data.N[i], existing.T);
                else terms[key] = (data.N[i], data.T[i]);
            }
            return [.. shapes.Select(group => new Shape(group.Key.Eta, group.Key.Epsilon,
                group.Key.Beta, group.Key.Gamma, [.. group.Value.Select(term =>
                    new Term(term.Value.N, term.Key.D, term.Key.T, term.Value.T))]))];
        }

        private sealed record Shape(double Eta, double Epsilon, double Beta, double Gamma,
            Term[] Terms);

        /// <summary>
        /// Tau is the registry index, T the exponent value.
        /// </summary>
        private readonly record struct Term(double N, int D, int Tau, double T);
    }

    /// <summary>
    /// Deserialized form of the embedded table.
    /// </summary>
    private sealed record GergData(
        double GasConstant, double IdealGasConstant, GergComponent[] Components,
        GergBinary[] Binaries, GergDeparture[] Departures);

    private sealed record GergComponent(
        string Name, double MolarMass, double CriticalTemperature, double CriticalDensity,
        GergTerms Residual, GergIdealGas IdealGas);

    /// <summary>
    /// Parallel arrays, one element per residual term; a zero C marks a term without an exp(−δ^c)
    /// factor.
    /// </summary>
    private sealed record GergTerms(double[] N, double[] D, double[] T, double[] C);

    /// <summary>
    /// Each Sinh or Cosh entry is a coefficient and a value that the Pure methods multiply by Tc.
    /// </summary>
    private sealed record GergIdealGas(double N3, double[][] Sinh, double[][] Cosh);

    /// <summary>
    /// Reducing parameters of a pair; the β values refer to the listed order and are inverted by
    /// the constructor when the caller's order is reversed.
    /// </summary>
    private sealed record GergBinary(
        string First, string Second, double BetaV, double GammaV, double BetaT, double GammaT);

    /// <summary>
    /// Parallel arrays, one element per departure term; rows sharing η, ε, β and γ form one shape.
    /// </summary>
    private sealed record GergDeparture(
        string First, string Second, double F, double[] N, double[] D, double[] T,
        double[] Eta, double[] Epsilon, double[] Beta, double[] Gamma);
}
