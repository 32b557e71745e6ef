using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;

namespace Mimebex.Engineering.VFP.Traverse;

/// <summary>
/// Fixed-point traverse over a pipe whose pressure gradient (psi/ft) is given
/// as a function of the flow rates and the pressure. The pressure change
/// across the pipe is found by repeatedly evaluating the gradient at the
/// midpoint pressure of the pipe and multiplying it by the pipe length.
///
/// For a downstream march the caller supplies the inlet pressure and the
/// gradient is evaluated at <c>p_inlet - change / 2</c>. For an upstream march
/// the caller supplies the outlet pressure and the pressure at the midpoint of
/// an increment is <c>p_outlet + change / 2</c>.
///
/// In either case the iteration is seeded with the gradient at the known
/// pressure: the initial provisional change predicts the pressure drop with the
/// gradient at whichever end pressure was supplied.
///
/// Changes are kept inside bounds that hold the unknown end pressure at or
/// above the minimum pressure, and the midpoint pressure is floored at the
/// minimum pressure before the gradient is evaluated.
/// </summary>
public class FixedPointTraverseCalculator : IPressureTraverseCalculator
{
    /// <summary>
    /// Default tolerance: the iteration stops when
    /// |change - previous change| &lt; 0.0001.
    /// </summary>
    public const double DefaultTolerance = 0.0001;

    /// <summary>
    /// Default maximum number of iterations.
    /// </summary>
    public const int DefaultMaxIterations = 100;

    /// <summary>
    /// Default minimum (wellhead) pressure in psia.
    /// </summary>
    public const double DefaultMinPressure = 14.7;

    /// <summary>
    /// Default relaxation applied to the update: no relaxation (the full
    /// update). A plain iteration is tried first and, if it fails to converge,
    /// an under-relaxed retry is made.
    /// </summary>
    public const double DefaultRelaxation = 1.0;

    /// <summary>
    /// Relaxation used when an under-relaxation retry is required and no
    /// relaxation was specified; 30% of the previous change is retained.
    /// </summary>
    private const double UnderRelaxedRetry = 0.7;

    private readonly double _tolerance;
    private readonly int _maxIterations;
    private readonly double _minPressure;
    private readonly double _relaxation;

    /// <summary>
    /// Minimum (wellhead) pressure in psia.
    /// </summary>
    public double MinPressurePsi => _minPressure;

    public FixedPointTraverseCalculator()
        : this(DefaultTolerance, DefaultMaxIterations, DefaultMinPressure, DefaultRelaxation)
    {
    }

    public FixedPointTraverseCalculator(
        double tolerance,
        int maxIterations = DefaultMaxIterations,
        double minPressure = DefaultMinPressure,
        double relaxation = DefaultRelaxation)
    {
        _tolerance = tolerance;
        _maxIterations = maxIterations;
        _minPressure = minPressure;
        _relaxation = relaxation;
    }

    public Pressure OutletPressure(
        PressureGradientFunc gradientFunc,
        Length pipeLength,
        Pressure inletPressure,
        FlowRate Ql,
        FlowRate Qg)
    {
        double p1Psi = inletPressure.Psi;
        double lengthFt = pipeLength.Feet;

        // A positive change is a pressure drop, so the outlet is p1 - change. A negative gradient
        // gives a negative change and an outlet above the inlet.
        double changePsi = CalculatePressureChangePsi(gradientFunc, lengthFt, p1Psi, Ql, Qg, fromInlet: true);

        // maxChange is p1 - minPressure, so the outlet never falls below the minimum. For example,
        // p1 = 100 and a minimum of 14.7 give a change of at most 85.3 and an outlet of at least
        // 14.7.
        return Pressure.FromPsi(p1Psi - changePsi);
    }

