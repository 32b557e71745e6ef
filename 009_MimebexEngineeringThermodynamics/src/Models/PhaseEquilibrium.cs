using System.Collections.Immutable;
using System.Globalization;
using System.Text;
using Mimebex.Engineering.Thermodynamics.Eos;

namespace Mimebex.Engineering.Thermodynamics.Models;

/// <summary>
/// Results of a Vapor-Liquid Equilibrium calculation at specified temperature and pressure.
/// <para>
/// <see cref="Vapor"/> and <see cref="Liquid"/> are the equilibrium-phase states — the
/// vapor state at the vapor composition <c>y</c> and the liquid state at the liquid
/// composition <c>x</c> — each on the equation-of-state volume root matching its phase at the
/// equilibrium temperature and pressure. <see cref="K"/>, <see cref="Converged"/> and
/// <see cref="Iterations"/> are solver diagnostics.
/// </para>
/// </summary>
public sealed record PhaseEquilibrium
{
    /// <summary>
    /// Liquid phases beyond the one held in Liquid and L; their fractions are part of the split and
    /// are summed by Total.
    /// </summary>
    private readonly ImmutableArray<EquilibriumPhase> _extraLiquids;
    private readonly ImmutableArray<EquilibriumPhase> _phases;

    /// <summary>Equilibrium temperature (K).</summary>
    public double T { get; }

    /// <summary>Equilibrium pressure (Pa).</summary>
    public double P { get; }

    /// <summary>Vapor mole fraction, 0 = all liquid, 1 = all vapor.</summary>
    public double V { get; }

    /// <summary>Liquid mole fraction of the selected liquid phase.</summary>
    public double L { get; }

    /// <summary>Aqueous mole fraction.</summary>
    public double W { get; }

    /// <summary>State of the liquid phase — composition <c>x</c> on the liquid volume root.</summary>
    public State Liquid { get; }

    /// <summary>State of the vapor phase — composition <c>y</c> on the vapor volume root.</summary>
    public State Vapor { get; }

    /// <summary>State of the aqueous phase, or <see langword="null"/> when there is none.</summary>
    public State? Aqueous { get; }

    /// <summary>All equilibrium phases of this split, in canonical vapor, liquid, aqueous order when present.</summary>
    public IReadOnlyList<EquilibriumPhase> Phases => _phases;

    /// <summary>Number of present equilibrium phases.</summary>
    public int PhaseCount => _phases.Length;

    /// <summary>True exactly when W is positive and an aqueous phase state is present.</summary>
    public bool HasAqueous => Aqueous != null && W > 0;

    /// <summary>True when the phase-count ceiling was reached while more phase structure was still undecided.</summary>
    public bool PhaseLimitReached { get; }

    /// <summary>The number of spec-root candidates examined, or <see langword="null"/> when not set.</summary>
    public int? SpecRootCount { get; internal init; }

    /// <summary>True when the split's phases were merged into equivalent phases.</summary>
    internal bool HasMergedPhases { get; init; }

    /// <summary>Vapor-liquid equilibrium ratios (y_i / x_i) for each component.</summary>
    public ImmutableArray<double> K { get; }

    /// <summary>Returns whether the equilibrium outer iteration met its tolerance.</summary>
    public bool Converged { get; }

    /// <summary>Returns the number of outer successive-substitution iterations performed.</summary>
    public int Iterations { get; }

    /// <summary>Returns whether the mixture resolved as essentially all liquid (<c>V = 0</c>).</summary>
    public bool IsLiquid => V <= 0;

    /// <summary>Returns whether the mixture resolved as essentially all vapor (<c>V = 1</c>).</summary>
    public bool IsVapor => V >= 1;

    /// <summary>True when both phases are present: <c>0 &lt; V &lt; 1</c> and <c>L &gt; 0</c>.</summary>
    public bool IsTwoPhase => V > 0 && V < 1 && L > 0;

    /// <summary>Molar enthalpy of the mixed stream: the phase-fraction-weighted average of the phase enthalpies (J/mol).</summary>
    public double Enthalpy => Total(s => s.Enthalpy);

    /// <summary>Molar entropy of the mixed stream: the phase-fraction-weighted average of the phase entropies (J/(mol·K)).</summary>
    public double Entropy => Total(s => s.Entropy);

    /// <summary>Molar volume of the mixed stream at the solved state (m³/mol).</summary>
    public double MolarVolume => Total(s => s.MolarVolume);

    /// <summary>Molar internal energy of the mixed stream: the phase-fraction-weighted average of the phase internal energies (J/mol).</summary>
    public double InternalEnergy => Total(s => s.InternalEnergy);

    /// <summary>Returns the phase-fraction-weighted mixture molecular weight.</summary>
    public double MolecularWeight => Total(state => state.Mixture.MolecularWeight);

