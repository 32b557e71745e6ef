namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// The per-sweep measurement of how far the recycles are from closed, and of how fast the
/// estimate of that is improving.
///
/// <para>
/// Separate because it has state that is not a sweep's: an estimated spectral radius of the
/// fixed-point map. That radius belongs to a sequence of sweeps, so it cannot live on the one
/// result a single sweep returns.
/// </para>
/// </summary>
internal sealed class TearErrorTracker
{
    /// <summary>
    /// A scaled tear residual below this is floating-point dust, and the rate of dust's
    /// differences is meaningless.
    /// </summary>
    private const double UnknownRateDust = 1e-8;

    /// <summary>
    /// Two sweeps this close together cannot give a meaningful slope.
    /// Floating-point dust divided by a tiny step is a huge slope.
    /// </summary>
    private const double RateMove = 1e-3;

    /// <summary>
    /// Per-tear history is indexed by the tear's position in the list passed to Record.
    /// </summary>
    private double[][] _previousAssumed = Array.Empty<double[]>();
    private double[][] _previousCalculated = Array.Empty<double[]>();
    private double?[] _rate = Array.Empty<double?>();

    /// <summary>Whether any tear's measured rate reached 1 above the dust floor.</summary>
    public bool Diverging { get; private set; }

    /// <summary>The largest per-tear residual gap this sweep, undiscounted.</summary>
    public double Step { get; private set; }

    /// <param name="iteration">Carried onto each tear's recorded measurement.</param>
    /// <returns>
    /// The convergence decision's error: the worst remaining gap, discounted by the spectral
    /// radius of the tear map when one has been measured.
    /// </returns>
    public double Record(
        SolveOptions options,
        List<FlowsheetEdge> tears,
        List<MaterialStream> assumed,
        List<MaterialStream> calculated,
        int iteration,
        List<TearResidual> residuals)
    {
        // Only a change in count resets the history. A same-sized tear list keeps each position's
        // previous values and rate.
        if (_rate.Length != tears.Count)
        {
            // The tear set may change between iterations, so the estimates reset with it
            // rather than being carried across a set change.
            _previousAssumed = new double[tears.Count][];
            _previousCalculated = new double[tears.Count][];
            _rate = new double?[tears.Count];
        }

        // Reset on every call, so both describe only this sweep.
        Diverging = false;
        Step = 0;
        var error = 0.0;
        for (var edge = 0; edge < tears.Count; edge++)
        {
            // assumed and calculated are read in parallel with tears, so all three must be the
            // same length.
            var (residual, remaining) = Measure(
                options, tears[edge].Name, iteration,
                assumed[edge], calculated[edge], edge);
            residuals.Add(residual);
            if (residual.Scaled > Step)
            {
                Step = residual.Scaled;
            }
            // The decision error is the worst per-tear Metric. It is not the ErrorOf stored on the
            // residual, which never turns an unknown rate into infinity.
            if (remaining > error)
            {
                error = remaining;
            }
        }
        return error;
    }