    public Pressure InletPressure(
        PressureGradientFunc gradientFunc,
        Length pipeLength,
        Pressure outletPressure,
        FlowRate Ql,
        FlowRate Qg)
    {
        double p2Psi = outletPressure.Psi;
        double lengthFt = pipeLength.Feet;

        // For an upstream march the known (outlet) pressure is p2 and the
        // pressure at the midpoint of the pipe is p2 + change / 2.
        double changePsi = CalculatePressureChangePsi(gradientFunc, lengthFt, p2Psi, Ql, Qg, fromInlet: false);

        // minChange is minPressure - p2, so a negative change cannot take the inlet below the
        // minimum. For example, p2 = 50 gives a change of no less than -35.3 and an inlet of at
        // least 14.7.
        return Pressure.FromPsi(p2Psi + changePsi);
    }

    /// <summary>
    /// The fixed-point update from a known end pressure.
    /// </summary>
    /// <param name="gradientFunc">Gradient as a function of the flow rates and
    /// the pressure.</param>
    /// <param name="pipeLengthFeet">Length of the pipe, feet.</param>
    /// <param name="knownPressurePsi">The known end pressure, psia - the inlet
    /// pressure for a downstream march, the outlet pressure for an upstream
    /// march.</param>
    /// <param name="Ql">Liquid flow rate.</param>
    /// <param name="Qg">Gas flow rate.</param>
    /// <param name="fromInlet">True when the known pressure is the inlet
    /// pressure and the unknown is the outlet pressure.</param>
    private double CalculatePressureChangePsi(
        PressureGradientFunc gradientFunc,
        double pipeLengthFeet,
        double knownPressurePsi,
        FlowRate Ql,
        FlowRate Qg,
        bool fromInlet)
    {
        Pressure knownPressure = Pressure.FromPsi(knownPressurePsi);

        // The seed is the gradient at the known pressure over the whole pipe.
        // The bounds keep the unknown end pressure at or above the minimum
        // pressure: the outlet for a downstream march, the inlet for an
        // upstream march.
        double currentChange = gradientFunc.Invoke(Ql, Qg, knownPressure).PsiPerFt * pipeLengthFeet;
        // The seed itself is not clamped here. ChangeAtMidpoint clamps it before it is used to
        // place the midpoint.
        double maxChange = fromInlet
            ? knownPressurePsi - _minPressure
            : double.PositiveInfinity;
        // Each direction is bounded on one side only. A larger change always moves the unknown end
        // pressure away from the minimum on the other side.
        double minChange = fromInlet
            ? double.NegativeInfinity
            : _minPressure - knownPressurePsi;

        // A plain iteration is tried first: when it converges, the procedure
        // does not invoke under-relaxation. The retry under-relaxation is
        // applied only when the plain iteration fails to converge.
        if (_relaxation == 1.0
            && TryPlainIteration(gradientFunc, pipeLengthFeet, knownPressurePsi, Ql, Qg, minChange, maxChange, currentChange, fromInlet, out double plainChange))
        {
            // Only the default relaxation of 1.0 tries the plain iteration. Any other relaxation
            // goes straight to the damped loop.
            return plainChange;
        }

        // The retry starts again from the seed.
        double relaxationFactor = _relaxation == 1.0 ? UnderRelaxedRetry : _relaxation;

        // currentChange was passed to TryPlainIteration by value, so this loop restarts from the
        // seed and not from where the plain iteration stopped.
        for (int i = 0; i < _maxIterations; i++)
        {
            double changeAtMidpoint = ChangeAtMidpoint(
                gradientFunc, pipeLengthFeet, knownPressurePsi, Ql, Qg, minChange, maxChange, currentChange, fromInlet);

            // Applies under-relaxation to dampen the update.
            double change = relaxationFactor * changeAtMidpoint + (1.0 - relaxationFactor) * currentChange;

            // The test is on the relaxed step, which is relaxationFactor times the raw residual.
            // With 0.7, a raw residual of 0.00014 gives a step of 0.000098 and already passes.
            if (Math.Abs(change - currentChange) < _tolerance)
            {
                return change;
            }

            currentChange = change;
        }

        // If we hit the maximum number of iterations, accept the latest change
        // rather than throwing.
        return currentChange;
    }