    /// <summary>Returns the overall mixed-stream density: molecular weight over molar volume.</summary>
    public double Density
    {
        get
        {
            double molarVolume = MolarVolume;
            // The negated test also rejects NaN; zero, negative and infinite volumes throw instead
            // of yielding a density.
            if (!(molarVolume > 0) || !double.IsFinite(molarVolume))
                throw new ArgumentOutOfRangeException(nameof(MolarVolume), molarVolume, "Overall density needs a positive finite molar volume.");
            return MolecularWeight / molarVolume;
        }
    }

    /// <summary>
    /// Packs a two-phase equilibrium into its result: the two phase states, the phase ratios
    /// Ki, and the convergence diagnostics. The liquid fraction is set to
    /// <c>1 - <paramref name="V"/></c> and there is no aqueous phase.
    /// </summary>
    public PhaseEquilibrium(double T, double P, double V, State liquid, State vapor,
        IReadOnlyList<double> K, bool converged, int iterations)
        : this(T, P, vapor, V, liquid, 1 - V, null, 0, Array.Empty<EquilibriumPhase>(),
            K, converged, iterations, false)
    {
    }

    /// <summary>
    /// Vapor and Liquid states are stored even when their fraction is zero. Only phases with a
    /// positive fraction enter Phases, in the order vapor, liquid, extra liquids, aqueous. Extra
    /// liquids are added without a fraction check.
    /// </summary>
    internal PhaseEquilibrium(double T, double P, State vapor, double V, State liquid, double L,
        State? aqueous, double W, IReadOnlyList<EquilibriumPhase> extraLiquids,
        IReadOnlyList<double> K, bool converged, int iterations, bool phaseLimitReached)
    {
        this.T = T;
        this.P = P;
        this.V = V;
        this.L = L;
        this.W = W;
        Vapor = vapor;
        Liquid = liquid;
        Aqueous = aqueous;
        // Copies the caller's list so later changes to it do not reach this result.
        _extraLiquids = ImmutableArray.CreateRange(extraLiquids);
        this.K = CopyK(K);
        Converged = converged;
        Iterations = iterations;
        PhaseLimitReached = phaseLimitReached;

        var phases = new List<EquilibriumPhase>(3 + _extraLiquids.Length);
        if (V > 0) phases.Add(new EquilibriumPhase(vapor, V, PhaseKind.Vapor));
        if (L > 0) phases.Add(new EquilibriumPhase(liquid, L, PhaseKind.Liquid));
        phases.AddRange(_extraLiquids);
        // Same test as HasAqueous and Total, so an aqueous state with W = 0 is stored but neither
        // listed nor weighted.
        if (aqueous != null && W > 0) phases.Add(new EquilibriumPhase(aqueous, W, PhaseKind.Aqueous));
        _phases = ImmutableArray.CreateRange(phases);
    }

    /// <summary>
    /// SpecRootCount and HasMergedPhases are init-only and not constructor parameters. They must be
    /// copied here, or they reset to null and false.
    /// </summary>
    internal PhaseEquilibrium WithConverged(bool converged)
        => new(T, P, Vapor, V, Liquid, L, Aqueous, W, _extraLiquids, K,
            converged, Iterations, PhaseLimitReached)
        { SpecRootCount = SpecRootCount, HasMergedPhases = HasMergedPhases };

    internal ImmutableArray<EquilibriumPhase> PhaseArray => _phases;

    /// <summary>
    /// Rebuilds an equilibrium from a subset of its phases, renormalises those
    /// phase fractions and transfers K/P/T/convergence metadata. The vapour phase fills the
    /// vapour slot, the aqueous phase the aqueous slot, the largest liquid phase the liquid
    /// slot and any further liquid phases are kept as extra liquids.
    /// </summary>
    /// <param name="source">The equilibrium whose phases are being reused.</param>
    /// <param name="phases">A non-empty subset of <see cref="Phases"/>, passed by reference identity.</param>
    /// <returns>A new equilibrium with the selected phase fractions renormalised to one.</returns>
    public static PhaseEquilibrium FromPhases(PhaseEquilibrium source, IReadOnlyList<EquilibriumPhase> phases)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(phases);
        if (phases.Count == 0) throw new ArgumentException("A phase subset needs at least one phase.", nameof(phases));
        // Membership is checked by reference, so an equal-valued phase from another equilibrium or
        // a rebuilt copy is rejected. Duplicates are found the same way.
        for (int i = 0; i < phases.Count; i++)
        {
            var selected = phases[i];
            if (selected == null) throw new ArgumentException("A phase subset cannot contain a null phase.", nameof(phases));
            bool known = false;
            for (int j = 0; j < source.Phases.Count; j++)
            {
                if (!ReferenceEquals(source.Phases[j], selected)) continue;
                known = true;
                break;
            }
            if (!known) throw new ArgumentException("A phase is not part of this equilibrium.", nameof(phases));
            for (int j = 0; j < i; j++)
                if (ReferenceEquals(phases[j], selected))
                    throw new ArgumentException("A phase is listed more than once.", nameof(phases));
        }