    private (TearResidual Residual, double Metric) Measure(
        SolveOptions options, string edge, int iteration,
        MaterialStream assumed, MaterialStream calculated, int index)
    {
        // Every index below pairs the two streams' components, so a changed count cannot be
        // compared.
        if (assumed.MolarFlows.Count != calculated.MolarFlows.Count)
        {
            throw new FlowsheetException(
                $"Tear '{edge}' changed component count.", NotConvergedReason.NotSolved);
        }
        // The layout is [0] pressure, [1] enthalpy, [2] total flow, then one slot per component.
        // Temperature is reported but never enters the gap or the rate.
        var state = Values(assumed);
        var other = Values(calculated);
        var allowance = Allowances(assumed, calculated, options);
        var real = RealVariables(assumed, calculated, options);
        // Both readings: over every variable, and over the real ones alone.
        var step = Gap(state, other, allowance, false, real);
        var realStep = Gap(state, other, allowance, true, real);

        var rate = _rate[index];
        var lastState = _previousAssumed[index];
        var lastNext = _previousCalculated[index];
        // A slope needs a previous pair of the same length, so the first sweep after a reset
        // leaves the rate null.
        if (lastState is not null && lastNext is not null && lastState.Length == state.Length)
        {
            // A sweep that gives no measurable slope keeps the last genuine estimate.
            var slope = SignedSlope(state, other, lastState, lastNext, allowance, real);
            if (slope.HasValue)
            {
                rate = slope;
                _rate[index] = rate;
            }
        }
        // Stored after the slope is taken, so the next sweep compares against this one.
        _previousAssumed[index] = state;
        _previousCalculated[index] = other;

        // The pattern is false for a null rate, so an unmeasured map never counts as diverging.
        if (rate is >= 1.0 && step > UnknownRateDust)
        {
            Diverging = true;
        }

        var error = ErrorOf(step, rate);
        var concentrations = new double[assumed.MolarFlows.Count];
        for (var index2 = 0; index2 < concentrations.Length; index2++)
        {
            concentrations[index2] =
                Relative(assumed.MolarFlows[index2], calculated.MolarFlows[index2]);
        }

        // Temperature, pressure and enthalpy are reported as absolute differences; the flows are
        // relative.
        return (new TearResidual(
            edge: edge,
            iteration: iteration,
            temperature: Math.Abs(assumed.Temperature - calculated.Temperature),
            pressure: Math.Abs(assumed.Pressure - calculated.Pressure),
            enthalpy: Math.Abs(assumed.Enthalpy - calculated.Enthalpy),
            totalFlow: Relative(assumed.TotalMolarFlow, calculated.TotalMolarFlow),
            componentFlows: Array.AsReadOnly(concentrations),
            scaled: step,
            contraction: rate,
            error: error), Metric(step, realStep, rate));
    }

    /// <summary>What convergence compares: the gap, discounted by the map's own rate.</summary>
    /// <remarks>
    /// Below the dust floor the gap is returned as it is. Without a measured rate the gap
    /// passes only when its real variables are at dust too, and otherwise counts as
    /// positive infinity. A rate of 1 or more leaves nothing to discount and is refused outright.
    /// </remarks>
    private static double Metric(double step, double realStep, double? rate)
    {
        // Example: step 0.5 with rate 0.8 gives 0.5 / 0.2 = 2.5. With no rate, step 0.5 and a real
        // step of 2e-9 pass as 0.5, while a real step of 1e-3 gives infinity.
        if (step <= UnknownRateDust)
        {
            return step;
        }
        if (rate is null)
        {
            return realStep <= UnknownRateDust ? step : double.PositiveInfinity;
        }
        if (rate.Value >= 1.0 || !double.IsFinite(ErrorOf(step, rate)))
        {
            return double.PositiveInfinity;
        }

        return ErrorOf(step, rate);
    }

    private static double ErrorOf(double step, double? rate)
    {
        if (step <= UnknownRateDust)
        {
            return step;
        }
        // A missing or non-finite rate leaves the step undiscounted.
        if (rate is null || !double.IsFinite(rate.Value))
        {
            return step;
        }
        if (rate.Value >= 1.0)
        {
            return double.PositiveInfinity;
        }

        // A negative rate shrinks the error. Step 0.5 with rate -1 gives 0.5 / 2 = 0.25.
        return step / (1 - rate.Value);
    }

    /// <summary>
    /// The local rate of the map: how far the calculated values moved between two sweeps,
    /// per unit of the assumed values' own movement, both scaled by the allowance. The
    /// largest rate over the real variables is reported.
    /// </summary>
    private static double? SignedSlope(
        double[] state, double[] next, double[] previousState, double[] previousNext,
        double[] allowance, bool[] real)
    {
        // Stays null when no real variable moved past RateMove, so the caller keeps its last rate.
        double? worst = null;
        for (var index = 0; index < state.Length; index++)
        {
            if (!real[index])
            {
                continue;
            }
            var scale = allowance[index];
            // !(scale > 0) also rejects NaN.
            if (!(scale > 0) || !double.IsFinite(scale))
            {
                continue;
            }
            var variableMove = (state[index] - previousState[index]) / scale;
            // Keep this guard only for essentially no movement.
            if (!(Math.Abs(variableMove) > RateMove) || !double.IsFinite(variableMove))
            {
                continue;
            }

            // Example: with allowance 1, the assumed value moves 10 to 12 and the calculated value
            // moves 11 to 12.6, so the rate is 1.6 / 2 = 0.8.
            var ratio = (next[index] - previousNext[index]) / scale / variableMove;
            // Signed, not the absolute value, so an overshoot is not ranked as the worst rate.
            if (double.IsFinite(ratio)
                && (worst is null || ratio > worst.Value))
            {
                worst = ratio;
            }
        }
        return worst;
    }

