/*
 * Holds one column's working state between solver passes and builds its first guess. The
 * constructors set linear stage pressures and starting slopes. Specs, and then feeds through
 * AddFeed, fill the known rates and the per-stage feed totals. Seed then derives product rates,
 * temperatures, compositions and flows from those totals, so it must run after every AddFeed call.
 * KValue and the two enthalpy helpers read the linearised models that a solver stores in LnK,
 * Slope, Tref, HlRef, HvRef, CpL and CpV. The per-stage memos let a caller reuse a flash answer
 * when its inputs repeat bit for bit.
 */
using Mimebex.Engineering.Thermodynamics.Flash;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>One column's working state between solves: stage pressures, temperatures, compositions and
/// molar flows, the feeds per stage, the linearised K-value and enthalpy models, and per-stage flash memos.</summary>
/// <remarks>
/// <code>
///        hlᵢ = HlRefᵢ + CpLᵢ(Tᵢ − Trefᵢ)
///        hvᵢ = HvRefᵢ + CpVᵢ(Tᵢ − Trefᵢ)
/// </code>
/// </remarks>
internal sealed class ColumnWorkspace
{
    internal const double TemperatureTolerance = 0.05;

    internal const double EnthalpyTolerance = 10;

    internal const double ComponentTolerance = 1e-4;

    /// <summary>
    /// Applies the first operating spec and then the second. If both have the same kind, the second
    /// value overwrites the first.
    /// </summary>
    internal ColumnWorkspace(string name, ColumnSpec spec, IFluidPackage package, int components)
        : this(name, spec.Stages, spec.Condenser, spec.TopPressure, spec.BottomPressure, package, components)
    {
        Take(spec.First);
        ColumnOperatingSpec? second = spec.Second;
        if (second is not null) Take(second);
    }

    /// <summary>
    /// Builds a column with no condenser and marks it as having no reboiler. Seed then uses its
    /// feed-vapour and flash-based guesses.
    /// </summary>
    internal ColumnWorkspace(string name, int stages, double topPressure, double bottomPressure, IFluidPackage package, int components)
        : this(name, stages, CondenserKind.None, topPressure, bottomPressure, package, components)
        => NoReboiler = true;

    private ColumnWorkspace(string name, int stages, CondenserKind condenser, double topPressure, double bottomPressure, IFluidPackage package, int components)
    {
        Name = name; Condenser = condenser; Package = package;
        // Saturation work uses the package's two-phase model when it offers one, and otherwise the
        // package itself.
        SaturationPackage = package is ITwoPhasePackage two ? two.TwoPhase : package;
        N = stages; C = components;
        P = new double[N]; T = new double[N];
        L = new double[N]; V = new double[N];
        X = Rows(); Y = Rows(); Feed = Rows();
        FeedMoles = new double[N]; FeedEnthalpy = new double[N];
        LnK = Rows(); Slope = Rows();
        Tref = new double[N]; HlRef = new double[N]; HvRef = new double[N];
        CpL = new double[N]; CpV = new double[N];
        LiquidRatio = new double[N]; NegativeFraction = new double[N];
        ComponentFeed = new double[C]; LiquidFeed = new double[C];
        // The mesh scratch is sized from N and C and is told whether the condenser is total.
        Mesh = new ColumnMesh.Scratch(N, C, Total); Memos = new StageFlashMemo[N];

        for (int i = 0; i < N; i++) Memos[i] = new StageFlashMemo();

        // Guards the division for a single-stage column, where N - 1 would be zero.
        int span = Math.Max(N - 1, 1);
        for (int i = 0; i < N; i++)
        {
            // Pressure runs linearly from top to bottom. For example, with top 100, bottom 130 and
            // N = 4, the stages get 100, 110, 120 and 130.
            P[i] = topPressure + ((bottomPressure - topPressure) * i / span);
            // Starting values for the heat-capacity slopes and ln K slopes, kept until a solver
            // refits the models.
            CpL[i] = 150; CpV[i] = 80;
            for (int j = 0; j < C; j++) Slope[i][j] = -4000;
        }
    }

