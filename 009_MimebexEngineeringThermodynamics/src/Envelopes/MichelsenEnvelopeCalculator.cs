using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Envelopes;

/// <summary>
/// Computes phase envelopes with Michelsen's two-pass method.
/// </summary>
/// <remarks>
/// 1. An initial point is placed on the branch near zero pressure. An outer retry starts
///    instead on the outer liquid boundary.
/// 2. Further points are computed by arclength predictor–corrector steps along the tangent.
/// 3. A sign change of the dominant ln K marks the critical point. It is located with
///    Heidemann–Khalil, or by walking to ln K_reference = 0, or from the reference chord.
/// 4. A bubble-point branch may switch up to three times onto an outer bubble-point branch
///    where the feed is unstable just above the traced point.
/// </remarks>
public class MichelsenEnvelopeCalculator : PhaseEnvelopeCalculatorBase
{
    /// <summary>The single stateless instance of this calculator.</summary>
    public static MichelsenEnvelopeCalculator Default { get; } = new MichelsenEnvelopeCalculator();

    /// <summary>
    /// Tolerance on ln K both for reaching the reference zero and for accepting every K as 1.
    /// </summary>
    private const double CriticalLnK = 1e-3;
    private const double CrossingTemperatureMargin = 0.75;
    private const double CrossingPressureMarginFraction = 0.1;
    private const double CrossingPressureMarginFloor = 3e5;
    // Largest temperature move and relative pressure move of one cut toward the reference zero.
    private const double CrossingMaxDeltaT = 0.25;
    private const double CrossingMaxDeltaPRel = 0.02;
    /// <summary>
    /// Upper bound on walk cuts toward the reference zero.
    /// </summary>
    private const int CrossingCuts = 24;
    // ln K this large anywhere means the state is genuine, whatever Heidemann–Khalil says.
    private const double TrivialPastCriticalLnK = 0.02;
    // A genuine cricondenbar root flips the reference sign with many K's far from 0; a
    // trivial root flips it with the largest |ln K| at 0.01 or under.
    private const double TrivialSignFlipLnK = 0.01;
    /// <summary>
    /// Attempts allowed per point of the budget.
    /// </summary>
    private const int AttemptsPerPoint = 10;
    private const double StallLnTPStep = 1e-6;
    private const int StallPointLimit = 3;
    private const double CriticalAboveCricondenbar = 1.05;
    private const double AboveBubbleProbe = 0.01;
    private const double OuterEdgeMargin = 0.02;
    private const int MaxBranchSwitches = 3;

    /// <summary>
    /// OnStep: Heidemann–Khalil converged and passed Accept; OffStep: converged but off the step;
    /// Unavailable: it failed.
    /// </summary>
    private enum CriticalOnStep
    {
        OnStep,
        OffStep,
        Unavailable,
    }

    /// <summary>
    /// Locates the critical point crossed between two on-branch states: the Heidemann–Khalil
    /// point when it lies on the step, a walk to <c>ln K_reference = 0</c> when that solver is
    /// unavailable, and otherwise the reference chord.
    /// </summary>
    private static (double Tc, double Pc) Crossing(
        double[] before,
        double[] after,
        double[] z,
        Component[] components,
        CubicEoS eos,
        double[] dxds,
        string phaseType,
        PhaseEnvelopeOptions options,
        int reference)
    {
        int nc = z.Length;
        // The chord is computed first so that it is the answer for OffStep, for a rejected walk
        // and for any caught exception.
        var (chordTc, chordPc) = Chord(before, after, nc, reference);
        try
        {
            // OffStep goes straight to the chord: the walk runs only when Heidemann–Khalil is
            // unavailable, and its result must also pass Accept.
            switch (LocateHeidemannKhalil(eos, components, z, before, after, nc, out double onStepTc, out double onStepPc))
            {
                case CriticalOnStep.OnStep:
                    return (onStepTc, onStepPc);

                case CriticalOnStep.Unavailable
                    when TryWalk(before, after, z, components, eos, dxds, phaseType, options, reference, nc, out double[] walked)
                        && Accept(walked, before, after, nc):
                    return (Math.Exp(walked[nc]), Math.Exp(walked[nc + 1]));
            }
        }
        catch (Exception exception) when (exception is ArgumentException or InvalidOperationException
            or ArithmeticException or NotSupportedException)
        {
            // Fall through to the reference chord.
        }
        return (chordTc, chordPc);
    }

    /// <summary>
    /// Converts a supplied Heidemann–Khalil state into <c>(tc, pc)</c> only when that exact
    /// candidate lies on the just-left on-branch trial step. This deliberately has no
    /// cross-component fallback and no broader critical-point search.
    /// </summary>
    private static CriticalOnStep LocateHeidemannKhalil(
        CubicEoS eos,
        Component[] components,
        double[] z,
        double[] before,
        double[] after,
        int nc,
        out double temperature,
        out double pressure)
    {
        if (!TryHeidemannKhalil(eos, components, z, out temperature, out pressure))
        {
            return CriticalOnStep.Unavailable;
        }

        // Only ln T and ln P are filled; Accept reads nothing else.
        var state = new double[nc + 2];
        state[nc] = Math.Log(temperature);
        state[nc + 1] = Math.Log(pressure);
        if (!Accept(state, before, after, nc))
        {
            // The candidate is zeroed so that an off-step point cannot be used by the caller.
            temperature = 0.0;
            pressure = 0.0;
            return CriticalOnStep.OffStep;
        }
        return CriticalOnStep.OnStep;
    }

