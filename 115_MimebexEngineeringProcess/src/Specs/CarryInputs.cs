/*
 * Decides whether two sets of resolved unit inputs are identical down to the bit. It compares the
 * material port groups, then the energy port groups, matching each by position, and returns false
 * at the first difference in count, port name, stream count or value. Doubles are compared by
 * their 64-bit pattern, not with ==, so an identical NaN counts as equal while 0.0 and -0.0 count
 * as different.
 */
namespace Mimebex.Engineering.Process.Specs;

using Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// Exact-bits equality of one unit's resolved inputs: ports and stream counts in order, each material stream's
/// package instance and state values, and each energy stream's kind and power.
/// </summary>
internal static class CarryInputs
{
    /// <summary>
    /// Groups are paired by index rather than looked up by port name, so the same ports listed in a
    /// different order compare unequal.
    /// </summary>
    internal static bool Same(UnitInputs left, UnitInputs right)
    {
        // Checking both counts first keeps the indexed reads of right inside its bounds in both
        // loops below.
        if (left.Material.Count != right.Material.Count
            || left.Energy.Count != right.Energy.Count)
        {
            return false;
        }

        for (var index = 0; index < left.Material.Count; index++)
        {
            var a = left.Material[index];
            var b = right.Material[index];
            // An ordinal comparison means port names match only when every character, including
            // case, is identical.
            if (!string.Equals(a.Port, b.Port, StringComparison.Ordinal)
                || a.Streams.Count != b.Streams.Count)
            {
                return false;
            }

            for (var stream = 0; stream < a.Streams.Count; stream++)
            {
                if (!Same(a.Streams[stream], b.Streams[stream]))
                {
                    return false;
                }
            }
        }

        for (var index = 0; index < left.Energy.Count; index++)
        {
            var a = left.Energy[index];
            var b = right.Energy[index];
            if (!string.Equals(a.Port, b.Port, StringComparison.Ordinal)
                || a.Streams.Count != b.Streams.Count)
            {
                return false;
            }

            for (var stream = 0; stream < a.Streams.Count; stream++)
            {
                // An energy stream is compared on its kind and power alone.
                if (a.Streams[stream].Kind != b.Streams[stream].Kind
                    || !Same(a.Streams[stream].Power, b.Streams[stream].Power))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Fields are tested from cheapest to costliest, so most mismatches are found before the
    /// per-component loops run.
    /// </summary>
    private static bool Same(MaterialStream left, MaterialStream right)
    {
        // The package must be the very same instance; every state value is compared bit for bit.
        if (!ReferenceEquals(left.Package, right.Package))
        {
            return false;
        }

        if (!Same(left.Temperature, right.Temperature)
            || !Same(left.Pressure, right.Pressure))
        {
            return false;
        }

        if (!Same(left.Enthalpy, right.Enthalpy))
        {
            return false;
        }

        // Both list lengths are checked before either loop, so every index read on right is valid.
        if (left.MolarFlows.Count != right.MolarFlows.Count
            || left.MoleFractions.Count != right.MoleFractions.Count)
        {
            return false;
        }

        for (var index = 0; index < left.MolarFlows.Count; index++)
        {
            if (!Same(left.MolarFlows[index], right.MolarFlows[index]))
            {
                return false;
            }
        }

        for (var index = 0; index < left.MoleFractions.Count; index++)
        {
            if (!Same(left.MoleFractions[index], right.MoleFractions[index]))
            {
                return false;
            }
        }

        // Equilibrium and Spec fall back on their own Equals, so this final step is only as strict
        // as those types make it.
        return left.Equilibrium.Equals(right.Equilibrium)
            && left.Spec.Equals(right.Spec);
    }

    /// <summary>
    /// For example, 0.0 and -0.0 have different bit patterns and return false, while 1e-300
    /// compared with itself returns true.
    /// </summary>
    private static bool Same(double left, double right) =>
        BitConverter.DoubleToInt64Bits(left) == BitConverter.DoubleToInt64Bits(right);
}
