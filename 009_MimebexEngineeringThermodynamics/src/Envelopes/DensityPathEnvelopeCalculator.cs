using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Envelopes;

/// <summary>
/// Traces a mixture's phase envelope by stepping the vapor density along the phase
/// boundary, switching to temperature steps when density steps keep failing.
/// Single-component systems are delegated to <see cref="TemperatureSweepEnvelopeCalculator"/>.
/// </summary>
public class DensityPathEnvelopeCalculator : PhaseEnvelopeCalculatorBase
{
    /// <summary>The shared, stateless instance.</summary>
    public static DensityPathEnvelopeCalculator Default { get; } = new DensityPathEnvelopeCalculator();

    /// <summary>
    /// Each density step first targets 1.10 times the current vapor density.
    /// </summary>
    private const double InitialDensityFactor = 1.10;

    private const double MaxDensityFactor = 1.30;

    /// <summary>
    /// The floor of the density factor; the hand-off to temperature stepping is only
    /// considered once the factor has shrunk down to it.
    /// </summary>
    private const double MinDensityFactor = 1.005;

    /// <summary>The temperature factor with which temperature stepping starts.</summary>
    private const double InitialTemperatureFactor = 1.02;

    /// <summary>
    /// Equal to the starting factor, so after a success the temperature factor regrows only up to
    /// where it began.
    /// </summary>
    private const double MaxTemperatureFactor = 1.02;

    private const double MinTemperatureFactor = 1.001;

    /// <summary>
    /// A branch counts as having reached the critical point once its largest |ln K|
    /// falls below this.
    /// </summary>
    private const double CriticalMaxAbsLnK = 0.02;

    /// <summary>Previous-point distance above which a sudden jump close to K = 1 is rejected as a trivial solution.</summary>
    private const double TrivialJumpPreviousMaxAbsLnK = 0.2;

    /// <summary>The wider density factor the budget guard in <see cref="RecoverDensityFactor"/> may allow.</summary>
    private const double BudgetRecoveryDensityFactor = 1.25;

    public override string Name { get { return "Density Path (CoolProp)"; } }

    public override PhaseEnvelopeResult Calculate(CubicEoS eos, Mixture mixture, PhaseEnvelopeOptions options)
    {
        // A pure component has a p(T) line, not an envelope: delegate.
        if (mixture.N == 1 || TemperatureSweepEnvelopeCalculator.IsSingleComponent(mixture))
        {
            return TemperatureSweepEnvelopeCalculator.Default.Calculate(eos, mixture, options);
        }

        double[] z = mixture.MoleFractionsArray;
        Component[] components = mixture.ComponentsArray;

        // Each branch gets half the requested points, rounded down; with NumberOfPoints below 2
        // the loop never runs and the branch holds only its start point.
        int maxPointsPerBranch = options.NumberOfPoints / 2;
        BranchTrace bubbleTrace = TraceCurve(z, components, eos, options, "bubble", maxPointsPerBranch);
        BranchTrace dewTrace = TraceCurve(z, components, eos, options, "dew", maxPointsPerBranch);

        return BuildResult(bubbleTrace, dewTrace);
    }