    /// <summary>Flow variables below the physical resolution are phantom.</summary>
    private static bool[] RealVariables(
        MaterialStream assumed, MaterialStream calculated, SolveOptions options)
    {
        // Same layout as Values, so index 2 is total flow.
        var count = 3 + assumed.MolarFlows.Count;
        var real = new bool[count];
        // Pressure and enthalpy are always real.
        real[0] = true;
        real[1] = true;
        real[2] = IsRealFlow(assumed.TotalMolarFlow, calculated.TotalMolarFlow, options.Tolerances.Flow);
        for (var index = 0; index < assumed.MolarFlows.Count; index++)
        {
            real[3 + index] = IsRealFlow(
                assumed.MolarFlows[index], calculated.MolarFlows[index], options.Tolerances.Flow);
        }
        return real;
    }

    /// <summary>A flow is real when its size times the tolerance reaches 1e-12.</summary>
    private static bool IsRealFlow(double left, double right, double tolerance)
    {
        // Example: with tolerance 1e-6, a flow of 1e-7 gives 1e-13 and is phantom; a flow of 1e-6
        // gives 1e-12 and is real.
        return Math.Max(Math.Abs(left), Math.Abs(right)) * tolerance >= 1e-12;
    }

    private static double Gap(
        double[] left, double[] right, double[] allowance, bool realOnly, bool[] real)
    {
        // Each difference is scaled by its allowance; an allowance that is not positive
        // and finite is skipped rather than divided by.
        double max = 0;
        // Nothing here decides the gate unless at least one variable was kept at all.
        var any = false;
        for (var index = 0; index < left.Length; index++)
        {
            if (realOnly && !real[index])
            {
                continue;
            }

            var denominator = allowance[index];
            if (!(denominator > 0) || !double.IsFinite(denominator))
            {
                continue;
            }

            any = true;
            var gap = Math.Abs(left[index] - right[index]) / denominator;
            if (gap > max)
            {
                max = gap;
            }
        }

        // When every variable is skipped, the gap is 0.
        return any ? max : 0;
    }

    private static double[] Values(MaterialStream stream)
    {
        var values = new double[3 + stream.MolarFlows.Count];
        values[0] = stream.Pressure;
        values[1] = stream.Enthalpy;
        values[2] = stream.TotalMolarFlow;
        for (var index = 0; index < stream.MolarFlows.Count; index++)
        {
            values[3 + index] = stream.MolarFlows[index];
        }
        return values;
    }

    private static double[] Allowances(
        MaterialStream assumed, MaterialStream calculated, SolveOptions options)
    {
        var values = new double[3 + assumed.MolarFlows.Count];
        // Pressure and enthalpy take absolute allowances from the options. A value that is not
        // positive and finite drops them from both Gap and SignedSlope.
        values[0] = options.Tolerances.Pressure;
        values[1] = options.Tolerances.Enthalpy;
        values[2] = FlowAllowance(
            assumed.TotalMolarFlow, calculated.TotalMolarFlow, options.Tolerances.Flow);
        for (var index = 0; index < assumed.MolarFlows.Count; index++)
        {
            values[3 + index] = FlowAllowance(
                assumed.MolarFlows[index], calculated.MolarFlows[index], options.Tolerances.Flow);
        }
        return values;
    }

    /// <remarks>
    /// The allowance is floored at a small positive value so an all-zero tear guess still
    /// compares.
    /// </remarks>
    private static double FlowAllowance(double left, double right, double tolerance)
    {
        var scale = Math.Max(Math.Abs(left), Math.Abs(right));
        // Example: tolerance 1e-4 with flows 50 and 49 gives 5e-3. Two zero flows get the 1e-12
        // floor.
        return Math.Max(tolerance * scale, 1e-12);
    }

    /// <summary>
    /// Used only for the reported total and component flow differences.
    /// </summary>
    private static double Relative(double left, double right)
    {
        var scale = Math.Max(Math.Abs(left), Math.Abs(right));
        return scale == 0 ? 0 : Math.Abs(left - right) / scale;
    }
}