    /// <summary>
    /// Returns the Heidemann–Khalil critical temperature and pressure for the composition,
    /// or false when that solver fails or does not converge to a positive pressure.
    /// </summary>
    private static bool TryHeidemannKhalil(
        CubicEoS eos,
        Component[] components,
        double[] z,
        out double temperature,
        out double pressure)
    {
        temperature = 0.0;
        pressure = 0.0;
        try
        {
            var critical = new CriticalPoint.HeidemannKhalilCriticalPointSolver().Calculate(
                eos, Mixture.CreateUnchecked(components, z));
            if (!critical.Converged || !double.IsFinite(critical.Tc)
                || !double.IsFinite(critical.Pc) || critical.Pc <= 0.0)
            {
                return false;
            }

            temperature = critical.Tc;
            pressure = critical.Pc;
            return true;
        }
        catch (Exception exception) when (exception is ArgumentException or InvalidOperationException
            or ArithmeticException or NotSupportedException)
        {
            return false;
        }
    }

    private enum TrivialPastCritical
    {
        OnTheEnvelope,
        AtCriticalPoint,
        Collapsed,
    }

    /// <summary>
    /// Past its cricondenbar a walk can run on the trivial root K = 1, and the point it
    /// returns reads as a critical "solution" with tiny residuals. Heidemann–Khalil is the
    /// separate critical screen: when the step brackets its critical temperature and that
    /// point lies on the step, it is accepted as the critical point; otherwise the trace
    /// has collapsed onto the trivial solution.
    /// </summary>
    private static TrivialPastCritical ClassifyTrivialPastCritical(
        double[] before,
        double[] after,
        double[] z,
        Component[] components,
        CubicEoS eos,
        bool isBubble,
        int nc,
        out double temperature,
        out double pressure)
    {
        temperature = 0.0;
        pressure = 0.0;
        // Any |ln K| of 0.02 or more at the later state means a genuine point; Heidemann–Khalil is
        // not called.
        if (GetMaxAbsLnK(after, nc) >= TrivialPastCriticalLnK)
        {
            return TrivialPastCritical.OnTheEnvelope;
        }
        // A failed Heidemann–Khalil solve gives no verdict of collapse; the point stays on the
        // envelope.
        if (!TryHeidemannKhalil(eos, components, z, out double criticalTemperature, out double criticalPressure))
        {
            return TrivialPastCritical.OnTheEnvelope;
        }

        double beforeTemperature = Math.Exp(before[nc]);
        double afterTemperature = Math.Exp(after[nc]);
        // A bubble trace passes the critical point with temperature rising through Tc, a dew trace
        // with it falling.
        bool brackets = isBubble
            ? beforeTemperature <= criticalTemperature && afterTemperature > criticalTemperature
            : beforeTemperature >= criticalTemperature && afterTemperature < criticalTemperature;
        if (!brackets)
        {
            return TrivialPastCritical.OnTheEnvelope;
        }

        var state = new double[nc + 2];
        state[nc] = Math.Log(criticalTemperature);
        state[nc + 1] = Math.Log(criticalPressure);
        // Bracketed but off the step means the trace sits on the trivial root rather than at the
        // critical point.
        if (!Accept(state, before, after, nc))
        {
            return TrivialPastCritical.Collapsed;
        }
        temperature = criticalTemperature;
        pressure = criticalPressure;
        return TrivialPastCritical.AtCriticalPoint;
    }

    /// <summary>
    /// Walks the specification toward <c>ln K_reference = 0</c> in repaired cuts. When a cut
    /// crosses the reference zero, the state between the last two cuts is solved at that zero
    /// and accepted only when every K lies within the critical tolerance of 1.
    /// </summary>
    private static bool TryWalk(
        double[] before,
        double[] after,
        double[] z,
        Component[] components,
        CubicEoS eos,
        double[] dxds,
        string phaseType,
        PhaseEnvelopeOptions options,
        int reference,
        int nc,
        out double[] solved)
    {
        solved = (double[])before.Clone();
        var far = (double[])after.Clone();
        int signNear = Math.Sign(before[reference]);
        var localTangent = Oriented(dxds, before, after, nc);
        // At most 24 cuts, and none once |ln K_reference| is already below 1e-3.
        for (int cut = 0; cut < CrossingCuts && Math.Abs(solved[reference]) >= CriticalLnK; cut++)
        {
            if (!TryCut(solved, far, localTangent, z, components, eos, phaseType, options,
                reference, nc, signNear, out double[] trial, out bool crossed))
            {
                break;
            }
            if (!crossed)
            {
                // A cut that stays on the near side becomes the new near end, and the tangent is
                // re-aimed at the far end.
                Array.Copy(trial, solved, nc + 2);
                localTangent = TangentToward(solved, far, z, components, eos, phaseType, nc, localTangent);
                continue;
            }

            // A crossing cut becomes the new far end, so the pair (solved, far) brackets the
            // reference zero; a failed solve inside that bracket ends the walk, and only the near
            // state is then checked.
            Array.Copy(trial, far, nc + 2);
            if (TrySolveBetween(solved, far, z, components, eos, phaseType, options, reference, nc, out double[] bracketed)
                && GetMaxAbsLnK(bracketed, nc) < CriticalLnK)
            {
                solved = bracketed;
                return true;
            }
            break;
        }
        // Even without a crossing, the walk succeeds only when every K of the last repaired near
        // state lies within 1e-3 of ln K = 0.
        return GetMaxAbsLnK(solved, nc) < CriticalLnK;
    }