    /// <summary>
    /// The branch variables are ln(K_i), ln(T) and ln(p). In the density regime each step
    /// targets the current vapor density times a factor; in the temperature regime each step
    /// moves ln(T) by a factor.
    /// </summary>
    private static BranchTrace TraceCurve(double[] z,
                                          Component[] components,
                                          CubicEoS eos,
                                          PhaseEnvelopeOptions options,
                                          string phaseType,
                                          int maxPoints)
    {
        int nc = z.Length;
        bool isBubbleCurve = phaseType == "bubble";
        // Layout: u[0..nc-1] = ln K_i, u[nc] = ln T, u[nc+1] = ln p.
        double[] u = new double[nc + 2];

        if (!(isBubbleCurve
            ? InitializeAtLowPressure(u, z, components, eos, options.Pstart, options)
            : InitializeAtLowPressureDew(u, z, components, eos, options.Pstart, options)))
        {
            return BranchTrace.StartDidNotConverge(phaseType, options.Pstart);
        }

        // A start already at K ≈ 1 cannot be traced toward the critical point, so it is reported
        // rather than stepped from.
        if (GetMaxAbsLnK(u, nc) < CriticalMaxAbsLnK)
        {
            return BranchTrace.StartOnTrivialSolution(phaseType, options.Pstart);
        }

        List<EnvelopePoint> points = new List<EnvelopePoint>();

        double temperature0 = Math.Exp(u[nc]);
        double pressure0 = Math.Exp(u[nc + 1]);
        double dkTrace = GetMaxAbsLnK(u, nc);
        points.Add(new EnvelopePoint(temperature0, pressure0, isBubbleCurve, dkTrace));

        // Reference density for the next target; it is refreshed only after accepted density
        // steps. Temperature stepping never switches back, so it does not need this value.
        double rhoV = ComputeVaporDensity(u, z, components, eos, phaseType);
        if (rhoV <= 0)
        {
            return BranchTrace.Stopped(points, EnvelopeBranchStatus.TangentFailed,
                "no step could be taken from its first point, whose vapor density is not " +
                "positive,", temperature0, pressure0);
        }

        double priorFactor = InitialDensityFactor;
        int consecutiveFailures = 0;
        double bestDk = dkTrace;
        double prevLnK = dkTrace;
        bool passedTheMinimum = false;
        bool isTemperatureStepping = false;
        // Overwritten with InitialTemperatureFactor at the hand-off, before any temperature step
        // uses it.
        double temperatureRenderGuard = 1.02;
        int tSign = 1;
        int lastDensityCorrection = -1;
        int lastUnloosenedDensityCorrection = -1;
        double lastDk = 0;
        bool recoveryLoosened = false;
        double trialUsedFactor = 0;
        double[] uPrev = new double[nc + 2];
        // uPrev starts equal to u, so any step taken before a point is accepted sees no last move
        // and extrapolates nothing.
        Array.Copy(u, uPrev, nc + 2);

        string? unfinishedReason = null;
        bool traced = false;
        // The counter counts attempts, not accepted points: failures and retries use up the budget
        // too, so a branch holds at most maxPoints + 1 points.
        for (int rhos = 0; rhos < maxPoints; rhos++)
        {
            double pNow2 = Math.Exp(u[nc + 1]);
            // The hand-off to temperature stepping resets consecutiveFailures, so the limit of 31
            // counts failures since the last success or hand-off.
            if (pNow2 > options.Pmax || consecutiveFailures > 30)
            {
                unfinishedReason = pNow2 > options.Pmax
                    ? FormattableString.Invariant($"it passed Pmax = {options.Pmax / 1.0e5:G6} bar")
                    : "the corrector failed 31 steps in a row";
                break;
            }

            double[] uNew = new double[nc + 2];
            bool corrected;
            if (isTemperatureStepping)
            {
                corrected = TryTemperatureStep(u, uPrev, uNew, z, components, eos, phaseType,
                    nc, temperatureRenderGuard, tSign, options);
            }
            else
            {
                double dk = GetMaxAbsLnK(u, nc);

                // The factor is first capped by distance from K = 1, then possibly loosened by the
                // budget guard; trialUsedFactor records what was actually tried, for the halving
                // retry below.
                double effectiveFactor = RecoverDensityFactor(
                    EffectiveDensityFactor(priorFactor, dk),
                    priorFactor, dk, lastDk, maxPoints - rhos, ref recoveryLoosened);
                trialUsedFactor = effectiveFactor;
                double targetRhoV = rhoV * effectiveFactor;
                // The previous point is the starting guess; only the density target moves.
                Array.Copy(u, uNew, nc + 2);
                int corrections = CorrectDensityPath(uNew, z, components, eos, phaseType,
                    targetRhoV, options);
                corrected = corrections >= 0;
                if (corrected)
                {
                    lastDensityCorrection = corrections;
                }
            }

            if (!corrected)
            {
                consecutiveFailures++;
                if (isTemperatureStepping)
                {
                    temperatureRenderGuard = ShrinkTemperatureFactor(temperatureRenderGuard);
                }
                else
                {
                    priorFactor = ShrinkDensityFactor(priorFactor);
                    // Headroom means the last accepted density step converged with at least three
                    // iterations to spare (e.g. at most 47 of 50). While no density step has been
                    // accepted the value is -1, so no hand-off happens.
                    bool headroom = lastUnloosenedDensityCorrection >= 0
                        && lastUnloosenedDensityCorrection + 2 < options.MaxIterations;
                    HandOffToTemperature(ref isTemperatureStepping, ref consecutiveFailures,
                        ref temperatureRenderGuard, ref tSign, priorFactor, points, headroom);
                }
                continue;
            }

            double tNow = Math.Exp(uNew[nc]);
            double pNow = Math.Exp(uNew[nc + 1]);
            double dkNow = GetMaxAbsLnK(uNew, nc);

            // A corrector that converges outside these bounds has wandered onto a degenerate
            // root, so the step is rejected and shrunk like any other failure.
            bool outsideLimits = pNow < 100 || tNow < 50 || tNow > 2000;

            // A sudden jump close to K = 1 from a point still far from it is a trivial
            // solution: reduce the factor and try again.
            if (!outsideLimits && dkNow < 0.05 && prevLnK > TrivialJumpPreviousMaxAbsLnK)
            {
                if (isTemperatureStepping)
                {
                    temperatureRenderGuard = ShrinkTemperatureFactor(temperatureRenderGuard);
                }
                else
                {
                    // A lower floor than MinDensityFactor, so repeated trivial jumps can push the
                    // factor below the hand-off threshold, which still qualifies it for the
                    // hand-off.
                    priorFactor = ShrinkDensityFactor(priorFactor, 1.002);
                }
                consecutiveFailures++;
                if (!isTemperatureStepping)
                {
                    bool headroom = lastUnloosenedDensityCorrection >= 0
                        && lastUnloosenedDensityCorrection + 2 < options.MaxIterations;
                    HandOffToTemperature(ref isTemperatureStepping, ref consecutiveFailures,
                        ref temperatureRenderGuard, ref tSign, priorFactor, points, headroom);
                }
                continue;
            }

            // Unlike the other failures, this one never attempts the hand-off.
            if (outsideLimits)
            {
                if (isTemperatureStepping)
                {
                    temperatureRenderGuard = ShrinkTemperatureFactor(temperatureRenderGuard);
                }
                else
                {
                    priorFactor = ShrinkDensityFactor(priorFactor);
                }
                consecutiveFailures++;
                continue;
            }

            // Close to the critical point a density step whose temperature jump is much
            // longer than the previous one is retried with half the factor, as long as
            // points remain.
            if (!isTemperatureStepping && points.Count >= 2
                && prevLnK < MaxDeltaPRel && dkNow < 0.02)
            {
                double tStep = Math.Abs(tNow - points[points.Count - 1].T);
                double previousTStep = Math.Abs(points[points.Count - 1].T - points[points.Count - 2].T);
                double halvedFactor = Math.Max(MinDensityFactor, 1.0 + (trialUsedFactor - 1.0) * 0.5);
                if (rhos + 1 < maxPoints && previousTStep > 0.5 && tStep > 4.0
                    && tStep > 2.0 * previousTStep && halvedFactor < trialUsedFactor - 1e-6)
                {
                    priorFactor = halvedFactor;
                    recoveryLoosened = false;
                    continue;
                }
            }

            consecutiveFailures = 0;

            if (dkNow < bestDk)
            {
                bestDk = dkNow;
            }
            // Compared against prevLnK before prevLnK is updated below.
            if (bestDk < 0.5 && dkNow < prevLnK - 0.01
                && points.Count > 5)
            {
                passedTheMinimum = true;
            }
            // Once past the minimum distance, a distance that climbs well above it again means
            // the critical point has been passed.
            if (passedTheMinimum && points.Count > 8 && bestDk < MaxDeltaPRel && dkNow > bestDk + TrivialJumpPreviousMaxAbsLnK)
            {
                // The point past the critical point is neither stored nor copied into u.
                traced = true;
                break;
            }
            // Progress toward K = 1 on this step; it is negative when moving away, which turns the
            // budget guard off.
            double dkMeasured = prevLnK - dkNow;
            prevLnK = dkNow;

            points.Add(new EnvelopePoint(tNow, pNow, isBubbleCurve, dkNow));
            if (!isTemperatureStepping)
            {
                lastUnloosenedDensityCorrection = lastDensityCorrection;
            }
            lastDk = dkMeasured;

            // uPrev must take u before u is overwritten, or the temperature extrapolation would
            // see no move.
            Array.Copy(u, uPrev, nc + 2);
            Array.Copy(uNew, u, nc + 2);

            if (dkNow < CriticalMaxAbsLnK)
            {
                traced = true;
                break;
            }

            if (isTemperatureStepping)
            {
                // Grows the excess over 1 by half: 1.01 becomes 1.015, and the result is capped at
                // 1.02.
                temperatureRenderGuard = Math.Min(1.0 + (temperatureRenderGuard - 1.0) * 1.5,
                    MaxTemperatureFactor);
                temperatureRenderGuard = Math.Max(temperatureRenderGuard, MinTemperatureFactor);
            }
            else
            {
                rhoV = ComputeVaporDensity(u, z, components, eos, phaseType);
                if (rhoV <= 0)
                {
                    unfinishedReason = "the vapor density stopped being positive";
                    break;
                }
                // Doubles the excess over 1: 1.05 becomes 1.10; 1.2 would give 1.4, which is
                // capped at 1.30.
                priorFactor = Math.Min(1.0 + (priorFactor - 1.0) * 2.0, MaxDensityFactor);
                priorFactor = Math.Max(priorFactor, MinDensityFactor);
            }
        }

        // Taken from the last accepted state, before the trimming below.
        double tFinal = Math.Exp(u[nc]);
        double pFinal = Math.Exp(u[nc + 1]);

        // Points past the one closest to K = 1 belong to a turn back away from the critical
        // point and are dropped.
        if (points.Count > 3)
        {
            // The strict < keeps the first of equal minima; trimming applies only when that
            // minimum is below 0.5.
            int minIndex = 0;
            double minLnK = points[0].MaxAbsLnK;
            for (int i = 1; i < points.Count; i++)
            {
                if (points[i].MaxAbsLnK < minLnK)
                {
                    minLnK = points[i].MaxAbsLnK;
                    minIndex = i;
                }
            }
            if (minIndex < points.Count - 1 && minLnK < 0.5)
            {
                points.RemoveRange(minIndex + 1, points.Count - minIndex - 1);
            }
        }

        if (traced)
        {
            return new BranchTrace(points, EnvelopeBranchStatus.Traced, string.Empty);
        }

        string reason = unfinishedReason
            ?? FormattableString.Invariant($"it ran out of its {maxPoints}-point budget");
        return BranchTrace.Stopped(points, EnvelopeBranchStatus.StoppedBeforeCritical,
            reason, tFinal, pFinal);
    }