    internal string Name { get; }
    internal CondenserKind Condenser { get; }
    internal bool NoReboiler { get; }
    internal double FeedVapour { get; private set; }
    internal IFluidPackage Package { get; }
    internal IFluidPackage SaturationPackage { get; }
    internal int N { get; }
    internal int C { get; }

    internal double[] P { get; }
    internal double[] T { get; }
    internal double[] L { get; }
    internal double[] V { get; }
    internal double[][] X { get; }
    internal double[][] Y { get; }
    internal double[][] Feed { get; }
    internal double[] FeedMoles { get; }
    internal double[] FeedEnthalpy { get; }
    internal double[][] LnK { get; }
    internal double[][] Slope { get; }
    internal double[] Tref { get; }
    internal double[] HlRef { get; }
    internal double[] HvRef { get; }
    internal double[] CpL { get; }
    internal double[] CpV { get; }
    internal double[] LiquidRatio { get; }
    internal double[] NegativeFraction { get; }
    internal double[] ComponentFeed { get; }
    internal double[] LiquidFeed { get; }
    internal StageFlashMemo[] Memos { get; }
    internal ColumnMesh.Scratch Mesh { get; }
    internal ColumnNewton.Scratch? Newton { get; set; }
    internal double TotalFeed { get; set; }
    internal double D { get; set; }
    internal double B { get; set; }
    internal double R { get; set; }
    internal double Boilup { get; set; }
    internal double Qc { get; set; }
    internal double Qr { get; set; }
    internal double Residual { get; set; }
    internal double EnthalpyResidual { get; set; }
    internal int Outers { get; set; }
    internal double NewtonResidual { get; set; }

    internal bool RefluxKnown { get; private set; }
    internal bool BoilupKnown { get; private set; }
    internal bool DistillateKnown { get; private set; }
    internal bool BottomsKnown { get; private set; }

    internal double RefluxSpec { get; private set; }
    internal double BoilupSpec { get; private set; }
    internal double DistillateSpec { get; private set; }
    internal double BottomsSpec { get; private set; }

    internal const int MaxOuter = 100;

    internal const int SteadyOuter = 40;

    internal const int MaxInner = 30;

    internal bool Total => Condenser == CondenserKind.Total;

    internal bool NoCondenser => Condenser == CondenserKind.None;

    internal double LiquidEnthalpy(int stage) => HlRef[stage] + CpL[stage] * (T[stage] - Tref[stage]);

    internal double VaporEnthalpy(int stage) => HvRef[stage] + CpV[stage] * (T[stage] - Tref[stage]);

    internal double KValue(int stage, int component)
    {
        // ln K is taken as LnK + Slope·(1/T − 1/Tref) and clamped to ±20 so that Math.Exp stays
        // finite and nonzero.
        double ln = LnK[stage][component] + Slope[stage][component] * (1.0 / T[stage] - 1.0 / Tref[stage]);
        if (ln > 20) ln = 20;
        if (ln < -20) ln = -20;
        return Math.Exp(ln);
    }

    internal double FeedBelow(int stage)
    {
        double below = 0;
        // Sums only the stages with a higher index than the given stage; the stage's own feed is
        // excluded.
        for (int i = stage + 1; i < N; i++) below += FeedMoles[i];
        return below;
    }

    internal double FeedEnthalpyFlow(int stage) => FeedMoles[stage] * FeedEnthalpy[stage];