    /// <summary>
    /// Takes one trial step from <paramref name="near"/> along <paramref name="direction"/>
    /// and repairs it with the same corrector the tracer uses. A repair that cannot hold the
    /// point on this step halves the step, up to six times.
    /// </summary>
    private static bool TryCut(
        double[] near,
        double[] far,
        double[] direction,
        double[] z,
        Component[] components,
        CubicEoS eos,
        string phaseType,
        PhaseEnvelopeOptions options,
        int reference,
        int nc,
        int signNear,
        out double[] trial,
        out bool crossed)
    {
        trial = new double[nc + 2];
        crossed = false;
        double h = StepTowardZero(near, direction, reference, nc);
        // Six halvings take the step down to h/32 before the cut gives up.
        for (int cut = 0; cut < 6; cut++)
        {
            var predicted = new double[nc + 2];
            for (int index = 0; index < nc + 2; index++)
            {
                predicted[index] = near[index] + h * direction[index];
            }
            Array.Copy(predicted, trial, nc + 2);

            bool corrected = false;
            try
            {
                corrected = CorrectPointArclength(
                    trial, z, components, eos, direction, predicted, phaseType, options);
            }
            catch (Exception exception) when (exception is ArgumentException or InvalidOperationException
                or ArithmeticException)
            {
                corrected = false;
            }

            if (corrected && Accept(trial, near, far, nc) && double.IsFinite(trial[reference]))
            {
                int sign = Math.Sign(trial[reference]);
                // A reference ln K of exactly zero counts as a crossing.
                crossed = sign == 0 || sign != signNear;
                return true;
            }
            h *= 0.5;
        }
        return false;
    }

    /// <summary>
    /// Corrects the chord state between <paramref name="near"/> and <paramref name="far"/> at
    /// <c>ln K_reference = 0</c>, and accepts it only when it lies on that step.
    /// </summary>
    private static bool TrySolveBetween(
        double[] near,
        double[] far,
        double[] z,
        Component[] components,
        CubicEoS eos,
        string phaseType,
        PhaseEnvelopeOptions options,
        int reference,
        int nc,
        out double[] solved)
    {
        solved = ChordState(near, far, nc, reference);
        // Pinning ln K_reference to 0 and passing reference as the specified variable makes the
        // corrector solve at that zero.
        solved[reference] = 0.0;
        try
        {
            if (!CorrectPoint(solved, z, components, eos, reference, phaseType, options))
            {
                return false;
            }
        }
        catch (Exception exception) when (exception is ArgumentException or InvalidOperationException
            or ArithmeticException)
        {
            return false;
        }
        return Accept(solved, near, far, nc);
    }

    /// <summary>
    /// The step toward <c>ln K_reference = 0</c>: half the gap itself, limited to a 0.25 K move
    /// in temperature and a 0.02 move in ln P, and clamped to [1e-5, 0.05].
    /// </summary>
    private static double StepTowardZero(double[] state, double[] direction, int reference, int nc)
    {
        double temperature = Math.Exp(state[nc]);
        double h = 0.05;
        if (Math.Abs(direction[reference]) > 1e-12)
        {
            // Linear distance along the direction to the reference zero; a zero behind the state
            // keeps the default 0.05.
            double zero = -state[reference] / direction[reference];
            if (zero > 0)
            {
                h = 0.5 * zero;
            }
        }
        if (Math.Abs(direction[nc]) > 1e-12)
        {
            // h times the ln T component approximates ΔT/T, so this limits the move to 0.25 K.
            // Example: T = 400 K, component 0.1 gives h ≤ 0.00625.
            h = Math.Min(h, CrossingMaxDeltaT / temperature / Math.Abs(direction[nc]));
        }
        if (Math.Abs(direction[nc + 1]) > 1e-12)
        {
            h = Math.Min(h, CrossingMaxDeltaPRel / Math.Abs(direction[nc + 1]));
        }
        // The lower bound 1e-5 can exceed the limits above, so a tiny step is never smaller than
        // that.
        return Math.Clamp(h, 1e-5, 0.05);
    }