    /// <summary>
    /// Switches to temperature stepping once the density factor has shrunk to its floor,
    /// at least four steps have failed in a row and the density corrector still had headroom.
    /// The temperature direction follows the last two points.
    /// </summary>
    private static void HandOffToTemperature(ref bool temperatureSteps,
                                             ref int consecutiveFailures,
                                             ref double tFactor,
                                             ref int tSign,
                                             double factor,
                                             List<EnvelopePoint> points,
                                             bool densityCorrectorHasHeadroom)
    {
        // The tolerance of 1e-12 lets a factor that reached MinDensityFactor through
        // floating-point arithmetic count as at the floor. Two points are needed to pick a
        // direction.
        if (temperatureSteps || !densityCorrectorHasHeadroom
            || factor > MinDensityFactor + 1.0e-12 || consecutiveFailures < 4
            || points.Count < 2)
        {
            return;
        }

        temperatureSteps = true;
        consecutiveFailures = 0;
        tFactor = InitialTemperatureFactor;
        tSign = Math.Sign(points[points.Count - 1].T - points[points.Count - 2].T);
        if (tSign == 0)
        {
            tSign = 1;
        }
    }

    /// <summary>
    /// A temperature step: the initial guess extrapolates the last move linearly, scaled by
    /// the ratio of the new temperature step to the last one (clamped to [-1, 3]), and the
    /// point is then corrected at the new temperature.
    /// </summary>
    private static bool TryTemperatureStep(double[] u,
                                           double[] previousU,
                                           double[] uNew,
                                           double[] z,
                                           Component[] components,
                                           CubicEoS eos,
                                           string phaseType,
                                           int nc,
                                           double tFactor,
                                           int tSign,
                                           PhaseEnvelopeOptions options)
    {
        double factor = EffectiveTemperatureFactor(tFactor, GetMaxAbsLnK(u, nc));
        // Works in ln T: factor 1.02 with tSign -1 lowers ln T by about 0.0198, dividing T by
        // 1.02.
        double tNew = u[nc] + tSign * Math.Log(factor);

        double lastMove = u[nc] - previousU[nc];
        double step = tNew - u[nc];
        if (Math.Abs(lastMove) > 1e-6 && step != 0)
        {
            // Example: last move 0.01 and step 0.0198 give ratio 1.98, so every variable moves
            // 1.98 times its last change. A reversal gives a negative ratio, which is clamped at
            // -1.
            double ratio = step / lastMove;
            if (ratio > 3.0)
            {
                ratio = 3.0;
            }
            if (ratio < -1.0)
            {
                ratio = -1.0;
            }
            for (int i = 0; i < nc + 2; i++)
            {
                uNew[i] = u[i] + ratio * (u[i] - previousU[i]);
            }
        }
        else
        {
            Array.Copy(u, uNew, nc + 2);
        }
        // The clamp means the extrapolated ln T need not equal the target, so it is set exactly.
        uNew[nc] = tNew;

        return CorrectPoint(uNew, z, components, eos, nc, phaseType, options);
    }

