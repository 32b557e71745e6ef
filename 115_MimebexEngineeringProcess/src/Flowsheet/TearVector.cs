namespace Mimebex.Engineering.Process.Flowsheet;

using PH = Mimebex.Engineering.Thermodynamics.Flash.FlashSpec.PH;

/// <summary>
/// Packs a list of tear streams into one vector and back, works out the per-variable
/// scales and move thresholds a test or an accelerator needs, and realises a proposed
/// vector into streams the flowsheet can use again.
///
/// A tear list is one vector per stream: pressure, molar enthalpy, then one molar
/// flow per component.
/// </summary>
internal static class TearVector
    {
    /// <summary>
    /// Flattens tear streams into one vector.
    /// </summary>
    internal static double[] Pack(IReadOnlyList<MaterialStream> streams)
        {
        // Each stream takes 2 + component-count slots. Two streams of three components pack to 2 *
        // (2 + 3) = 10 values.
        var length = 0;
        foreach (var stream in streams)
            {
            length += 2 + stream.MolarFlows.Count;
            }

        var packed = new double[length];
        var index = 0;
        foreach (var stream in streams)
            {
            // The layout is fixed: pressure, then enthalpy, then flows. Scales, MoveThresholds and
            // Realize read the same offsets, so a change here must be made in all of them.
            packed[index++] = stream.Pressure;
            packed[index++] = stream.Enthalpy;

            for (var component = 0; component < stream.MolarFlows.Count; component++)
                {
                packed[index++] = stream.MolarFlows[component];
                }
            }

        return packed;
        }

    /// <summary>
    /// The per-variable scales: the pressure tolerance floored at <c>1e-4</c>, the
    /// enthalpy tolerance floored at <c>1e-8</c>, and for each flow the relative flow
    /// tolerance times the larger of its assumed and calculated magnitudes, floored at
    /// <c>1e-12</c>.
    /// </summary>
    internal static double[] Scales(IReadOnlyList<MaterialStream> assumed, IReadOnlyList<MaterialStream> calculated, TearTolerances tolerances)
        {
        var x = Pack(assumed);
        var g = Pack(calculated);
        var scale = new double[x.Length];
        var offset = 0;

        foreach (var stream in assumed)
            {
            // Pressure and enthalpy scales are absolute, not relative. The floors stop a zero
            // tolerance from giving a zero scale.
            scale[offset++] = Math.Max(tolerances.Pressure, 1e-4);
            scale[offset++] = Math.Max(tolerances.Enthalpy, 1e-8);

            for (var component = 0; component < stream.MolarFlows.Count; component++)
                {
                // A flow's scale is relative to the larger of the two sides. Flows 50 and 52 with
                // a flow tolerance of 1e-4 give 52 * 1e-4 = 0.0052.
                var magnitude = Math.Max(Math.Abs(x[offset]), Math.Abs(g[offset]));
                scale[offset] = Math.Max(magnitude * tolerances.Flow, 1e-12);
                offset++;
                }
            }

        return scale;
        }

    /// <summary>
    /// The per-variable move thresholds, same shape as <see cref="Scales"/>. These are
    /// what an accelerator compares a move against, and they keep the tolerances'
    /// meaning instead of a bare 1e-12 guard.
    /// </summary>
    internal static double[] MoveThresholds(IReadOnlyList<MaterialStream> assumed, IReadOnlyList<MaterialStream> calculated, TearTolerances tolerances)
        {
        var length = 0;
        foreach (var stream in assumed)
            {
            length += 2 + stream.MolarFlows.Count;
            }

        var thresholds = new double[length];
        var offset = 0;
        for (var stream = 0; stream < assumed.Count; stream++)
            {
            // Unlike Scales, these are not floored. A zero tolerance therefore makes any nonzero
            // pressure or enthalpy move count as a move.
            thresholds[offset++] = tolerances.Pressure;
            thresholds[offset++] = tolerances.Enthalpy;
            var a = assumed[stream];
            var c = calculated[stream];
            for (var component = 0; component < a.MolarFlows.Count; component++)
                {
                // The calculated stream is indexed by the assumed stream's component count.
                // Callers run RequireSameShape first so the counts agree.
                var magnitude = Math.Max(Math.Abs(a.MolarFlows[component]), Math.Abs(c.MolarFlows[component]));
                thresholds[offset++] = Math.Max(magnitude * tolerances.Flow, 1e-12);
                }
            }

        return thresholds;
        }

    /// <summary>
    /// Rejects pairs that cannot be sides of one tear: a different package or a
    /// different component count.
    /// </summary>
    internal static void RequireSameShape(IReadOnlyList<MaterialStream> assumed, IReadOnlyList<MaterialStream> calculated)
        {
        if (assumed.Count != calculated.Count)
            {
            throw new ArgumentException("The assumed and calculated tear lists must be the same length.", nameof(calculated));
            }

        for (var i = 0; i < assumed.Count; i++)
            {
            if (assumed[i] is null || calculated[i] is null)
                {
                throw new ArgumentException("A tear stream is null.", nameof(assumed));
                }

            // The package test is by reference, so two distinct instances that are otherwise equal
            // are still rejected.
            if (!ReferenceEquals(assumed[i].Package, calculated[i].Package)
                || assumed[i].MolarFlows.Count != calculated[i].MolarFlows.Count)
                {
                throw new ArgumentException(
                    "Assumed and calculated tears must share a fluid package and a component count.",
                    nameof(calculated));
                }
            }
        }

    /// <summary>
    /// Working out, per tear: clip each molar flow to zero when it is negative or not
    /// finite, N = sum of the clipped flows; if N is at or below <c>1e-12</c> the result
    /// is a zero stream; otherwise <c>z_j = f_j / N</c> and the stream is formed with
    /// <c>new PH(P, H)</c>. An invalid state, non-convergence or an exception becomes a
    /// <see cref="NotConvergedReason.TearNotRealised"/> naming the tear, never a
    /// fabricated stream.
    /// </summary>
    internal static IReadOnlyList<MaterialStream> Realize(IReadOnlyList<MaterialStream> calculated, double[] proposed)
        {
        var realised = new MaterialStream[calculated.Count];
        var offset = 0;

        for (var index = 0; index < calculated.Count; index++)
            {
            var template = calculated[index];
            var components = template.MolarFlows.Count;
            // The proposed vector must follow the Pack layout of the calculated list. The offset
            // carries across streams.
            var pressure = proposed[offset++];
            var enthalpy = proposed[offset++];

            var flows = new double[components];
            var total = 0d;
            for (var component = 0; component < components; component++)
                {
                // Negative or non-finite flows become zero rather than failing. For example [3,
                // -1, NaN] clips to [3, 0, 0] with total 3.
                var clipped = proposed[offset++];
                if (!double.IsFinite(clipped) || clipped < 0)
                    {
                    clipped = 0d;
                    }

                flows[component] = clipped;
                total += clipped;
                }

            // This check runs before pressure and enthalpy are validated. A tear with no flow
            // therefore never fails on a bad state; ZeroTear patches the state instead.
            if (!double.IsFinite(total) || total <= 1e-12)
                {
                realised[index] = ZeroTear(template, pressure, enthalpy);
                continue;
                }

            if (!double.IsFinite(pressure) || pressure <= 0 || !double.IsFinite(enthalpy))
                {
                throw NotRealised(index, "The proposed pressure and molar enthalpy must be finite, and the pressure must be positive.");
                }

            // The catch filter lets FlowsheetException through unwrapped, including the
            // non-convergence thrown here, and cancellation too. Any other failure is wrapped with
            // the tear's number.
            try
                {
                var z = new double[components];
                for (var component = 0; component < components; component++)
                    {
                    // Flows [3, 1] give z = [0.75, 0.25].
                    z[component] = flows[component] / total;
                    }

                var spec = new PH(pressure, enthalpy);
                var solved = template.Package.Flash(spec, z, null);
                if (!solved.Converged)
                    {
                    throw NotRealised(index, "The flash did not converge.");
                    }

                // The clipped flows are stored, not the proposed ones, so the stream's flows agree
                // with the z that was flashed.
                realised[index] = MaterialStream.Adopt(template.Package, solved, flows, enthalpy, spec);
                }
            catch (Exception ex) when (ex is not FlowsheetException and not OperationCanceledException)
                {
                throw NotRealised(index, ex.Message, ex);
                }
            }

        return realised;
        }

    /// <summary>
    /// A zero tear keeps the template's composition. An invalid pressure or enthalpy is
    /// replaced by the template's own, so the tear still carries a valid state.
    /// </summary>
    private static MaterialStream ZeroTear(MaterialStream template, double pressure, double enthalpy)
        {
        // A zero tear still needs a usable state, so the template's pressure and enthalpy stand in
        // for invalid values.
        if (!double.IsFinite(pressure) || pressure <= 0)
            {
            pressure = template.Pressure;
            }

        if (!double.IsFinite(enthalpy))
            {
            enthalpy = template.Enthalpy;
            }

        // With no flow there is no composition to derive, so the template's mole fractions are
        // copied.
        var comp = new double[template.MoleFractions.Count];
        for (var i = 0; i < comp.Length; i++)
            {
            comp[i] = template.MoleFractions[i];
            }

        return MaterialStream.AdoptZero(
            template.Package,
            template.Equilibrium,
            comp,
            enthalpy,
            new PH(pressure, enthalpy),
            template.Temperature,
            pressure);
        }

    /// <summary>
    /// The message numbers tears from one, so index 0 reads "Tear stream 1".
    /// </summary>
    private static FlowsheetException NotRealised(int index, string detail, Exception? inner = null)
        => new(
            $"Tear stream {index + 1} could not be realised by a PH flash. {detail}",
            NotConvergedReason.TearNotRealised,
            inner);
    }