    /// <summary>
    /// Re-solves the tangent at <paramref name="state"/> and orients it toward
    /// <paramref name="far"/>; keeps <paramref name="fallback"/> when the tangent fails.
    /// </summary>
    private static double[] TangentToward(
        double[] state,
        double[] far,
        double[] z,
        Component[] components,
        CubicEoS eos,
        string phaseType,
        int nc,
        double[] fallback)
    {
        var tangent = new double[nc + 2];
        int specified = SelectSpecVariable(fallback, nc);
        if (!CalculateTangent(state, z, components, eos, specified, phaseType, tangent))
        {
            return fallback;
        }
        return Oriented(tangent, state, far, nc);
    }

    private static double[] Oriented(double[] direction, double[] from, double[] toward, int nc)
    {
        var oriented = (double[])direction.Clone();
        double projection = 0.0;
        for (int index = 0; index < nc + 2; index++)
        {
            // A zero projection keeps the direction as given.
            projection += oriented[index] * (toward[index] - from[index]);
        }
        if (projection < 0.0)
        {
            for (int index = 0; index < nc + 2; index++)
            {
                oriented[index] = -oriented[index];
            }
        }
        return oriented;
    }

    /// <summary>
    /// The zero of ln K_reference over the on-branch segment, by linear interpolation
    /// between the two states; the midpoint when that zero is undefined.
    /// </summary>
    private static double[] ChordState(double[] before, double[] after, int nc, int reference)
    {
        double difference = before[reference] - after[reference];
        // Linear zero of ln K_reference along the step. Example: 0.03 before, -0.01 after gives
        // alpha = 0.75; equal values give the midpoint.
        double alpha = difference == 0.0 ? 0.5 : before[reference] / difference;
        if (!double.IsFinite(alpha))
        {
            alpha = 0.5;
        }
        // Clamping keeps the state on the segment when both ends share a sign.
        alpha = Math.Clamp(alpha, 0.0, 1.0);

        var state = new double[nc + 2];
        for (int index = 0; index < nc + 2; index++)
        {
            state[index] = before[index] + alpha * (after[index] - before[index]);
        }
        return state;
    }

    private static (double Tc, double Pc) Chord(
        double[] before, double[] after, int nc, int reference)
    {
        double[] state = ChordState(before, after, nc, reference);
        return (Math.Exp(state[nc]), Math.Exp(state[nc + 1]));
    }

    /// <summary>
    /// Checks the supplied critical state against the final on-branch trial step,
    /// measured against that step's own temperature and pressure change — with a floor, so
    /// a thermally flat step still admits a nearby candidate.
    /// </summary>
    private static bool Accept(double[] state, double[] before, double[] after, int nc)
    {
        double candidateTemperature = Math.Exp(state[nc]);
        double candidatePressure = Math.Exp(state[nc + 1]);
        double beforeTemperature = Math.Exp(before[nc]);
        double afterTemperature = Math.Exp(after[nc]);
        double beforePressure = Math.Exp(before[nc + 1]);
        double afterPressure = Math.Exp(after[nc + 1]);
        if (!double.IsFinite(candidateTemperature) || !double.IsFinite(candidatePressure)
            || candidateTemperature <= 0.0 || candidatePressure <= 0.0)
        {
            return false;
        }
        // Example: a 400 to 404 K step gives a margin of max(0.75, 0.2) = 0.75 K; a 2 bar pressure
        // step gives max(3e5, 2e4) Pa = 3e5 Pa.
        double temperatureMargin = Math.Max(CrossingTemperatureMargin,
            0.05 * Math.Abs(afterTemperature - beforeTemperature));
        double pressureMargin = Math.Max(CrossingPressureMarginFloor,
            CrossingPressureMarginFraction * Math.Abs(afterPressure - beforePressure));
        return candidateTemperature >= Math.Min(beforeTemperature, afterTemperature) - temperatureMargin
            && candidateTemperature <= Math.Max(beforeTemperature, afterTemperature) + temperatureMargin
            && candidatePressure >= Math.Min(beforePressure, afterPressure) - pressureMargin
            && candidatePressure <= Math.Max(beforePressure, afterPressure) + pressureMargin;
    }

    public override string Name => "Michelsen (Two-Pass)";

    /// <summary>
    /// First pass: the bubble and dew branches traced from their low-pressure starts. Second pass:
    /// a bubble branch that stalled on a fixed point is traced again from the outer liquid
    /// boundary, and the retry replaces it when it traces through.
    /// </summary>
    public override PhaseEnvelopeResult Calculate(CubicEoS eos, Mixture mixture, PhaseEnvelopeOptions options)
    {
        // A pure component has a p(T) line, not an envelope: delegate.
        if (mixture.N == 1 || TemperatureSweepEnvelopeCalculator.IsSingleComponent(mixture))
        {
            return TemperatureSweepEnvelopeCalculator.Default.Calculate(eos, mixture, options);
        }

        double[] z = mixture.MoleFractionsArray;
        Component[] components = mixture.ComponentsArray;
        int maxPointsPerBranch = options.NumberOfPoints / 2;

        BranchTrace bubble = TraceCurve(z, components, eos, options, "bubble", maxPointsPerBranch,
            outerRetry: false, out bool bubbleStalled);
        BranchTrace dew = TraceCurve(z, components, eos, options, "dew", maxPointsPerBranch,
            outerRetry: false, out _);

        if (bubbleStalled)
        {
            BranchTrace outer = TraceCurve(z, components, eos, options, "bubble", maxPointsPerBranch,
                outerRetry: true, out _);
            if (outer.Status == EnvelopeBranchStatus.Traced)
            {
                bubble = outer;
            }
        }

        return BuildResult(bubble, dew);
    }