    /// <summary>
    /// Caps the temperature factor more tightly the closer the point is to K = 1.
    /// </summary>
    private static double EffectiveTemperatureFactor(double factor, double maxAbsLnK)
    {
        if (maxAbsLnK < MaxDeltaPRel)
        {
            return Math.Min(factor, 1.005);
        }
        if (maxAbsLnK < 0.8)
        {
            return Math.Min(factor, 1.01);
        }
        if (maxAbsLnK < 1.5)
        {
            return Math.Min(factor, 1.02);
        }
        return factor;
    }

    private static double ShrinkTemperatureFactor(double factor)
    {
        // Halves the excess over 1: 1.02, 1.01, 1.005, 1.0025, 1.00125, then the 1.001 floor.
        return Math.Max(MinTemperatureFactor, 1.0 + (factor - 1.0) * 0.5);
    }

    /// <summary>
    /// The budget guard: when the remaining points, advancing at the last step's progress in
    /// ln K, cannot get within 0.25 of K = 1, the capped density factor is loosened back toward
    /// the grown factor (at most <see cref="BudgetRecoveryDensityFactor"/>) until the distance
    /// drops below 0.25.
    /// </summary>
    private static double RecoverDensityFactor(double effective,
                                               double grown,
                                               double maxAbsLnK,
                                               double lastDk,
                                               int stepsLeft,
                                               ref bool loosened)
    {
        if (loosened)
        {
            if (maxAbsLnK < 0.25)
            {
                // Cleared here, the call falls through; because the distance is now below 0.4, it
                // returns the capped factor.
                loosened = false;
            }
            else
            {
                return Math.Max(effective, Math.Min(grown, BudgetRecoveryDensityFactor));
            }
        }

        if (effective + 1e-12 >= grown || lastDk <= 1e-4 || maxAbsLnK <= 0.4 || stepsLeft <= 0)
        {
            return effective;
        }

        // Example: distance 2.0, last progress 0.05 and 20 steps left project 2.0 - 1.0 = 1.0 >
        // 0.25, so the guard loosens. It then stays loosened until the distance drops below 0.25.
        if (maxAbsLnK - stepsLeft * lastDk > 0.25)
        {
            loosened = true;
        }
        if (!loosened)
        {
            return effective;
        }
        return Math.Max(effective, Math.Min(grown, BudgetRecoveryDensityFactor));
    }

