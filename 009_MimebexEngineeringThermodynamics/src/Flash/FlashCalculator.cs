/*
 * Solves pressure–temperature phase splits of one feed with one cubic equation of state and
 * returns a PhaseEquilibrium. A TP solve enters the private Calculate(T, P, warmK). It runs up to
 * three passes of CalculatePass and keeps the first result that closes the feed's mass balance.
 * Each pass borrows a FlashScratch and fills per-component a(T) and b. It then runs either a
 * stability analysis followed by FlashUnstable's chain of successive-substitution attempts, or a
 * Wilson single-phase screen followed by one two-phase solve. With more than two allowed phases,
 * results go on to Multiphase. FlashTwoPhaseCore is the shared Rachford–Rice and fugacity-ratio
 * iteration, and it records its last fixed-root state in the scratch for the later repair steps.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Collections.Immutable;
using System.Linq;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Flash
{
    /// <summary>
    /// Pressure–temperature flash for cubic equations of state.
    ///
    /// The solver follows the successive-substitution formulation given by
    /// Michelsen (1982a), Michelsen (1982b) and Wilson (1968):
    ///
    ///     K_i = φ_iL / φ_iV  and  x_i = z_i / (1 + V (K_i − 1))
    ///
    /// Fugacity coefficients come from the supplied cubic equation of state; Wilson's
    /// correlation gives the initial K-values.
    /// </summary>
    public partial class FlashCalculator
    {
        private readonly CubicEoS _eos;
        private readonly Mixture _feed;
        private readonly FlashOptions _options;
        private readonly int _maxPhases;

        /// <summary>Water's index in the feed, as FlashOptions reports it.</summary>
        private readonly int _waterIndex;

        /// <summary>
        /// Number of CalculatePass runs on this instance; written with Interlocked and read with
        /// Volatile so concurrent solves on one calculator are all counted.
        /// </summary>
        private int _ptFlashCount;

        /// <summary>
        /// Extrapolation fires on every fifth accelerated iteration, when iter % 5 == 4.
        /// </summary>
        private const int AccelerationInterval = 5;
        /// <summary>
        /// A converged split whose largest |ln K| is below this is treated as the trivial solution,
        /// where both phases equal the feed, and is rejected by IsAcceptedSplit.
        /// </summary>
        private const double TrivialLnKTolerance = 0.0001;
        /// <summary>
        /// Largest and smallest compressibility roots closer than this count as one root in
        /// SingleCubicRoot.
        /// </summary>
        private const double CoincidentRootZ = 1e-08;
        /// <summary>
        /// Margin by which the vapour's phase identification value must exceed the liquid's before
        /// OrientVapourToLessLiquidLike exchanges the phases.
        /// </summary>
        private const double ExchangedPhaseGap = 0.001;
        /// <summary>
        /// Slack allowed when a split's Gibbs energy is compared with the feed's in
        /// IsAcceptedSplit.
        /// </summary>
        private const double GibbsTolerance = 1e-09;
        /// <summary>
        /// Serves as the presence threshold for a mole fraction, as the absolute per-component
        /// tolerance of both ClosesBalance checks, and as three of the cutoffs handed to
        /// MichelsenStability.Analyze.
        /// </summary>
        private const double PresentComponentCutoff = 1e-10;
        private const double GibbsRepairMargin = 4.3000000000000005e-09;
        private const int LocalMultiphaseBudget = 12;
        private const double LocalSaturationReach = 0.15;
        private const double LocalTemperatureReach = 0.03;
        private const double LocalVapourFractionTolerance = 1e-06;
        private const int LocalSaturationBudget = 1000;
        private const double RetryRelaxation = 0.5;
        private const double UnstableTrialSum = 1e-06;
        private const double MultiphaseGibbsDecrease = 1e-12;
        private const int NewtonSplitSteps = 120;
        private const int NewtonSplitStall = 40;
        private const double NewtonSplitTarget = 1e-12;
        private const double NewtonSplitTolerance = 1e-09;
        private const double NewtonSplitNear = 1e-06;
        private const double MinimumCurvatureSlack = 1e-08;

        private ConcurrentDictionary<double, double> _saturationPressureByT;
        private ConcurrentDictionary<double, double> _saturationTemperatureByP;

        private const int SaturationCacheLimit = 4096;
        private const double SpecRelativeTolerance = 1e-08;
        private const double UvRelativeTolerance = 1e-07;
        private const int UvNewtonMaxIterations = 25;
        private const int InteriorPolishFactor = 40;
        private const int MaxInteriorPolishes = 16;

        /// <summary>
        /// Separate calculator whose flashes are added into PtFlashCount; when it is null it
        /// contributes zero.
        /// </summary>
        private FlashCalculator _polisher;

        private const int VapourFractionSamples = 64;
        private const double EdgeRelativeWidth = 1e-12;
        private const int GapRefinement = 8;
        private const double EdgeAcceptWidth = 1e-06;
        private const int BubbleRootIterations = 60;
        private const double BubbleRootPressureTolerance = 1e-09;
        private const double TurningPointWidth = 1e-07;

        public CubicEoS EoS
        {
            get { return _eos; }
        }

        public Mixture Feed
        {
            get { return _feed; }
        }

        public FlashOptions Options
        {
            get { return _options; }
        }

        public FlashCalculator(CubicEoS eos, Mixture feed, FlashOptions options = null)
        {
            _eos = eos ?? throw new ArgumentNullException(nameof(eos));
            _feed = feed ?? throw new ArgumentNullException(nameof(feed));
            // A null options argument falls back to FlashOptions.Auto, which is then validated
            // against the feed's component count like any other options.
            _options = options ?? FlashOptions.Auto;
            _options.Validate(feed.N);
            // _maxPhases later decides two things: whether results go on to Multiphase (above two)
            // and whether FlashUnstable tries its rescaled trials (exactly two).
            _maxPhases = _options.ResolveMaxPhases(feed.ComponentsArray, feed.MoleFractionsArray);
            _waterIndex = FlashOptions.WaterIndex(feed.ComponentsArray);
            // The equation of state must agree with the feed before any flash runs, so a mismatch
            // surfaces at construction rather than inside a solve.
            eos.ValidateConsistentWith(feed);
        }

        public static PhaseEquilibrium CalculateDefault(
            CubicEoS eos,
            Mixture feed,
            double T,
            double P,
            FlashOptions options = null)
        {
            System.ArgumentNullException.ThrowIfNull(eos);
            System.ArgumentNullException.ThrowIfNull(feed);
            // One-shot helper: a fresh calculator per call, a TP spec and no guess, so there is no
            // warm start.
            return new FlashCalculator(eos, feed, options).Calculate(new FlashSpec.TP(T, P), null);
        }

        public static FlashCalculator For(EosFluid fluid, FlashOptions options = null)
        {
            System.ArgumentNullException.ThrowIfNull(fluid);
            // The fluid supplies both the equation of state and the mixture, so the two come from
            // the same model.
            var model = fluid.ToModel();
            return new FlashCalculator(model.EoS, model.Mixture, options);
        }

        /// <summary>
        /// Pressure–temperature flash. A <paramref name="guess"/> with K-values warms the
        /// iteration; a warm result counts only when it is an equilibrium, otherwise the
        /// cold path runs.
        /// </summary>
        private PhaseEquilibrium CalculateTp(double T, double P, FlashGuess guess)
        {
            // Without a guess, or with a guess carrying no K-values, only the cold path runs.
            if (guess == null)
            {
                return Calculate(T, P, null);
            }

            // The guess's K-values are checked against the feed size before they are used.
            guess.ValidateK(_feed.N);
            if (guess.K == null)
            {
                return Calculate(T, P, null);
            }

            // When the warm result is not an equilibrium, the cold solve runs in full as well, so
            // a rejected warm start costs one extra solve and adds its passes to PtFlashCount.
            var warm = Calculate(T, P, guess.K.ToArray());
            return IsEquilibrium(warm) ? warm : Calculate(T, P, null);
        }

        /// <summary>
        /// Every pass of a solve, including its retries, plus every flash of the
        /// multiphase polisher.
        /// </summary>
        internal int PtFlashCount
        {
            get
            {
                // Includes the polisher's count recursively, so nested polishers are summed too.
                return Volatile.Read(ref _ptFlashCount) + (_polisher?.PtFlashCount ?? 0);
            }
        }

        /// <summary>The TP calculation from warm K-values, or from none.</summary>
        private PhaseEquilibrium Calculate(double T, double P, double[] warmK)
        {
            // T and P are checked against the equation-of-state bounds before any pass is counted.
            ValidateState(T, P);

            // Every reported result is checked against the feed's mass balance.
            double[] z = _feed.MoleFractionsArray;

            // Pass 1 — the solver's own acceptance.
            var first = CalculatePass(T, P, warmK, repairing : false);
            if (ClosesBalance(first, z))
            {
                return RepairReportedStates(first, T, P, z);
            }

            // Pass 2 — the same, repairing a converged split that misses the balance.
            var second = CalculatePass(T, P, warmK, repairing : true);
            // Converged is required explicitly here because ClosesBalance alone would accept an
            // unconverged second pass.
            if (second.Converged && ClosesBalance(second, z))
            {
                return RepairReportedStates(second, T, P, z);
            }

            // Pass 3 — repairing, with the active set re-projected; its result counts only
            // when it converges and closes the balance.
            var relaxed = CalculatePass(T, P, warmK, repairing : true, activeSet : true);
            // The second pass is not considered at this point: SelectFallback chooses between the
            // first pass and the relaxed pass, so a failed relaxed pass reports the first pass
            // marked unconverged.
            return RepairReportedStates(SelectFallback(first, relaxed, z), T, P, z);
        }

        /// <summary>
        /// Chooses the fallback a failed primary pass reports.
        /// </summary>
        internal static PhaseEquilibrium SelectFallback(
            PhaseEquilibrium answer,
            PhaseEquilibrium fallback,
            double[] z)
        {
            // The fallback is used only when it both converged and closes the balance; otherwise
            // the primary answer is returned with Converged set to false, keeping its phases.
            if (!fallback.Converged || !ClosesBalance(fallback, z))
            {
                return answer.WithConverged(false);
            }

            return fallback;
        }

        private static bool ClosesBalance(PhaseEquilibrium answer, double[] z)
        {
            // Only converged answers are tested; an unconverged one passes by definition.
            if (!answer.Converged)
            {
                return true;
            }

            int n = z.Length;
            var phases = answer.PhaseArray;

            // Rebuilds each feed fraction as Σ_j Fraction_j·x_ij. For example, z = [0.6, 0.4] with
            // liquid fraction 0.5 at x = [0.8, 0.2] and vapour fraction 0.5 at y = [0.4, 0.6]
            // gives 0.6 and 0.4, which passes.
            for (int i = 0; i < n; i++)
            {
                double total = 0.0;

                for (int j = 0; j < phases.Length; j++)
                {
                    EquilibriumPhase phase = phases[j];
                    total += phase.Fraction * phase.State.Mixture.MoleFractionsArray[i];
                }

                // The comparison is written negated so that a NaN total fails the balance instead
                // of passing it.
                if (!(Math.Abs(total - z[i]) <= FlashCalculator.PresentComponentCutoff))
                {
                    return false;
                }
            }

            return true;
        }

        private PhaseEquilibrium CalculatePass(double T, double P, double[] warmK, bool repairing, bool activeSet = false)
        {
            // Counted atomically so that PtFlashCount sees every pass.
            Interlocked.Increment(ref _ptFlashCount);

            double[] z = _feed.MoleFractionsArray;
            Component[] components = _feed.ComponentsArray;
            int n = z.Length;

            // The scratch is released in the finally block on every exit, including exceptions, so
            // nothing in it may be relied on after the pass returns.
            FlashScratch scratch = FlashScratch.Take(n, _maxPhases);
            scratch.Repairing = repairing;
            scratch.ReprojectActiveSet = activeSet;
            try
            {
                // a(T) and b per component, filled once for the whole pass.
                _eos.FillComponentA(T, scratch.A);
                _eos.FillComponentB(scratch.B);

                if (_options.UseMichelsenStability)
                {
                    int maxPhases = _maxPhases;
                    // The stability test returns whether the feed is stable, whether it looks
                    // vapour-like, the feed's residual Gibbs energy and trial K-values, which
                    // FlashUnstable reuses.
                    StabilityResult stability = MichelsenStability.Analyze(
                        _eos,
                        _feed,
                        T,
                        P,
                        scratch,
                        maxPhases == 2,
                        FlashCalculator.PresentComponentCutoff,
                        FlashCalculator.PresentComponentCutoff,
                        FlashCalculator.PresentComponentCutoff,
                        FlashCalculator.LocalSaturationBudget,
                        true);

                    // A stable feed is packed as a single phase without iteration; with more than
                    // two allowed phases it still goes through Multiphase.
                    if (stability.IsStable)
                    {
                        PhaseEquilibrium single = CreateSinglePhasePack(components, T, P, z, n, stability.IsVaporLike);
                        return maxPhases > 2
                            ? Multiphase(single, components, T, P, z, maxPhases, scratch)
                            : single;
                    }

                    // An unstable feed goes through FlashUnstable's chain of attempts, and then
                    // through Multiphase when more than two phases are allowed.
                    PhaseEquilibrium unstable = FlashUnstable(components, T, P, z, n, stability, warmK, scratch);
                    return maxPhases > 2
                        ? Multiphase(unstable, components, T, P, z, maxPhases, scratch)
                        : unstable;
                }

                // Without stability analysis, the Wilson K-values first screen out a clearly
                // single-phase feed.
                if (TryLegacyWilsonSinglePhase(components, T, P, z, n, out PhaseEquilibrium legacySingle))
                {
                    return legacySingle;
                }

                // warmK is cloned because FlashTwoPhaseCore overwrites its K array in place, and
                // the caller's warm values are reused on later passes.
                double[] initialK = (double[])warmK?.Clone() ?? WilsonK.Estimate(T, P, components);
                return FlashTwoPhase(components, T, P, z, n, initialK, scratch);
            }
            finally
            {
                scratch.Release();
            }
        }

        /// <summary>
        /// Tries the warm start, the Wilson estimate and the stability trials — first with
        /// the fixed liquid and vapour roots, then with stable roots — and reports the first
        /// split the Gibbs test accepts; otherwise the first two-phase fallback, unconverged.
        /// </summary>
        private PhaseEquilibrium FlashUnstable(
            Component[] components,
            double T,
            double P,
            double[] z,
            int n,
            StabilityResult stability,
            double[] warmK,
            FlashScratch scratch)
        {
            // Feed reference Gibbs energy: ideal mixing Σ z ln z plus the residual part the
            // stability analysis computed; each candidate split must not exceed it.
            double feedGibbs = IdealMixingGibbs(z) + stability.FeedResidualGibbs;
            int extraIterations = 0;
            // These four names alias scratch arrays and are only workspace for IsAcceptedSplit;
            // they are overwritten by each check.
            double[] candidate = scratch.A;
            double[] force = scratch.B;
            double[] lnPhiFeed = scratch.PhiL;
            double[] lnPhi = scratch.PhiV;

            // The previous point's split, when the warm start produced one.
            if (warmK != null)
            {
                // Every attempt receives a cloned K array, because the solver overwrites it and
                // the same warm or trial values are tried again later with stable roots.
                PhaseEquilibrium warmSplit = FlashTwoPhase(
                    components,
                    T,
                    P,
                    z,
                    n,
                    (double[])warmK.Clone(),
                    scratch,
                    accelerate : true);
                if (IsAcceptedSplit(warmSplit, T, P, feedGibbs, candidate, force, lnPhiFeed, lnPhi))
                {
                    return warmSplit;
                }

                // Iterations of the failed warm attempt are carried forward, so a Wilson success
                // reports the total effort.
                extraIterations = warmSplit.Iterations;
            }

            // The Wilson estimate.
            PhaseEquilibrium wilsonSplit = FlashTwoPhase(
                components,
                T,
                P,
                z,
                n,
                WilsonK.Estimate(T, P, components),
                scratch,
                accelerate : true);
            if (IsAcceptedSplit(wilsonSplit, T, P, feedGibbs, candidate, force, lnPhiFeed, lnPhi))
            {
                // When no warm attempt ran, the Wilson split is returned as is; otherwise it is
                // rebuilt with the combined iteration count.
                return extraIterations == 0
                    ? wilsonSplit
                    : new PhaseEquilibrium(
                        wilsonSplit.T,
                        wilsonSplit.P,
                        wilsonSplit.V,
                        wilsonSplit.Liquid,
                        wilsonSplit.Vapor,
                        wilsonSplit.K,
                        true,
                        extraIterations + wilsonSplit.Iterations);
            }

            // The Wilson split is the default fallback; the first later attempt that is two-phase
            // replaces it, but only while the fallback is not yet two-phase.
            PhaseEquilibrium fallbackTwoPhase = wilsonSplit;
            int usedIterations = extraIterations + wilsonSplit.Iterations;

            // The stability trials with the fixed roots.
            foreach (double[] trial in stability.TrialKValues)
            {
                PhaseEquilibrium trialSplit = FlashTwoPhase(
                    components,
                    T,
                    P,
                    z,
                    n,
                    (double[])trial.Clone(),
                    scratch,
                    accelerate : true);
                usedIterations += trialSplit.Iterations;
                if (IsAcceptedSplit(trialSplit, T, P, feedGibbs, candidate, force, lnPhiFeed, lnPhi))
                {
                    return trialSplit;
                }

                if (!fallbackTwoPhase.IsTwoPhase && trialSplit.IsTwoPhase)
                {
                    fallbackTwoPhase = trialSplit;
                }
            }

            // The warm start again, with stable roots.
            if (warmK != null)
            {
                // Second round: the same warm start, Wilson estimate and trials, with the roots
                // chosen per phase by FugacityForSlot instead of fixed.
                PhaseEquilibrium warmSplit = FlashTwoPhase(
                    components,
                    T,
                    P,
                    z,
                    n,
                    (double[])warmK.Clone(),
                    scratch,
                    stableRoots : true,
                    accelerate : true);
                usedIterations += warmSplit.Iterations;
                if (IsAcceptedSplit(warmSplit, T, P, feedGibbs, candidate, force, lnPhiFeed, lnPhi))
                {
                    return warmSplit;
                }

                if (!fallbackTwoPhase.IsTwoPhase && warmSplit.IsTwoPhase)
                {
                    fallbackTwoPhase = warmSplit;
                }
            }

            PhaseEquilibrium stableWilson = FlashTwoPhase(
                components,
                T,
                P,
                z,
                n,
                WilsonK.Estimate(T, P, components),
                scratch,
                stableRoots : true,
                accelerate : true);
            usedIterations += stableWilson.Iterations;
            if (IsAcceptedSplit(stableWilson, T, P, feedGibbs, candidate, force, lnPhiFeed, lnPhi))
            {
                return stableWilson;
            }

            if (!fallbackTwoPhase.IsTwoPhase && stableWilson.IsTwoPhase)
            {
                fallbackTwoPhase = stableWilson;
            }

            foreach (double[] trial in stability.TrialKValues)
            {
                PhaseEquilibrium trialSplit = FlashTwoPhase(
                    components,
                    T,
                    P,
                    z,
                    n,
                    (double[])trial.Clone(),
                    scratch,
                    stableRoots : true,
                    accelerate : true);
                usedIterations += trialSplit.Iterations;
                if (IsAcceptedSplit(trialSplit, T, P, feedGibbs, candidate, force, lnPhiFeed, lnPhi))
                {
                    return trialSplit;
                }

                if (!fallbackTwoPhase.IsTwoPhase && trialSplit.IsTwoPhase)
                {
                    fallbackTwoPhase = trialSplit;
                }
            }

            // With two phases at most: the trials rescaled to balance Σ z·K against Σ z/K.
            if (_maxPhases == 2)
            {
                // The rescaled trials run only when exactly two phases are allowed.
                foreach (double[] trial in stability.TrialKValues)
                {
                    double lessVolatile = 0.0;
                    double moreVolatile = 0.0;
                    for (int i = 0; i < n; i++)
                    {
                        lessVolatile += z[i] * trial[i];
                        moreVolatile += z[i] / trial[i];
                    }

                    // Scaling K by r = √(Σz/K ÷ Σz·K) makes Σz·K and Σz/K equal. For example, Σz·K
                    // = 4 and Σz/K = 1 give r = 0.5, and both sums become 2. Clamping keeps each K
                    // within [1e-30, 1e30].
                    double rescale = Math.Sqrt(moreVolatile / lessVolatile);
                    var adjusted = trial.Select(k =>
                        Math.Clamp(k * rescale, 1e-30, 1e30)).ToArray();

                    PhaseEquilibrium adjustedSplit = FlashTwoPhase(
                        components,
                        T,
                        P,
                        z,
                        n,
                        adjusted,
                        scratch,
                        stableRoots : true,
                        accelerate : true);
                    // A rescaled split must pass the Gibbs test and also IsStableRecovery: both
                    // phases present, in equilibrium and each stable on its own.
                    if (IsAcceptedSplit(adjustedSplit, T, P, feedGibbs, candidate, force, lnPhiFeed, lnPhi) &&
                        IsStableRecovery(adjustedSplit, z, T, P))
                    {
                        // A split already in fugacity equilibrium for every feed component is
                        // returned directly; otherwise HoldRecovery may still accept it after
                        // repair.
                        if (HistoricalGapPasses(adjustedSplit, z))
                        {
                            return adjustedSplit;
                        }

                        PhaseEquilibrium recovered = HoldRecovery(adjustedSplit, z, T, P, scratch);
                        if (recovered != null)
                        {
                            return recovered;
                        }
                    }
                }
            }

            // No attempt was accepted: the fallback's phases are reported unconverged, with the
            // iterations of every attempt added together.
            return new PhaseEquilibrium(
                fallbackTwoPhase.T,
                fallbackTwoPhase.P,
                fallbackTwoPhase.V,
                fallbackTwoPhase.Liquid,
                fallbackTwoPhase.Vapor,
                fallbackTwoPhase.K,
                false,
                usedIterations);
        }

        /// <summary>
        /// Confirms a recovered split: every component present in the feed must be present in
        /// a phase, every component present in both phases must satisfy
        /// ln x_iL + ln φ_iL = ln x_iV + ln φ_iV within 100× the tolerance, and both phases
        /// must be stable on their own.
        /// </summary>
        internal bool IsStableRecovery(PhaseEquilibrium candidate, double[] z, double T, double P)
        {
            // Exactly two phases are required; any other count is rejected before the phases are
            // indexed.
            if (candidate.Phases.Count != 2)
            {
                return false;
            }

            State liquid = candidate.Phases[0].State;
            State vapour = candidate.Phases[1].State;
            double[] liquidX = liquid.Mixture.GetMoleFractions();
            double[] vapourY = vapour.Mixture.GetMoleFractions();

            // Fractions below PresentComponentCutoff count as absent. Only components present on
            // both sides are tested for equilibrium, with a limit of 100 × Tolerance; for example,
            // Tolerance = 1e-6 allows a log-fugacity gap of 1e-4.
            for (int i = 0; i < z.Length; i++)
            {
                bool inLiquid = liquidX[i] >= FlashCalculator.PresentComponentCutoff;
                bool inVapour = vapourY[i] >= FlashCalculator.PresentComponentCutoff;

                // A component present in the feed must not have fallen out of the candidate.
                if (z[i] >= FlashCalculator.PresentComponentCutoff && !inLiquid && !inVapour)
                {
                    return false;
                }

                // A component present on both sides must already be in equilibrium.
                if (inLiquid && inVapour)
                {
                    double disequilibrium = Math.Abs(
                        Math.Log(liquidX[i]) + Math.Log(liquid.FugacityCoefficients[i]) -
                        Math.Log(vapourY[i]) - Math.Log(vapour.FugacityCoefficients[i]));
                    // A non-finite gap, such as one from a zero fugacity coefficient, rejects the
                    // candidate.
                    if (!double.IsFinite(disequilibrium) || disequilibrium > 100.0 * _options.Tolerance)
                    {
                        return false;
                    }
                }
            }

            // Each phase is analysed alone at the same T and P; the liquid is checked first and an
            // unstable liquid stops the check.
            if (!MichelsenStability.Analyze(_eos, liquid.Mixture, T, P, FlashCalculator.PresentComponentCutoff, FlashCalculator.PresentComponentCutoff, FlashCalculator.PresentComponentCutoff, FlashCalculator.LocalSaturationBudget).IsStable)
            {
                return false;
            }
            return MichelsenStability.Analyze(_eos, vapour.Mixture, T, P, FlashCalculator.PresentComponentCutoff, FlashCalculator.PresentComponentCutoff, FlashCalculator.PresentComponentCutoff, FlashCalculator.LocalSaturationBudget).IsStable;
        }

        /// <summary>Whether every feed component is already in fugacity equilibrium between the phases.</summary>
        private bool HistoricalGapPasses(PhaseEquilibrium candidate, double[] z)
        {
            // Called only after IsStableRecovery has confirmed exactly two phases.
            State liquid = candidate.Phases[0].State;
            State vapour = candidate.Phases[1].State;
            double[] liquidX = liquid.Mixture.GetMoleFractions();
            double[] vapourY = vapour.Mixture.GetMoleFractions();

            for (int i = 0; i < z.Length; i++)
            {
                // Unlike IsStableRecovery, every component with z > 0 is tested, even one below
                // the presence cutoff.
                if (z[i] <= 0.0)
                {
                    continue;
                }

                // A zero fraction in either phase makes the log infinite, so the check fails for
                // any fed component missing from a phase.
                double disequilibrium = Math.Abs(
                    Math.Log(liquidX[i]) + Math.Log(liquid.FugacityCoefficients[i]) -
                    Math.Log(vapourY[i]) - Math.Log(vapour.FugacityCoefficients[i]));
                if (!double.IsFinite(disequilibrium) || disequilibrium > 100.0 * _options.Tolerance)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Accepts a recovered split that closes the feed balance: as it stands when its
        /// reported residual is within tolerance, otherwise repaired, first through the
        /// reported states and then by fugacity ratios; null when neither repair changes it.
        /// </summary>
        private PhaseEquilibrium HoldRecovery(PhaseEquilibrium candidate, double[] z, double T, double P, FlashScratch scratch)
        {
            // A candidate that misses the feed balance is never held.
            if (!ClosesBalance(candidate, z))
            {
                return null;
            }

            double residual = ReportedResidual(candidate, scratch);
            // Written negated so that a NaN residual lands here, and the inner test then returns
            // null for it; a finite residual within tolerance returns the candidate unchanged.
            if (!(residual > _options.Tolerance))
            {
                return residual <= _options.Tolerance ? candidate : null;
            }

            // Repairs are recognised by reference: the repair routine returning the same instance
            // means it changed nothing, and the next repair is tried.
            PhaseEquilibrium projected = RepairReportedStates(candidate, T, P, z, scratch);
            if (!ReferenceEquals(projected, candidate))
            {
                return projected;
            }

            PhaseEquilibrium exchanged = RepairByFugacityRatio(candidate, T, P, z, scratch);
            return !ReferenceEquals(exchanged, candidate) ? exchanged : null;
        }

        private bool IsAcceptedSplit(
            PhaseEquilibrium eq,
            double T,
            double P,
            double feedGibbs,
            double[] candidate,
            double[] force,
            double[] lnPhiL,
            double[] lnPhiV)
        {
            // Only converged two-phase splits can be accepted.
            if (!eq.Converged || !eq.IsTwoPhase)
            {
                return false;
            }

            // Ln K is computed on K floored at 1e-300, so a zero K gives a large finite value
            // instead of infinity.
            double maxAbsLnK = 0.0;
            foreach (double k in eq.K)
            {
                maxAbsLnK = Math.Max(maxAbsLnK, Math.Abs(Math.Log(Math.Max(k, 1e-300))));
            }

            // For example, K-values all within 1 ± 0.0001 give max |ln K| just under 1e-4, so the
            // split is rejected as trivial.
            if (maxAbsLnK < FlashCalculator.TrivialLnKTolerance)
            {
                return false;
            }

            (Phase _, double splitGibbs) = MultiphaseSplit.LowerGibbsEnergy(
                _eos,
                T,
                P,
                eq.Liquid.Mixture.MoleFractionsArray,
                candidate,
                force,
                lnPhiL,
                lnPhiV);
            (Phase _, double vaporGibbs) = MultiphaseSplit.LowerGibbsEnergy(
                _eos,
                T,
                P,
                eq.Vapor.Mixture.MoleFractionsArray,
                candidate,
                force,
                lnPhiL,
                lnPhiV);

            // Each phase composition is scored by LowerGibbsEnergy. The phase-fraction-weighted
            // sum L·g_liquid + V·g_vapour must not exceed the feed's Gibbs energy by more than
            // GibbsTolerance.
            return eq.L * splitGibbs + eq.V * vaporGibbs <= feedGibbs + FlashCalculator.GibbsTolerance;
        }

        private static double IdealMixingGibbs(double[] z)
        {
            // Sums z ln z with zero fractions skipped, which treats 0·ln 0 as 0; for example, z =
            // [0.5, 0.5] gives about −0.693.
            double gibbs = 0.0;
            foreach (double component in z)
            {
                if (component > 0.0)
                {
                    gibbs += component * Math.Log(component);
                }
            }

            return gibbs;
        }

        private static void Accelerate(
            double[] K,
            double[] Kold,
            double[] step,
            ref bool haveStep,
            int iter,
            int n)
        {
            // cnum is the squared length of the latest ln K step, and cden is its projection on
            // the previous step; their ratio c estimates the contraction rate of the iteration.
            double cnum = 0.0;
            double cden = 0.0;
            for (int i = 0; i < n; i++)
            {
                double current = Math.Log(K[i]) - Math.Log(Math.Max(Kold[i], 1e-30));
                cnum += current * current;
                if (haveStep)
                {
                    cden += step[i] * current;
                }
            }

            // When there is no previous step, or the steps are orthogonal, cden is zero and c is
            // not a finite value in (0, 1), so extrapolation is skipped.
            double c = cnum / cden;
            // Extrapolation needs a previous step, must fall on the interval, and needs 0 < c < 1.
            // For example, c = 0.8 multiplies each latest ln K step by 0.8/0.2 = 4 on top of the
            // update already made.
            bool extrapolate = haveStep && iter % FlashCalculator.AccelerationInterval == FlashCalculator.AccelerationInterval - 1 && c > 0.0 && c < 1.0;

            for (int i = 0; i < n; i++)
            {
                double current = Math.Log(K[i]) - Math.Log(Math.Max(Kold[i], 1e-30));
                // The latest step is stored on every call, so the next call can compare against it
                // whether or not this one extrapolated.
                step[i] = current;
                if (extrapolate)
                {
                    K[i] = Math.Clamp(K[i] * Math.Exp(current * c / (1.0 - c)), 1e-30, 1e30);
                }
            }

            // After the first call a previous step always exists.
            haveStep = true;
        }

        public FlashWithDerivativesResult CalculateWithDerivatives(
            double T,
            double P,
            double pressureRelStep = 1e-6,
            double compositionStep = 1e-6)
        {
            // The step sizes are passed straight to FlashDerivatives, which calls back into this
            // calculator.
            return FlashDerivatives.Calculate(this, T, P, pressureRelStep, compositionStep);
        }
        public PhaseEquilibrium CalculateAssumeTwoPhase(double T, double P)
        {
            // Bypasses stability analysis, the Wilson single-phase screen, retries, the balance
            // check and the pass counter, and starts one two-phase iteration from the Wilson
            // K-values.
            ValidateState(T, P);

            double[] z = _feed.MoleFractionsArray;
            Component[] components = _feed.ComponentsArray;
            int n = z.Length;

            FlashScratch scratch = FlashScratch.Take(n, _maxPhases);
            try
            {
                _eos.FillComponentA(T, scratch.A);
                _eos.FillComponentB(scratch.B);
                return FlashTwoPhase(components, T, P, z, n, WilsonK.Estimate(T, P, components), scratch);
            }
            finally
            {
                scratch.Release();
            }
        }

        private static void ValidateState(double T, double P)
        {
            // Shared bounds check for every TP entry point.
            EosBounds.Temperature.Validate(T, nameof(T));
            EosBounds.Pressure.Validate(P, nameof(P));
        }

        private PhaseEquilibrium FlashTwoPhase(
            Component[] components,
            double T,
            double P,
            double[] z,
            int n,
            double[] K,
            FlashScratch scratch,
            bool stableRoots = false,
            bool accelerate = false)
        {
            // Forwards the parameters to FlashTwoPhaseCore in its own order; the K array passed in
            // is overwritten by the iteration.
            return FlashTwoPhaseCore(components, T, P, z, n, K, stableRoots, accelerate, scratch);
        }

        private PhaseEquilibrium FlashTwoPhaseCore(
            Component[] components,
            double T,
            double P,
            double[] z,
            int n,
            double[] K,
            bool stableRoots,
            bool accelerate,
            FlashScratch scratch)
        {
            // Cleared first, so the reported snapshot in the scratch describes only a result of
            // this call.
            scratch.HasReportedFugacity = false;
            // Set when the repairing step moved V after convergence; the fugacities computed at
            // the earlier compositions then no longer match the split.
            bool reprojected = false;
            double[] Kold = scratch.Kold;
            double[] x = scratch.LiquidComposition;
            double[] y = scratch.VaporComposition;

            double[] phiL = scratch.PhiL;
            double[] phiV = scratch.PhiV;
            double[] workA = scratch.A;
            double[] workB = scratch.B;

            Phase liquidRoot = Phase.Liquid;
            Phase vaporRoot = Phase.Vapor;

            // Starting vapour fraction before the first Rachford–Rice solve.
            double V = 0.5;
            bool converged = false;
            int iter;

            bool haveStep = false;
            double[] step = scratch.PhaseStep;

            // Set only once the iteration cap is reached; every read of it is gated on
            // that cap having been reached.
            PhaseEquilibrium partial = null;
            // Normally up to MaxIterations steps; with accelerate the cap doubles, and the second
            // half uses extrapolation and a Newton attempt.
            for (iter = 0; iter < (accelerate ? 2 : 1) * _options.MaxIterations; iter++)
            {
                // Reached only when accelerating. It snapshots the current compositions and K as
                // an unconverged result, then tries TryNewtonSplit once, which returns directly
                // when it succeeds.
                if (iter == _options.MaxIterations)
                {
                    partial = PhaseEquilibrium.Create(
                        _eos,
                        components,
                        T,
                        P,
                        V,
                        (double[])x.Clone(),
                        (double[])y.Clone(),
                        (double[])K.Clone(),
                        false,
                        iter + 1,
                        liquidRoot,
                        vaporRoot);

                    if (TryNewtonSplit(components, T, P, z, K, workA, workB, iter, out PhaseEquilibrium saddle))
                    {
                        return saddle;
                    }
                }

                // Vapour fraction from the current K-values; x and y are then built from these K,
                // so they lag the updated K by one step.
                V = RachfordRice.SolveV(z, K);
                // Past the cap, a vapour fraction that leaves (0, 1) ends the loop, and the
                // snapshot taken at the cap is used instead of a single-phase result.
                if (partial != null && (V <= 0.0 || V >= 1.0))
                {
                    break;
                }

                // Before the cap, V ≤ 0 ends the solve as an all-liquid result, converged: the
                // liquid is the feed and the vapour is the incipient composition from the
                // K-values.
                if (V <= 0.0)
                {
                    RachfordRice.FillCompositions(0.0, z, K, x, y);
                    return PhaseEquilibrium.Create(
                        _eos,
                        components,
                        T,
                        P,
                        0.0,
                        z,
                        (double[])y.Clone(),
                        K,
                        true,
                        iter + 1,
                        Phase.Liquid,
                        Phase.Vapor);
                }

                // V ≥ 1 is the mirror case: an all-vapour result whose vapour is the feed and
                // whose liquid is the incipient composition.
                if (V >= 1.0)
                {
                    RachfordRice.FillCompositions(1.0, z, K, x, y);
                    return PhaseEquilibrium.Create(
                        _eos,
                        components,
                        T,
                        P,
                        1.0,
                        (double[])x.Clone(),
                        z,
                        K,
                        true,
                        iter + 1,
                        Phase.Liquid,
                        Phase.Vapor);
                }

                RachfordRice.FillCompositions(V, z, K, x, y);

                double[] lnPhiL = null;
                double[] lnPhiV = null;
                // With stableRoots, the root for each phase comes from FugacityForSlot and may
                // differ from the fixed Liquid or Vapor root; the logarithmic coefficients come
                // back in the scratch.
                if (stableRoots)
                {
                    liquidRoot = MultiphaseSplit.FugacityForSlot(
                        _eos,
                        T,
                        P,
                        x,
                        workA,
                        workB,
                        Phase.Liquid,
                        scratch.LnPhaseL,
                        scratch);
                    vaporRoot = MultiphaseSplit.FugacityForSlot(
                        _eos,
                        T,
                        P,
                        y,
                        workA,
                        workB,
                        Phase.Vapor,
                        scratch.LnPhaseV,
                        scratch);
                    lnPhiL = scratch.LnPhaseL;
                    lnPhiV = scratch.LnPhaseV;
                }
                else
                {
                    // Fixed roots: plain fugacity coefficients, liquid root for x and vapour root
                    // for y, written into phiL and phiV, which are later copied as the reported
                    // state.
                    _eos.FillFugacityCoefficient(T, P, x, Phase.Liquid, workA, workB, phiL);
                    _eos.FillFugacityCoefficient(T, P, y, Phase.Vapor, workA, workB, phiV);
                }

                // Kold keeps the K-values that produced x and y, for the convergence test and for
                // repair.
                Array.Copy(K, Kold, n);

                double sum = 0.0;
                for (int i = 0; i < n; i++)
                {
                    // K_i = φ_iL / φ_iV, taken from the log difference for stable roots or from
                    // the direct ratio with a floored denominator, then clamped to [1e-30, 1e30].
                    double ratio = stableRoots
                        ? Math.Exp(lnPhiL[i] - lnPhiV[i])
                        : phiL[i] / Math.Max(phiV[i], 1e-300);
                    ratio = Math.Clamp(ratio, 1e-30, 1e30);
                    // With Alpha < 1 the update is damped geometrically as ratio^α·Kold^(1−α). For
                    // example, α = 0.5, ratio = 4 and Kold = 1 give K = 2.
                    K[i] = _options.Alpha < 1.0
                        ? Math.Exp(_options.Alpha * Math.Log(ratio) + (1.0 - _options.Alpha) * Math.Log(Math.Max(Kold[i], 1e-30)))
                        : ratio;

                    // The squared ln K changes are summed for the RMS-style convergence test.
                    double current = Math.Log(K[i]) - Math.Log(Math.Max(Kold[i], 1e-30));
                    sum += current * current;
                }

                double tol = _options.Tolerance;
                // Converged when Σ(Δln K)² < tol²·n or when the largest |Δln K| < tol. For
                // example, n = 4 and tol = 1e-6 require a sum below 4e-12.
                if (sum < tol * tol * n || MaxLogChange(K, Kold, n) < tol)
                {
                    // When repairing, a converged split that misses V·y + (1−V)·x = z is re-solved
                    // for a Rachford–Rice root near V, using Kold because x and y were built from
                    // Kold.
                    if (scratch.Repairing && !ClosesBalance(z, V, x, y))
                    {
                        double improved = RachfordRice.RootNear(V, z, Kold);
                        if (improved != V)
                        {
                            V = improved;
                            RachfordRice.FillCompositions(V, z, Kold, x, y);
                            reprojected = true;
                        }
                    }

                    converged = true;
                    break;
                }

                // Only accelerated runs get past MaxIterations, so extrapolation applies only in
                // the second half of an accelerated solve.
                if (iter >= _options.MaxIterations)
                {
                    Accelerate(K, Kold, step, ref haveStep, iter, n);
                }
            }

            // partial is non-null only when the cap was reached. The converged state replaces it
            // only if IsSplitMinimum confirms a minimum at the final K-values and roots.
            if (partial != null)
            {
                // Past the iteration cap, a split that did not converge to a minimum
                // reports the state at the cap instead.
                if (!converged || !IsSplitMinimum(T, P, z, K, workA, workB, liquidRoot, vaporRoot))
                {
                    return OrientVapourToLessLiquidLike(partial, components);
                }
            }

            // The iteration count is the loop index plus one; the arrays are cloned because the
            // scratch buffers are reused by the next attempt.
            PhaseEquilibrium result = PhaseEquilibrium.Create(
                _eos,
                components,
                T,
                P,
                V,
                (double[])x.Clone(),
                (double[])y.Clone(),
                (double[])K.Clone(),
                converged,
                iter + 1,
                liquidRoot,
                vaporRoot);
            // The phases may be swapped here, so callers cannot assume the first phase keeps the
            // composition x.
            result = OrientVapourToLessLiquidLike(result, components);

            // The reported snapshot is stored only for fixed roots without reprojection, the one
            // case in which phiL and phiV were computed at exactly x and y.
            if (!stableRoots && !reprojected)
            {
                Array.Copy(phiL, scratch.ReportedPhiL, n);
                Array.Copy(phiV, scratch.ReportedPhiV, n);
                Array.Copy(x, scratch.ReportedLiquid, n);
                Array.Copy(y, scratch.ReportedVapour, n);
                scratch.ReportedLiquidRoot = liquidRoot;
                scratch.ReportedVapourRoot = vaporRoot;
                scratch.HasReportedFugacity = true;
            }

            return result;
        }

        /// <summary>Whether {x, y, V} is a mass-balance-consistent split.</summary>
        private static bool ClosesBalance(double[] z, double V, double[] x, double[] y)
        {
            // Absolute per-component test within PresentComponentCutoff, written negated so that
            // NaN fails.
            for (int i = 0; i < z.Length; i++)
            {
                if (!(Math.Abs(V * y[i] + (1.0 - V) * x[i] - z[i]) <= FlashCalculator.PresentComponentCutoff))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The phase identification parameter of one reported state, evaluated at its molar
        /// volume Z·R·T/P.
        /// </summary>
        private double PhaseIdentification(State state)
        {
            double pressure = state.P;
            // Molar volume v = Z·R·T/P, with R = 8.314462618 J/(mol·K), the gas constant.
            double gasRoot = state.Z * 8.314462618 * state.T / pressure;

            return MichelsenStability.PhaseIdentificationParameter(_eos, state.Mixture, state.T, gasRoot);
        }

        /// <summary>
        /// Orders a two-phase split so the first phase is the less volatile one: when the
        /// vapour's phase identification value exceeds the liquid's by more than the gap, the
        /// phases are exchanged, with reciprocal K-values and the vapour fraction complemented.
        /// </summary>
        private PhaseEquilibrium OrientVapourToLessLiquidLike(
            PhaseEquilibrium eq,
            Component[] components)
        {
            // Single-phase results are never reoriented.
            if (!eq.IsTwoPhase)
            {
                return eq;
            }

            // Only states with a single cubic root are compared.
            if (!SingleCubicRoot(eq.T, eq.P, eq.Liquid.Mixture) ||
                !SingleCubicRoot(eq.T, eq.P, eq.Vapor.Mixture))
            {
                return eq;
            }

            // Both phases are evaluated with the same phase identification parameter at their own
            // molar volume; non-finite values leave the split as it is.
            double liquidIdentification = PhaseIdentification(eq.Liquid);
            double vaporIdentification = PhaseIdentification(eq.Vapor);

            // A swap happens only when the vapour's value exceeds the liquid's by more than
            // ExchangedPhaseGap; equal or close values keep the current order.
            if (!double.IsFinite(liquidIdentification) || !double.IsFinite(vaporIdentification) ||
                vaporIdentification <= liquidIdentification + FlashCalculator.ExchangedPhaseGap)
            {
                return eq;
            }

            // Exchanging the phases inverts every K; K is floored at 1e-300 so a zero K cannot
            // divide by zero.
            double[] reciprocalK = new double[eq.K.Length];
            for (int i = 0; i < reciprocalK.Length; i++)
            {
                reciprocalK[i] = 1.0 / Math.Max(eq.K[i], 1e-300);
            }

            // Built with V′ = 1 − V and the compositions exchanged, and with the roots reset to
            // Liquid and Vapor. For example, V = 0.3 and K = [2, 0.5] become V′ = 0.7 and K′ =
            // [0.5, 2].
            return PhaseEquilibrium.Create(
                _eos,
                components,
                eq.T,
                eq.P,
                1.0 - eq.V,
                eq.Vapor.Mixture.GetMoleFractions(),
                eq.Liquid.Mixture.GetMoleFractions(),
                reciprocalK,
                eq.Converged,
                eq.Iterations,
                Phase.Liquid,
                Phase.Vapor);
        }

        /// <summary>
        /// Whether the cubic gives this state a single distinct root, counting roots that
        /// coincide within CoincidentRootZ as one.
        /// </summary>
        private bool SingleCubicRoot(double T, double P, Mixture mixture)
        {
            double[] roots = _eos.Z(T, P, mixture);
            // Fewer than two roots, or first and last root within CoincidentRootZ, count as one
            // distinct root.
            return roots.Length < 2 || Math.Abs(roots[0] - roots[roots.Length - 1]) <= FlashCalculator.CoincidentRootZ;
        }

        private PhaseEquilibrium CreateSinglePhasePack(
            Component[] components,
            double T,
            double P,
            double[] z,
            int n,
            bool isVaporLike)
        {
            // Both phase slots hold the feed composition and every K is 1, so the phase reported
            // depends only on V being 0 or 1; the pack is marked converged with zero iterations.
            double V = isVaporLike ? 1.0 : 0.0;
            double[] ones = new double[n];
            for (int i = 0; i < n; i++)
            {
                ones[i] = 1.0;
            }

            return PhaseEquilibrium.Create(
                _eos,
                components,
                T,
                P,
                V,
                z,
                (double[])z.Clone(),
                ones,
                true,
                0,
                Phase.Liquid,
                Phase.Vapor);
        }

        private bool TryLegacyWilsonSinglePhase(
            Component[] components,
            double T,
            double P,
            double[] z,
            int n,
            out PhaseEquilibrium result)
        {
            // Wilson K-values screen the feed. Σz·K < 1 places it below its bubble point, and Σz/K
            // < 1 places it above its dew point; in both cases no iteration is needed.
            double[] wilson = WilsonK.Estimate(T, P, components);
            double sumZK = 0.0;
            double sumZOverK = 0.0;

            for (int i = 0; i < n; i++)
            {
                sumZK += wilson[i] * z[i];
                sumZOverK += z[i] / Math.Max(wilson[i], 1e-30);
            }

            // All-liquid case. For example, z = [0.5, 0.5] with K = [0.8, 0.6] gives Σz·K = 0.7 <
            // 1.
            if (sumZK < 1.0)
            {
                double[] liquid = new double[n];
                for (int i = 0; i < n; i++)
                {
                    // The array named liquid holds K·z normalised, here [0.4, 0.3]/0.7 ≈ [0.571,
                    // 0.429]; it is passed in the vapour slot, while the feed fills the liquid
                    // slot at V = 0.
                    liquid[i] = wilson[i] * z[i];
                }

                double liquidSum = liquid.Sum();
                for (int i = 0; i < n; i++)
                {
                    liquid[i] /= liquidSum;
                }

                result = PhaseEquilibrium.Create(
                    _eos,
                    components,
                    T,
                    P,
                    0.0,
                    z,
                    liquid,
                    wilson,
                    true,
                    0,
                    Phase.Liquid,
                    Phase.Vapor);
                return true;
            }

            // All-vapour case; it is tested only when the all-liquid case failed, so a feed
            // meeting both conditions is reported as liquid.
            if (sumZOverK < 1.0)
            {
                double[] vapor = new double[n];
                for (int i = 0; i < n; i++)
                {
                    // The array named vapor holds z/K normalised and is passed in the liquid slot,
                    // while the feed fills the vapour slot at V = 1.
                    vapor[i] = z[i] / Math.Max(wilson[i], 1e-30);
                }

                double vaporSum = vapor.Sum();
                for (int i = 0; i < n; i++)
                {
                    vapor[i] /= vaporSum;
                }

                result = PhaseEquilibrium.Create(
                    _eos,
                    components,
                    T,
                    P,
                    1.0,
                    vapor,
                    z,
                    wilson,
                    true,
                    0,
                    Phase.Liquid,
                    Phase.Vapor);
                return true;
            }

            // Neither sum is below one, so the feed may split and the caller runs the two-phase
            // iteration.
            result = null;
            return false;
        }

        private static double MaxLogChange(double[] K, double[] Kold, int n)
        {
            double maxChange = 0.0;
            for (int i = 0; i < n; i++)
            {
                // Both K-values are floored at 1e-30 before the log, so a zero K gives a large
                // finite change instead of infinity.
                double change = Math.Abs(
                    Math.Log(Math.Max(K[i], 1e-30)) -
                    Math.Log(Math.Max(Kold[i], 1e-30)));
                maxChange = Math.Max(maxChange, change);
            }

            return maxChange;
        }
    }
}