    /// <summary>
    /// When the feed is unstable just above <paramref name="P"/> at <paramref name="T"/>, finds
    /// the bubble point above that pressure and returns its state as ln K, ln T and ln P.
    /// </summary>
    private static bool TryOuterBubble(
        CubicEoS eos,
        Mixture feed,
        double T,
        double P,
        int nc,
        out double[] outer)
    {
        outer = Array.Empty<double>();
        try
        {
            // Instability is probed at 1% above the traced pressure.
            if (MichelsenStability.IsStable(eos, feed, T, P * 1.01, 1e-10, 1e-10, 1e-10, 1000))
            {
                return false;
            }

            var solver = new Saturation(eos, feed);
            // The negated comparison also rejects a NaN upper pressure; the window must reach more
            // than 2% above P.
            if (!solver.TryTwoPhaseWindow(T, out _, out double upperPressure, true)
                || !(upperPressure > P * 1.02))
            {
                return false;
            }

            var saturation = solver.BubbleP(T, upperPressure);
            if (!saturation.Converged || !(saturation.P > P * 1.02) || saturation.K.Length != nc)
            {
                return false;
            }
            outer = new double[nc + 2];
            for (int i = 0; i < nc; i++)
            {
                // A nonpositive or non-finite K has no logarithm, so the whole switch is refused.
                if (saturation.K[i] <= 0.0 || !double.IsFinite(saturation.K[i]))
                {
                    return false;
                }
                outer[i] = Math.Log(saturation.K[i]);
            }
            outer[nc] = Math.Log(T);
            outer[nc + 1] = Math.Log(saturation.P);
            return true;
        }
        catch (Exception exception) when (
            exception is ArgumentException or InvalidOperationException or ArithmeticException)
        {
            return false;
        }
    }