    /// <summary>
    /// Caps the density factor more tightly the closer the point is to K = 1.
    /// </summary>
    private static double EffectiveDensityFactor(double factor, double maxAbsLnK)
    {
        // Example: distance 1.0 with a grown factor of 1.2 gives 1.05.
        if (maxAbsLnK < MaxDeltaPRel)
        {
            return Math.Min(factor, 1.01);
        }
        if (maxAbsLnK < 0.8)
        {
            return Math.Min(factor, 1.03);
        }
        if (maxAbsLnK < 1.5)
        {
            return Math.Min(factor, 1.05);
        }
        return factor;
    }

    /// <summary>
    /// Shrinks the density factor toward 1, never below <paramref name="floor"/>.
    /// </summary>
    private static double ShrinkDensityFactor(double factor, double floor = MinDensityFactor)
    {
        // MaxDeltaPRel here scales the excess over 1; the floor bounds the result from below.
        return Math.Max(floor, 1.0 + (factor - 1.0) * MaxDeltaPRel);
    }

    /// <summary>
    /// The vapor molar density at the state in <paramref name="u"/>: the vapor is the feed on
    /// the dew curve and y_i = K_i z_i / sum(K_j z_j) on the bubble curve; its largest
    /// compressibility root gives rho = p / (Z R T). Returns -1 when no positive density exists.
    /// </summary>
    private static double ComputeVaporDensity(double[] u,
                                              double[] z,
                                              Component[] components,
                                              CubicEoS eos,
                                              string phaseType)
    {
        int nc = z.Length;
        double temperature = Math.Exp(u[nc]);
        double pressure = Math.Exp(u[nc + 1]);
        if (temperature <= 0 || pressure <= 0)
        {
            return -1;
        }

        double[] y = new double[nc];
        if (phaseType == "dew")
        {
            for (int i = 0; i < nc; i++)
            {
                y[i] = z[i];
            }
        }
        else
        {
            double[] k = new double[nc];
            for (int i = 0; i < nc; i++)
            {
                k[i] = Math.Exp(u[i]);
            }
            double sum = 0;
            for (int i = 0; i < nc; i++)
            {
                sum += k[i] * z[i];
            }
            if (sum <= 0)
            {
                return -1;
            }
            for (int i = 0; i < nc; i++)
            {
                // Example: K = [2, 0.5] and z = [0.5, 0.5] give a sum of 1.25 and y = [0.8, 0.2].
                y[i] = k[i] * z[i] / sum;
            }
        }

        Mixture vapor = Mixture.CreateUnchecked(components, y);
        double[] roots = eos.Z(temperature, pressure, vapor);
        if (roots.Length == 0)
        {
            return -1;
        }
        // The last root returned is taken as the vapor root.
        double zVapor = roots[roots.Length - 1];
        if (zVapor <= 0)
        {
            return -1;
        }
        // With R in J/(mol K), p in Pa and T in K this gives mol/m^3: p = 1e5, Z = 1, T = 300
        // gives about 40.09.
        return pressure / (zVapor * 8.314462618 * temperature);
    }