        double total = 0.0;
        foreach (var phase in phases) total += phase.Fraction;
        // The negated test also rejects a NaN total.
        if (!(total > 0)) throw new ArgumentException("A phase subset needs a positive fraction.", nameof(phases));

        EquilibriumPhase? vapor = null, aqueous = null;
        var liquids = new List<EquilibriumPhase>();
        foreach (var phase in phases)
        {
            switch (phase.Kind)
            {
                case PhaseKind.Vapor:
                    if (vapor != null) throw new ArgumentException("A subset has more than one vapour phase.", nameof(phases));
                    vapor = phase; break;
                case PhaseKind.Aqueous:
                    if (aqueous != null) throw new ArgumentException("A subset has more than one aqueous phase.", nameof(phases));
                    aqueous = phase; break;
                case PhaseKind.Liquid:
                    liquids.Add(phase); break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(phases), phase.Kind, "Unknown phase kind.");
            }
        }
        // Largest liquid first, so it takes the Liquid slot. List.Sort is unstable, so liquids
        // with equal fractions may come out in any order.
        liquids.Sort((a, b) => b.Fraction.CompareTo(a.Fraction));
        var selectedLiquid = liquids.Count > 0 ? liquids[0] : null;
        var remainingLiquids = new List<EquilibriumPhase>(Math.Max(0, liquids.Count - 1));
        // Extra liquids are rebuilt with renormalised fractions rather than reused.
        for (int i = 1; i < liquids.Count; i++)
            remainingLiquids.Add(new EquilibriumPhase(liquids[i].State, liquids[i].Fraction / total,
                PhaseKind.Liquid));

        // Without a selected vapour the source's vapour state is kept with V = 0, so it stays out
        // of Phases.
        var resultVapor = vapor?.State ?? source.Vapor;
        // With no liquid selected, the aqueous state, or else the source's liquid, fills Liquid as
        // a placeholder with L = 0.
        var resultLiquid = selectedLiquid?.State ?? aqueous?.State ?? source.Liquid;
        var resultAqueous = aqueous?.State;
        // Example: selecting vapour 0.2 and liquid 0.3 gives total 0.5, so V = 0.4 and L = 0.6.
        double resultV = vapor == null ? 0.0 : vapor.Fraction / total;
        double resultL = selectedLiquid == null ? 0.0 : selectedLiquid.Fraction / total;
        double resultW = aqueous == null ? 0.0 : aqueous.Fraction / total;
        // Iterations is reset to 0, and SpecRootCount and HasMergedPhases are left at their
        // defaults.
        return new PhaseEquilibrium(source.T, source.P, resultVapor, resultV, resultLiquid,
            resultL, resultAqueous, resultW, remainingLiquids, source.K, source.Converged, 0,
            source.PhaseLimitReached);
    }

    private static ImmutableArray<double> CopyK(IReadOnlyList<double> k)
    {
        ArgumentNullException.ThrowIfNull(k);
        return ImmutableArray.CreateRange(k);
    }

    private double Total(Func<State, double> property)
    {
        // Fractions are used as stored, with no renormalisation. Example: V = 0.25, L = 0.75,
        // vapour H = 1000 and liquid H = −2000 give 250 − 1500 = −1250 J/mol. Both states are
        // evaluated even when their fraction is zero.
        double value = L * property(Liquid) + V * property(Vapor);
        foreach (var liquid in _extraLiquids) value += liquid.Fraction * property(liquid.State);
        if (Aqueous != null && W > 0) value += W * property(Aqueous);
        return value;
    }

    /// <summary>
    /// Builds both phase states from the given compositions and packs the result.
    /// </summary>
    /// <param name="eos">The mixture's equation of state.</param>
    /// <param name="components">The components in the mixture, in mole-fraction order.</param>
    /// <param name="T">Absolute temperature in K.</param>
    /// <param name="P">Absolute pressure in Pa.</param>
    /// <param name="V">Vapor mole fraction.</param>
    /// <param name="x">Liquid mole fractions.</param>
    /// <param name="y">Vapor mole fractions.</param>
    /// <param name="K">Vapor-liquid ratios.</param>
    /// <param name="converged">Whether the outer iteration met tolerance.</param>
    /// <param name="iterations">The number of outer iterations.</param>
    /// <param name="liquidRoot">Requested liquid-state root.</param>
    /// <param name="vaporRoot">Requested vapor-state root.</param>
    /// <returns>The packed phase equilibrium.</returns>
    internal static PhaseEquilibrium Create(CubicEoS eos, Component[] components,
        double T, double P, double V, double[] x, double[] y, double[] K, bool converged, int iterations,
        Phase liquidRoot = Phase.Liquid, Phase vaporRoot = Phase.Vapor)
    {
        // No copy or validation: both mixtures share the components array and hold x and y
        // directly, so the caller must not reuse those arrays.
        var liquidMixture = Mixture.CreateUnchecked(components, x);
        var vaporMixture = Mixture.CreateUnchecked(components, y);
        var liquid = new State(eos, liquidMixture, T, P, liquidRoot);
        var vapor = new State(eos, vaporMixture, T, P, vaporRoot);

        return new PhaseEquilibrium(T, P, V, liquid, vapor, K, converged, iterations);
    }

    /// <summary>
    /// Written by hand so K and the phase arrays are compared element by element, because
    /// ImmutableArray's own equality compares the underlying array reference. double.Equals treats
    /// NaN as equal to NaN, which keeps equality reflexive. HasMergedPhases takes no part.
    /// </summary>
    public bool Equals(PhaseEquilibrium? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        return T.Equals(other.T)
            && P.Equals(other.P)
            && V.Equals(other.V)
            && L.Equals(other.L)
            && W.Equals(other.W)
            && Converged == other.Converged
            && Iterations == other.Iterations
            && PhaseLimitReached == other.PhaseLimitReached
            && SpecRootCount == other.SpecRootCount
            && SameValues(K, other.K)
            && SameState(Liquid, other.Liquid)
            && SameState(Vapor, other.Vapor)
            && SameState(Aqueous, other.Aqueous)
            && SamePhases(_extraLiquids, other._extraLiquids)
            && SamePhases(_phases, other._phases);
    }

    /// <summary>
    /// Hashes the same members as Equals, with K element by element, so equal results hash alike.
    /// This relies on State's GetHashCode agreeing with State's Equals.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(T);
        hash.Add(P);
        hash.Add(V);
        hash.Add(L);
        hash.Add(W);
        hash.Add(Converged);
        hash.Add(Iterations);
        hash.Add(PhaseLimitReached);
        hash.Add(SpecRootCount);
        hash.Add(K.Length);
        foreach (double value in K) hash.Add(value);
        hash.Add(Liquid);
        hash.Add(Vapor);
        hash.Add(Aqueous);
        AddPhases(ref hash, _extraLiquids);
        AddPhases(ref hash, _phases);
        return hash.ToHashCode();
    }

    public override string ToString()
    {
        // Invariant culture keeps the text the same on every locale; only present phases are
        // listed.
        var culture = CultureInfo.InvariantCulture;
        var builder = new StringBuilder();
        builder.Append("PhaseEquilibrium");
        builder.Append(" { T = ");
        builder.Append(T.ToString(culture));
        builder.Append(", P = ");
        builder.Append(P.ToString(culture));
        for (int i = 0; i < _phases.Length; i++)
        {
            builder.Append(", ");
            builder.Append(_phases[i].Kind.ToString());
            builder.Append(' ');
            builder.Append(_phases[i].Fraction.ToString(culture));
        }
        builder.Append(" }");
        return builder.ToString();
    }

    /// <summary>
    /// Two nulls are equal; a null and a non-null state are not.
    /// </summary>
    private static bool SameState(State? left, State? right)
        => left != null ? left.Equals(right) : right is null;

    private static bool SameValues(ImmutableArray<double> left, ImmutableArray<double> right)
    {
        if (left.Length != right.Length) return false;
        for (int i = 0; i < left.Length; i++)
            if (!left[i].Equals(right[i])) return false;
        return true;
    }

    private static bool SamePhases(ImmutableArray<EquilibriumPhase> left, ImmutableArray<EquilibriumPhase> right)
    {
        if (left.Length != right.Length) return false;
        for (int i = 0; i < left.Length; i++)
        {
            // Order-sensitive: the same phases in a different order are unequal.
            if (left[i].Kind != right[i].Kind
                || !left[i].Fraction.Equals(right[i].Fraction)
                || !SameState(left[i].State, right[i].State))
                return false;
        }
        return true;
    }

    private static void AddPhases(ref HashCode hash, ImmutableArray<EquilibriumPhase> phases)
    {
        // The length goes in first so a list and a longer list sharing its start hash differently.
        hash.Add(phases.Length);
        foreach (var phase in phases)
        {
            hash.Add(phase.Kind);
            hash.Add(phase.Fraction);
            hash.Add(phase.State);
        }
    }
}