    /// <summary>
    /// Runs the plain (fully relaxed) iteration for at most the maximum number
    /// of iterations, but gives up as soon as a round has not closed at least
    /// half the gap left by the previous round, or when the gradient throws.
    /// </summary>
    /// <param name="change">The converged change, when true is returned.</param>
    private bool TryPlainIteration(
        PressureGradientFunc gradientFunc,
        double pipeLengthFeet,
        double knownPressurePsi,
        FlowRate Ql,
        FlowRate Qg,
        double minChange,
        double maxChange,
        double currentChange,
        bool fromInlet,
        out double change)
    {
        // The gap left by the previous round, beginning with infinity so that
        // the first round is never rejected.
        double gap = double.PositiveInfinity;

        // OperationCanceledException is not caught and propagates. Any other exception from the
        // gradient ends the plain attempt.
        try
        {
            for (int attempt = 0; attempt < _maxIterations; attempt++)
            {
                double candidate = ChangeAtMidpoint(
                    gradientFunc, pipeLengthFeet, knownPressurePsi, Ql, Qg, minChange, maxChange, currentChange, fromInlet);
                double roundGap = Math.Abs(candidate - currentChange);

                // A NaN gap fails this test, so NaN is never returned as converged.
                if (roundGap < _tolerance)
                {
                    change = candidate;
                    return true;
                }

                // Written as a negation so that a NaN gap also stops the loop. On the first round
                // gap / 2 is still infinity, so any finite gap passes.
                if (!(roundGap <= gap / 2))
                {
                    break;
                }

                gap = roundGap;
                // This only changes the local copy. The caller's seed stays untouched for the
                // retry.
                currentChange = candidate;
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // A fault in the gradient during the plain iteration falls back to
            // the under-relaxed retry.
        }

        // NaN is only a placeholder. Callers read change only when true is returned.
        change = double.NaN;
        return false;
    }

    /// <summary>
    /// Evaluates the gradient at the midpoint of an increment whose change is
    /// estimated to be <paramref name="currentChange"/> - at
    /// p_known - change / 2 for a downstream march, at p_known + change / 2 for
    /// an upstream march - multiplies it by the pipe length, and keeps the
    /// result inside the bounds.
    /// </summary>
    private double ChangeAtMidpoint(
        PressureGradientFunc gradientFunc,
        double pipeLengthFeet,
        double knownPressurePsi,
        FlowRate Ql,
        FlowRate Qg,
        double minChange,
        double maxChange,
        double currentChange,
        bool fromInlet)
    {
        // The current change is kept inside the bounds.
        double limitedChange = WithinFloor(currentChange, minChange, maxChange);

        // The midpoint pressure is floored at the minimum pressure before the
        // gradient is evaluated.
        double midpoint = fromInlet
            ? knownPressurePsi - limitedChange / 2
            : knownPressurePsi + limitedChange / 2;

        // With the change inside the bounds, the midpoint is already at least (known + minimum) /
        // 2. This floor therefore only acts when the known pressure is itself below the minimum.
        midpoint = Math.Max(midpoint, _minPressure);

        // The resulting change is held to the bounds as well.
        return WithinFloor(gradientFunc.Invoke(Ql, Qg, Pressure.FromPsi(midpoint)).PsiPerFt * pipeLengthFeet, minChange, maxChange);
    }

    /// <summary>
    /// Caps the change at <paramref name="maxChange"/> and floors a negative
    /// change at <paramref name="minChange"/>.
    /// </summary>
    private static double WithinFloor(double change, double minChange, double maxChange)
    {
        double within = Math.Min(change, maxChange);

        // minChange is applied only to negative changes. A non-negative change is returned after
        // the cap alone, even when minChange is positive.
        if (within >= 0)
        {
            return within;
        }

        // For a downstream march minChange is negative infinity, so this leaves the value
        // unchanged.
        return Math.Max(within, minChange);
    }
}
