namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// The combined view of the streams on a port: their summed component flows, mole fractions, mean enthalpy and
/// lowest pressure.
/// </summary>
/// <param name="Package">
/// The fluid package the composition is in. All streams on the port share one package.
/// </param>
/// <param name="Flows">
/// The summed component molar flow rates of the flowing streams.
/// </param>
/// <param name="Fractions">
/// The mole fractions of <see cref="Flows"/>, which sum to one.
/// </param>
/// <param name="Enthalpy">
/// The flow-weighted mean specific enthalpy of the flowing streams.
/// </param>
/// <param name="TotalMolarFlow">
/// The total molar flow rate of the flowing streams, positive and finite.
/// </param>
/// <param name="MinimumPressure">
/// The lowest pressure among the flowing streams on the port.
/// </param>
internal readonly record struct InletMix(
IFluidPackage Package, double[] Flows, double[] Fractions, double Enthalpy, double TotalMolarFlow, double MinimumPressure)
{
    /// <summary>
    /// Combine the streams on a port into one view.
    /// </summary>
    /// <param name="unit"> The name of the unit the port belongs to. </param>
    /// <param name="port"> The name of the port. </param>
    /// <param name="streams"> The streams on the port. </param>
    /// <returns> The combined view of the flowing streams. </returns>
    /// <exception cref="UnitOperationException">
    /// The port has no stream, the streams do not share one package and component list, or the combined flow is
    /// not positive and finite.
    /// </exception>
    internal static InletMix Of(string unit, string port, IReadOnlyList<MaterialStream> streams)
    {
        // Of throws on an empty port, while AllEmpty returns null for the same case.
        if (streams.Count == 0)
            throw new UnitOperationException(unit, port, $"{unit} port '{port}' has no stream.", null);

        // The first stream fixes the package and component count that every other stream is
        // checked against.
        IFluidPackage package = streams[0].Package;
        int count = package.Components.Count;
        double[] flows = new double[count];
        double enthalpyFlow = 0;
        double totalFlow = 0;
        // Starts at +infinity so the first flowing stream always replaces it. It stays infinite
        // only when nothing flows, which the check below rejects.
        double minimumPressure = double.PositiveInfinity;
        bool anyFlowing = false;

        foreach (MaterialStream stream in streams)
        {
            // Checked before the zero-flow skip, so an idle stream with another package or
            // component list still fails the mix.
            RequireShared(unit, port, stream, package, count);
            // Idle streams add nothing and never lower MinimumPressure.
            if (ZeroFlow.Is(stream)) continue;

            anyFlowing = true;
            for (int i = 0; i < count; i++)
                flows[i] += stream.MolarFlows[i];
            totalFlow += stream.TotalMolarFlow;
            // Summed as flow times specific enthalpy, then divided by total flow at the end.
            // Example: 2 at 10 and 1 at 40 give (20 + 40) / 3 = 20.
            enthalpyFlow += stream.TotalMolarFlow * stream.Enthalpy;
            if (stream.Pressure < minimumPressure)
                minimumPressure = stream.Pressure;
        }

        // !(totalFlow > 0) also rejects NaN, and flowing streams whose totals sum to zero or below
        // fail here too.
        if (!anyFlowing || !(totalFlow > 0) || !double.IsFinite(enthalpyFlow))
            throw new UnitOperationException(unit, port, $"{unit} inlet flow on port '{port}' must be positive and finite.", null);

        double[] fractions = new double[count];
        // The summed component flows are divided by the summed stream totals, so the fractions add
        // to one only as far as each stream's flows match its own total.
        for (int i = 0; i < count; i++)
            fractions[i] = flows[i] / totalFlow;

        return new InletMix(package, flows, fractions, enthalpyFlow / totalFlow, totalFlow, minimumPressure);
    }

    /// <summary>
    /// The stream with the lowest pressure when every stream on the port carries no flow.
    /// </summary>
    /// <param name="unit"> The name of the unit the port belongs to. </param>
    /// <param name="port"> The name of the port. </param>
    /// <param name="streams"> The streams on the port. </param>
    /// <returns>
    /// The lowest-pressure stream, or <c>null</c> when the port has no stream or any stream is flowing.
    /// </returns>
    internal static MaterialStream? AllEmpty(string unit, string port, IReadOnlyList<MaterialStream> streams)
    {
        if (streams.Count == 0) return null;

        IFluidPackage package = streams[0].Package;
        int count = package.Components.Count;
        MaterialStream? lowest = null;

        foreach (MaterialStream stream in streams)
        {
            RequireShared(unit, port, stream, package, count);
            // Returns at the first flowing stream, so the streams after it are not checked for a
            // shared package.
            if (!ZeroFlow.Is(stream)) return null;
            if (lowest is null || stream.Pressure < lowest.Pressure)
                lowest = stream;
        }

        return lowest;
    }

    private static void RequireShared(string unit, string port, MaterialStream stream, IFluidPackage package, int count)
    {
        // A null stream raises ArgumentNullException, not UnitOperationException.
        ArgumentNullException.ThrowIfNull(stream);
        if (!ReferenceEquals(stream.Package, package) || stream.MolarFlows.Count != count)
            throw new UnitOperationException(unit, port, $"{unit} inlets must share one fluid package and one component list.", null);
    }
}
