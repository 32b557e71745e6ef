/*
 * Stores a unit's inputs together with the result they produced, and decides whether new inputs
 * match closely enough to reuse that result. Matching walks ports by position, then the streams
 * within each port, using one hundredth of the solve's tear tolerances.
 */
namespace Mimebex.Engineering.Process.Flowsheet;

using System;

internal sealed class SkipMemo
{
    public SkipMemo(UnitInputs inputs, UnitResult result)
    {
        this.Inputs = inputs;
        this.Result = result;
    }

    public UnitInputs Inputs { get; }

    public UnitResult Result { get; }

    /// <summary>
    /// Ports must agree in count, order and name and carry equally many streams, so a reordered
    /// port list is a mismatch even when the streams are identical.
    /// </summary>
    internal static bool Same(
        UnitInputs previous, UnitInputs current, SolveOptions options)
    {
        if (previous.Material.Count != current.Material.Count
            || previous.Energy.Count != current.Energy.Count) return false;

        for (var portIndex = 0; portIndex < previous.Material.Count; portIndex++)
        {
            var left = previous.Material[portIndex];
            var right = current.Material[portIndex];
            if (!string.Equals(left.Port, right.Port, StringComparison.Ordinal)
                || left.Streams.Count != right.Streams.Count) return false;
            for (var streamIndex = 0; streamIndex < left.Streams.Count; streamIndex++)
                if (!Same(left.Streams[streamIndex], right.Streams[streamIndex], options))
                    return false;
        }

        // Energy power is compared as a relative change against the flow tolerance, scaled down
        // the same way as material flows.
        var energyRelative =
            options.Tolerances.Flow * 0.01;
        for (var portIndex = 0; portIndex < previous.Energy.Count; portIndex++)
        {
            var left = previous.Energy[portIndex];
            var right = current.Energy[portIndex];
            if (!string.Equals(left.Port, right.Port, StringComparison.Ordinal)
                || left.Streams.Count != right.Streams.Count) return false;
            for (var streamIndex = 0; streamIndex < left.Streams.Count; streamIndex++)
            {
                var before = left.Streams[streamIndex];
                var after = right.Streams[streamIndex];
                if (before.Kind != after.Kind
                    || StreamOrder.Relative(before.Power, after.Power)
                        > energyRelative) return false;
            }
        }

        return true;
    }

    private static bool Same(
        MaterialStream left, MaterialStream right, SolveOptions options)
    {
        // Material streams must share the very same package instance and component count. Example:
        // a temperature tolerance of 0.1 allows an absolute difference of 0.001. Flows compare by
        // relative change against one hundredth of the flow tolerance, total first, then each
        // component by index.
        if (!ReferenceEquals(left.Package, right.Package)
            || left.MolarFlows.Count != right.MolarFlows.Count) return false;

        var tolerances = options.Tolerances;
        var memo = 0.01;
        if (Math.Abs(left.Temperature - right.Temperature)
            > tolerances.Temperature * memo) return false;
        if (Math.Abs(left.Pressure - right.Pressure)
            > tolerances.Pressure * memo) return false;
        if (Math.Abs(left.Enthalpy - right.Enthalpy)
            > tolerances.Enthalpy * memo) return false;

        var flow = tolerances.Flow * memo;
        if (StreamOrder.Relative(left.TotalMolarFlow, right.TotalMolarFlow) > flow)
            return false;
        for (var index = 0; index < left.MolarFlows.Count; index++)
            if (StreamOrder.Relative(left.MolarFlows[index], right.MolarFlows[index])
                > flow) return false;
        return true;
    }
}