    /// <summary>
    /// Accumulates a stream into one stage. Several calls on the same stage are mixed by moles.
    /// </summary>
    internal void AddFeed(int stage, MaterialStream stream)
    {
        FeedMoles[stage] += stream.TotalMolarFlow;
        // Recovers the flow that was on the stage before this stream was added.
        double existing = FeedMoles[stage] - stream.TotalMolarFlow;
        double total = FeedMoles[stage];
        // Molar-weighted mixing of enthalpy. For example, 10 mol/s at 100 plus 30 mol/s at 200
        // gives (1000 + 6000) / 40 = 175. A stage left with no flow gets 0.
        FeedEnthalpy[stage] = total > 0 ? (existing * FeedEnthalpy[stage] + stream.TotalMolarFlow * stream.Enthalpy) / total : 0;
        for (int j = 0; j < C; j++) { Feed[stage][j] += stream.MolarFlows[j]; ComponentFeed[j] += stream.MolarFlows[j]; }
        TotalFeed += stream.TotalMolarFlow;
        // The vapour fraction is clamped to [0, 1] before it weights FeedVapour and the liquid
        // share.
        double vapour = Math.Clamp(stream.Equilibrium.V, 0.0, 1.0);
        FeedVapour += stream.TotalMolarFlow * vapour;
        if (vapour < 1.0)
        {
            // Adds the liquid part of the stream, by component, only when the equilibrium reports
            // a condensed state. An all-vapour stream adds nothing.
            double[]? liquid = PhaseRoles.CondensedState(stream.Equilibrium)?.Mixture.GetMoleFractions();
            if (liquid is not null)
                for (int j = 0; j < C; j++) LiquidFeed[j] += stream.TotalMolarFlow * (1.0 - vapour) * liquid[j];
        }
    }

    internal void Seed(double feedTemperature)
    {
        // The negated test also rejects a NaN total.
        if (!(TotalFeed > 0)) throw new ColumnSolveException(Name, ColumnNotConvergedReason.SpecInfeasible, Name + " has no feed flow.");

        // Distillate comes from, in order: the distillate spec, the feed minus the bottoms spec,
        // the feed vapour clamped to between 5% and 95% of the feed when there is no reboiler, or
        // 30% of the feed. For example, feed 100 with FeedVapour 2 gives D = 5.
        D = DistillateKnown ? DistillateSpec : BottomsKnown ? TotalFeed - BottomsSpec : NoReboiler ? Math.Clamp(FeedVapour, TemperatureTolerance * TotalFeed, 0.95 * TotalFeed) : 0.3 * TotalFeed;
        B = TotalFeed - D;
        R = RefluxKnown ? RefluxSpec : 1.5;
        // Both product rates must be strictly positive, which rules out specs that consume the
        // whole feed.
        if (!(D > 0) || !(B > 0)) throw new ColumnSolveException(Name, ColumnNotConvergedReason.SpecInfeasible, $"{Name} product rates leave no distillate or no bottoms. The feed is {TotalFeed:G6} mol/s.");

        double liquidTotal = LiquidFeed.Sum();
        // The starting liquid composition is the flash-based absorber guess when there is no
        // reboiler. Otherwise it is the normalised liquid feed, or null, which falls back to the
        // overall feed composition.
        double[]? absorberX = NoReboiler ? AbsorberLiquid(feedTemperature) : liquidTotal > 0 ? LiquidFeed.Select(v => v / liquidTotal).ToArray() : null;
        for (int i = 0; i < N; i++)
        {
            // With a reboiler, temperatures ramp by 30 over the column, starting 10 below the
            // feed. For N = 4 and a feed at 350, this gives 340, 350, 360 and 370. Without a
            // reboiler, every stage starts at the feed temperature.
            T[i] = NoReboiler ? feedTemperature : feedTemperature - EnthalpyTolerance + 30.0 * i / Math.Max(N - 1, 1);
            // The starting temperature is floored at 80.
            if (T[i] < 80) T[i] = 80;
            for (int j = 0; j < C; j++) X[i][j] = absorberX is null ? ComponentFeed[j] / TotalFeed : absorberX[j];
        }
        // Flows start constant down the column. Without a reboiler, V = D and L = B; with one, V =
        // (R+1)·D and L = R·D.
        for (int i = 0; i < N; i++) { V[i] = NoReboiler ? D : (R + 1.0) * D; L[i] = NoReboiler ? B : R * D; }
        // A total condenser sends no vapour from the top stage.
        if (Total) V[0] = 0;
    }