    /// <summary>
    /// Newton corrector for a point on the density path: the phase-boundary residuals with the
    /// last equation replaced by the relative deviation from <paramref name="targetRhoV"/>,
    /// with a forward-difference Jacobian and steps limited to 2 in any variable.
    /// Returns the number of iterations taken, or -1 on failure.
    /// </summary>
    private static int CorrectDensityPath(double[] u,
                                          double[] z,
                                          Component[] components,
                                          CubicEoS eos,
                                          string phaseType,
                                          double targetRhoV,
                                          PhaseEnvelopeOptions options)
    {
        int nc = z.Length;
        int size = nc + 2;
        for (int iteration = 0; iteration < options.MaxIterations; iteration++)
        {
            double[] residuals = new double[size];
            CalculateResiduals(u, z, components, eos, phaseType, residuals);
            double rho = ComputeVaporDensity(u, z, components, eos, phaseType);
            if (rho <= 0)
            {
                return -1;
            }
            // Overwrites whatever CalculateResiduals put in the last slot. Being relative, it
            // compares against the same tolerance: rho 44.0 against a target of 44.1 gives about
            // -0.00227.
            residuals[nc + 1] = (rho - targetRhoV) / targetRhoV;

            double maxResidual = 0;
            for (int i = 0; i < size; i++)
            {
                maxResidual = Math.Max(maxResidual, Math.Abs(residuals[i]));
            }
            if (maxResidual < options.Tolerance)
            {
                // The count of Newton updates made; 0 means the starting guess already met the
                // tolerance.
                return iteration;
            }

            double[,] jacobian = new double[size, size];
            for (int j = 0; j < size; j++)
            {
                double[] uPerturbed = new double[size];
                Array.Copy(u, uPerturbed, size);
                // The perturbation is relative for larger entries: ln T ≈ 5.7 gives h = 5.7e-6,
                // while ln K near 0 gets 1e-6.
                double h = 1e-6 * Math.Max(1.0, Math.Abs(u[j]));
                uPerturbed[j] += h;
                double[] perturbed = new double[size];
                CalculateResiduals(uPerturbed, z, components, eos, phaseType, perturbed);
                double rhoPerturbed = ComputeVaporDensity(uPerturbed, z, components, eos, phaseType);
                if (rhoPerturbed <= 0)
                {
                    return -1;
                }
                perturbed[nc + 1] = (rhoPerturbed - targetRhoV) / targetRhoV;
                for (int i = 0; i < size; i++)
                {
                    jacobian[i, j] = (perturbed[i] - residuals[i]) / h;
                }
            }

            double[] delta = new double[size];
            if (!SolveLinearSystem(jacobian, residuals, delta, size))
            {
                return -1;
            }

            double maxDelta = 0;
            for (int i = 0; i < size; i++)
            {
                maxDelta = Math.Max(maxDelta, Math.Abs(delta[i]));
            }
            // Example: a largest delta of 5 gives damping 0.4, so no log variable moves by more
            // than 2 (a factor of about 7.4).
            double damping = maxDelta > 2.0 ? 2.0 / maxDelta : 1.0;
            for (int i = 0; i < size; i++)
            {
                u[i] -= damping * delta[i];
            }

            double temperature = Math.Exp(u[nc]);
            double pressure = Math.Exp(u[nc + 1]);
            // These bounds are looser than the caller's (pressure below 100 Pa), so a point
            // between 10 and 100 Pa converges here but is rejected there.
            if (temperature < 50 || temperature > 2000 || pressure < 10 || pressure > 1e9)
            {
                return -1;
            }
        }
        // Also the result whenever MaxIterations is 0 or negative.
        return -1;
    }

    public DensityPathEnvelopeCalculator()
    {
    }
}