    private static BranchTrace TraceCurve(
        double[] z,
        Component[] components,
        CubicEoS eos,
        PhaseEnvelopeOptions options,
        string phaseType,
        int maxPoints,
        bool outerRetry,
        out bool stalledOnFixedPoint)
    {
        stalledOnFixedPoint = false;
        int nc = z.Length;
        // Any phase type other than "bubble" is traced as a dew curve.
        bool isBubble = phaseType == "bubble";

        var initial = new double[nc + 2];
        bool lowPressure = isBubble
            ? InitializeAtLowPressure(initial, z, components, eos, options.Pstart, options)
            : InitializeAtLowPressureDew(initial, z, components, eos, options.Pstart, options);
        if (!lowPressure)
        {
            return BranchTrace.StartDidNotConverge(phaseType, options.Pstart);
        }
        // A start whose largest |ln K| is under 0.02 is on the trivial root.
        if (GetMaxAbsLnK(initial, nc) < TrivialPastCriticalLnK)
        {
            return BranchTrace.StartOnTrivialSolution(phaseType, options.Pstart);
        }

        if (outerRetry)
        {
            // The outer branch starts on the first outer liquid boundary found by a 2 K
            // temperature scan up to 1.15 times the largest component critical temperature.
            var outerFeed = Mixture.CreateUnchecked(components, z);
            // The low-pressure point must still converge, because its temperature seeds the outer
            // scan.
            double startTemperature = Math.Exp(initial[nc]);
            bool outerStartFound = false;
            double scanTemperature = startTemperature + 2.0;
            while (scanTemperature <= components.Max(component => component.Tc) * 1.15)
            {
                var scan = new Saturation(eos, outerFeed);
                // A boundary is skipped only when its pressure exceeds Pmax.
                if (scan.TryOuterLiquidBoundary(scanTemperature, out var boundary) && !(boundary.P > options.Pmax))
                {
                    for (int i = 0; i < nc; i++)
                    {
                        initial[i] = Math.Log(boundary.K[i]);
                    }
                    initial[nc] = Math.Log(scanTemperature);
                    initial[nc + 1] = Math.Log(boundary.P);
                    outerStartFound = true;
                    break;
                }
                scanTemperature += 2.0;
            }
            if (!outerStartFound)
            {
                return BranchTrace.StartDidNotConverge(phaseType, options.Pstart);
            }
        }

        var points = new List<EnvelopePoint>();
        double tk = Math.Exp(initial[nc]);
        double pk = Math.Exp(initial[nc + 1]);
        double lnKk = GetMaxAbsLnK(initial, nc);
        points.Add(new EnvelopePoint(tk, pk, isBubble, lnKk));

        var newTangent = new double[nc + 2];
        int specVariable = nc; // Specify ln T for the first tangent.
        if (!CalculateTangent(initial, z, components, eos, specVariable, phaseType, newTangent))
        {
            return BranchTrace.Stopped(points, EnvelopeBranchStatus.TangentFailed,
                "no step could be taken from its first point", tk, pk);
        }

        // An outer retry starts toward rising temperature, every other trace toward rising
        // pressure.
        if (outerRetry ? newTangent[nc] < 0.0 : newTangent[nc + 1] < 0.0)
        {
            for (int i = 0; i < nc + 2; i++)
            {
                newTangent[i] = -newTangent[i];
            }
        }

        double stepSize = 0.1;
        int attempts = 0, curveSwitches = 0, totalCorrection = 0, stallRun = 0;
        bool switched = false;
        Mixture? feedMixture = null;
        // The reference component is picked once from the starting state and kept for the whole
        // trace, including after a switch onto an outer branch.
        int largestLnK = 0;
        for (int i = 1; i < nc; i++)
        {
            if (Math.Abs(initial[i]) > Math.Abs(initial[largestLnK]))
            {
                largestLnK = i;
            }
        }
        double previousLnK = lnKk;
        double envelopeEdgeLnK = lnKk;
        bool edgePassSeen = false;
        string? stoppedBecause = null;
        bool foundCritical = false;

        // Two budgets: points recorded and 10 attempts per allowed point.
        for (; points.Count <= maxPoints && attempts < AttemptsPerPoint * maxPoints; attempts++)
        {
            double currentPk = Math.Exp(initial[nc + 1]);
            double currentTk = Math.Exp(initial[nc]);
            // totalCorrection counts consecutive rejected steps and is reset once a step passes
            // every check, so more than 25 means 26 rejections in a row.
            if (currentPk > options.Pmax || totalCorrection > 25)
            {
                stoppedBecause = currentPk > options.Pmax
                    ? FormattableString.Invariant($"it passed Pmax = {options.Pmax / 1e5:G6} bar")
                    : "the corrector failed 26 steps in a row";
                break;
            }

            var predicted = new double[nc + 2];
            for (int i = 0; i < nc + 2; i++)
            {
                predicted[i] = initial[i] + stepSize * newTangent[i];
            }
            ApplyStepLimits(initial, predicted, stepSize, newTangent, nc);

            var final = new double[nc + 2];
            Array.Copy(predicted, final, nc + 2);
            if (!CorrectPointArclength(final, z, components, eos, newTangent, predicted, phaseType, options))
            {
                stepSize *= 0.5;
                totalCorrection++;
                continue;
            }

            double predictedDistance = 0.0, converged = 0.0;
            for (int i = 0; i < nc + 2; i++)
            {
                predictedDistance += (final[i] - predicted[i]) * (final[i] - predicted[i]);
                converged += (predicted[i] - initial[i]) * (predicted[i] - initial[i]);
            }
            // The comparison is of squared lengths: the corrector may move the point at most twice
            // as far as the predictor did. Example: predictor 0.1, corrector 0.25 gives 0.0625 >
            // 0.04, rejected.
            if (predictedDistance > 4.0 * converged)
            {
                stepSize *= 0.5;
                totalCorrection++;
                continue;
            }

            double alignment = 0.0;
            for (int i = 0; i < nc + 2; i++)
            {
                alignment += newTangent[i] * (final[i] - initial[i]);
            }
            // The accepted move must project onto the tangent by at least 5% of the step size,
            // which rejects points that went backwards or sideways.
            if (alignment < stepSize * 0.05)
            {
                stepSize *= 0.5;
                totalCorrection++;
                continue;
            }

            double endTc = Math.Exp(final[nc]);
            double endPc = Math.Exp(final[nc + 1]);
            // A converged point that moves too far in temperature or pressure in one step
            // is rejected and the step is halved.
            const double maxOuterTraceDeltaTK = 15.0;
            double deltaTc = Math.Abs(endTc - currentTk);
            double deltaPcRel = currentPk > 0.0 ? Math.Abs(endPc - currentPk) / currentPk : 0.0;
            if (deltaTc > maxOuterTraceDeltaTK || deltaPcRel > MaxDeltaPRel)
            {
                stepSize *= 0.5;
                totalCorrection++;
                continue;
            }
            // Reset only after the corrector, distance, alignment and move-size checks have all
            // passed.
            totalCorrection = 0;

            if (outerRetry)
            {
                feedMixture ??= Mixture.CreateUnchecked(components, z);
                if (!new Saturation(eos, feedMixture)
                    .IsConfirmedOuterLiquidBoundary(endTc, endPc))
                {
                    stoppedBecause = "it could not confirm the outer liquid boundary";
                    break;
                }
            }

            double currentLnK = GetMaxAbsLnK(final, nc);
            // Turning back means rising temperature on a bubble trace and falling temperature on a
            // dew trace.
            bool returned = phaseType == "bubble"
                ? final[nc] > initial[nc]
                : final[nc] < initial[nc];
            // A sign flip of the reference ln K counts only when the previous value was nonzero.
            bool crossingReference = System.Math.Sign(final[largestLnK]) != System.Math.Sign(initial[largestLnK])
                && initial[largestLnK] != 0.0;
            if (points.Count > 3 && returned && crossingReference)
            {
                // Both ends with every |ln K| under 0.01 means the step may be on the trivial
                // root.
                if (GetMaxAbsLnK(initial, nc) < 0.01 && currentLnK < 0.01)
                {
                    // Both ends of the step are near-trivial: only a Heidemann–Khalil point on
                    // the step is accepted as the critical point.
                    if (LocateHeidemannKhalil(eos, components, z, initial, final, nc, out double eqTc, out double eqPc)
                        is CriticalOnStep.OnStep
                        && CommitCritical(points, eqTc, eqPc, isBubble, outerRetry, eos,
                            ref feedMixture, components, z, ref stoppedBecause))
                    {
                        foundCritical = true;
                        switched = true;
                        break;
                    }
                    // In an outer retry CommitCritical may already have set the reason; it is
                    // kept.
                    if (stoppedBecause != null) break;
                    stoppedBecause = "it collapsed onto the trivial solution K = 1";
                    break;
                }
                var (tc, pc) = Crossing(initial, final, z, components, eos,
                    newTangent, phaseType, options, largestLnK);
                if (!CommitCritical(points, tc, pc, isBubble, outerRetry, eos,
                    ref feedMixture, components, z, ref stoppedBecause))
                {
                    break;
                }
                foundCritical = true;
                switched = true;
                break;
            }
            if (points.Count > 3 && returned)
            {
                var outcome = ClassifyTrivialPastCritical(initial, final, z, components, eos,
                    isBubble, nc, out double trivialTc, out double trivialPc);
                if (outcome != TrivialPastCritical.OnTheEnvelope)
                {
                    if (outcome == TrivialPastCritical.AtCriticalPoint
                        && CommitCritical(points, trivialTc, trivialPc, isBubble, outerRetry, eos,
                            ref feedMixture, components, z, ref stoppedBecause))
                    {
                        foundCritical = true;
                        switched = true;
                        break;
                    }
                    if (stoppedBecause != null) break;
                    stoppedBecause = "it collapsed onto the trivial solution K = 1";
                    break;
                }
            }
            // Example: previous 1.0, current 0.35 is under 0.4, a jump rather than an approach.
            if (previousLnK > 0.8 && currentLnK < previousLnK * 0.4 && points.Count > 3)
            {
                stoppedBecause = "the corrector jumped toward K = 1 from a point far from the critical";
                break;
            }

            // envelopeEdgeLnK follows the lowest ln K since the last rise. A drop of more than
            // 0.05 marks an edge pass; a later rise above the edge by 0.1 or by 30% ends the trace
            // as Traced. Example: edge 0.5, a rise to 0.61 ends it.
            bool loss = currentLnK > previousLnK;
            if (currentLnK < previousLnK - 0.05 && points.Count > 3)
            {
                edgePassSeen = true;
            }
            if (edgePassSeen && points.Count > 5 && loss
                && (currentLnK > envelopeEdgeLnK + 0.1 || currentLnK > envelopeEdgeLnK * 1.3))
            {
                switched = true;
                break;
            }
            // A rise that did not end the trace restarts edge tracking from the current value.
            if (loss)
            {
                envelopeEdgeLnK = currentLnK;
                edgePassSeen = false;
            }
            else if (currentLnK < envelopeEdgeLnK)
            {
                envelopeEdgeLnK = currentLnK;
            }
            previousLnK = currentLnK;

            // Points below 100 Pa or outside 50–2000 K are not recorded and the state does not
            // advance, so the next attempt predicts again from the same point with the same
            // tangent and step size; only previousLnK has moved on.
            if (endPc < 100.0 || endTc < 50.0 || endTc > 2000.0)
            {
                continue;
            }

            // Three accepted steps in a row that move ln T plus ln P by under 1e-6 count as a
            // stall; the two points recorded before it are removed as well.
            if (Math.Abs(final[nc] - initial[nc]) + Math.Abs(final[nc + 1] - initial[nc + 1]) < StallLnTPStep)
            {
                if (++stallRun >= StallPointLimit)
                {
                    points.RemoveRange(points.Count - 2, 2);
                    stoppedBecause = "it stalled on a fixed point";
                    stalledOnFixedPoint = true;
                    break;
                }
            }
            else
            {
                stallRun = 0;
            }

            points.Add(new EnvelopePoint(endTc, endPc, isBubble, currentLnK));
            Array.Copy(final, initial, nc + 2);

            // Only an inner bubble trace switches branches, at most three times; the feed mixture
            // is built once and reused.
            if (isBubble && !outerRetry && curveSwitches < MaxBranchSwitches
                && TryOuterBubble(eos, feedMixture ??= Mixture.CreateUnchecked(components, z),
                    endTc, endPc, nc, out double[] outer))
            {
                // The outer bubble point replaces the point just traced and the trace
                // continues from there.
                points.RemoveAt(points.Count - 1);
                Array.Copy(outer, initial, nc + 2);
                points.Add(new EnvelopePoint(Math.Exp(initial[nc]), Math.Exp(initial[nc + 1]),
                    isBubble, GetMaxAbsLnK(initial, nc)));
                curveSwitches++;

                // After a switch the tangent restarts with ln T specified and points toward rising
                // pressure, and step size, stall and edge tracking all restart.
                specVariable = nc;
                if (!CalculateTangent(initial, z, components, eos, specVariable, phaseType, newTangent))
                {
                    stoppedBecause = "no step could be taken from the outer branch";
                    break;
                }
                if (newTangent[nc + 1] < 0.0)
                {
                    for (int i = 0; i < nc + 2; i++)
                    {
                        newTangent[i] = -newTangent[i];
                    }
                }
                stepSize = 0.1;
                stallRun = 0;
                previousLnK = GetMaxAbsLnK(initial, nc);
                envelopeEdgeLnK = previousLnK;
                edgePassSeen = false;
                continue;
            }

            // Re-solve the tangent with the best specification and keep the direction of travel.
            var previousTangent = new double[nc + 2];
            Array.Copy(newTangent, previousTangent, nc + 2);

            // The specification is chosen from the previous tangent, and the new one is flipped
            // below to keep the direction of travel.
            specVariable = SelectSpecVariable(previousTangent, nc);
            if (!CalculateTangent(initial, z, components, eos, specVariable, phaseType, newTangent))
            {
                stoppedBecause = "the tangent could not be computed";
                break;
            }

            double pdot = 0.0;
            for (int i = 0; i < nc + 2; i++)
            {
                pdot += newTangent[i] * previousTangent[i];
            }
            if (pdot < 0.0)
            {
                for (int i = 0; i < nc + 2; i++)
                {
                    newTangent[i] = -newTangent[i];
                }
            }

            // Step size grows by 20% per accepted point, up to a fixed cap.
            stepSize = Math.Min(stepSize * 1.2, 0.30000000000000004);
        }

        double lastTc = Math.Exp(initial[nc]);
        double lastPc = Math.Exp(initial[nc + 1]);

        // Drop the points traced past the one nearest K = 1.
        if (points.Count > 3)
        {
            int nearestIndex = 0;
            double nearestLnK = points[0].MaxAbsLnK;
            for (int i = 1; i < points.Count; i++)
            {
                if (points[i].MaxAbsLnK < nearestLnK)
                {
                    nearestLnK = points[i].MaxAbsLnK;
                    nearestIndex = i;
                }
            }
            if (nearestIndex < points.Count - 1)
            {
                points.RemoveRange(nearestIndex + 1, points.Count - nearestIndex - 1);
            }
        }

        // Without a critical point, drop trailing points the corrector jumped toward K = 1.
        while (!foundCritical && points.Count > 3)
        {
            double previousMaxLnK = points[^2].MaxAbsLnK;
            double lastMaxLnK = points[^1].MaxAbsLnK;
            if (!(previousMaxLnK > 0.8) || !(lastMaxLnK < previousMaxLnK * 0.4))
            {
                break;
            }
            points.RemoveAt(points.Count - 1);
        }

        // Remove single points that dip more than 5 K back and return, when they lie more
        // than 10 K off the midpoint of their neighbours.
        for (int index = 1; index < points.Count - 1; index++)
        {
            double temperatureStep = points[index].T - points[index - 1].T;
            double returningStep = points[index + 1].T - points[index].T;
            // Example: 400, 390, 402 K: the midpoint is 401, the middle point is 11 K off,
            // removed; index steps back to recheck the new neighbour.
            if (temperatureStep < -5.0 && returningStep > 5.0)
            {
                double interpolatedT = (points[index - 1].T + points[index + 1].T) / 2.0;
                if (Math.Abs(points[index].T - interpolatedT) > 10.0)
                {
                    points.RemoveAt(index);
                    index--;
                }
            }
        }

        // switched is set both for a committed critical point and for an edge rise.
        if (switched)
        {
            return new BranchTrace(points, EnvelopeBranchStatus.Traced, string.Empty);
        }

        return BranchTrace.Stopped(points, EnvelopeBranchStatus.StoppedBeforeCritical,
            stoppedBecause ?? FormattableString.Invariant($"it ran out of its {maxPoints}-point budget"),
            lastTc, lastPc);
    }

    private static bool CommitCritical(
        List<EnvelopePoint> points,
        double tc,
        double pc,
        bool isBubble,
        bool outerRetry,
        CubicEoS eos,
        ref Mixture? feed,
        Component[] components,
        double[] z,
        ref string? stoppedBecause)
    {
        // In an outer retry the critical point must itself lie on a confirmed outer liquid
        // boundary.
        if (outerRetry)
        {
            feed ??= Mixture.CreateUnchecked(components, z);
            if (!new Saturation(eos, feed).IsConfirmedOuterLiquidBoundary(tc, pc))
            {
                stoppedBecause = "it could not confirm the interpolated critical point";
                return false;
            }
        }
        points.Add(new EnvelopePoint(tc, pc, isBubble, 0.0));
        return true;
    }

}