    private double[] AbsorberLiquid(double temperature)
    {
        double[] feed = new double[C];
        for (int j = 0; j < C; j++) feed[j] = ComponentFeed[j] / TotalFeed;
        try
        {
            // Flashes the overall feed at the given temperature and at the mean of the top and
            // bottom pressures.
            var flash = UnitFlash.Flash(Package, new FlashSpec.TP(temperature, 0.5 * (P[0] + P[N - 1])), feed);
            // The condensed-phase composition is used only from a converged flash that shows both
            // vapour and condensed phases.
            if (flash.Converged && PhaseRoles.HasVapourAndCondensed(flash) && PhaseRoles.CondensedState(flash) is { } condensed) return condensed.Mixture.GetMoleFractions().ToArray();
        }
        catch (Exception error) when (error is ArgumentException or InvalidOperationException) { }
        double liquid = LiquidFeed.Sum();
        // With no liquid feed, the overall feed composition is returned.
        if (!(liquid > 0)) return feed;
        double[] guess = new double[C];
        for (int j = 0; j < C; j++) guess[j] = LiquidFeed[j] / liquid;
        return guess;
    }

    private double[][] Rows()
    {
        double[][] matrix = new double[N][];
        for (int i = 0; i < N; i++) matrix[i] = new double[C];
        return matrix;
    }

    private void Take(ColumnOperatingSpec spec)
    {
        switch (spec.Kind)
        {
            case ColumnSpecificationKind.RefluxRatio: RefluxKnown = true; RefluxSpec = spec.Value; break;
            case ColumnSpecificationKind.BoilupRatio: BoilupKnown = true; BoilupSpec = spec.Value; break;
            case ColumnSpecificationKind.DistillateRate: DistillateKnown = true; DistillateSpec = spec.Value; break;
            // Any kind other than the three named above is taken as a bottoms rate.
            default: BottomsKnown = true; BottomsSpec = spec.Value; break;
        }
    }

    internal sealed class StageFlashMemo
    {
        private readonly Question _bubble = new();

        private readonly Question _split = new();

        internal Question Bubble => _bubble;

        internal Question Split => _split;

        /// <summary>
        /// Caches one flash answer together with the exact inputs that produced it. Answers is true
        /// only when every input matches the stored one.
        /// </summary>
        internal sealed class Question
        {
            private Thermodynamics.Models.PhaseEquilibrium? _answer; private double _first, _second, _third; private bool _seeded;
            private double[] _composition = Array.Empty<double>(), _seed = Array.Empty<double>();

            internal bool Answers(double first, double second, double third, ReadOnlySpan<double> composition, IReadOnlyList<double>? seed)
                => _answer is not null && Same(_first, first) && Same(_second, second) && Same(_third, third)
                    && Same(_composition, composition) && SameSeed(_seed, _seeded, seed);

            /// <summary>
            /// Copies the composition and seed, so later changes to the caller's buffers cannot
            /// alter the stored key.
            /// </summary>
            internal void Hold(double first, double second, double third, ReadOnlySpan<double> composition, IReadOnlyList<double>? seed, Thermodynamics.Models.PhaseEquilibrium answer)
            { _first = first; _second = second; _third = third; _composition = composition.ToArray(); _seed = seed is null ? Array.Empty<double>() : seed.ToArray(); _seeded = seed is not null; _answer = answer; }

            internal Thermodynamics.Models.PhaseEquilibrium? Answer => _answer;

            /// <summary>
            /// Compares raw bits: NaN matches a NaN with the same bits, while 0.0 and -0.0 count as
            /// different.
            /// </summary>
            private static bool Same(double left, double right) => BitConverter.DoubleToInt64Bits(left) == BitConverter.DoubleToInt64Bits(right);

            private static bool Same(ReadOnlySpan<double> left, ReadOnlySpan<double> right)
            {
                if (left.Length != right.Length) return false;
                for (int i = 0; i < left.Length; i++) if (!Same(left[i], right[i])) return false;
                return true;
            }

            private static bool SameSeed(double[] left, bool seeded, IReadOnlyList<double>? right)
            {
                // A null seed and an empty seed are kept apart. A call without a seed matches only
                // an answer that was held without one.
                if (!seeded) return right is null;
                if (right is null || left.Length != right.Count) return false;
                for (int i = 0; i < left.Length; i++) if (!Same(left[i], right[i])) return false;
                return true;
            }
        }
    }
}
