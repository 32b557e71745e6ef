namespace Mimebex.UnitsOfMeasure.Services;

/// <summary>
/// The order in which operands of a derived-unit signature are written: the SI base units in
/// the conventional dimension order M, L, T, I, Θ, N, J. Units not listed follow, in ordinal order.
/// </summary>
internal static class CanonicalOperandOrder
{
    /// <summary>Numerator order: "kg.m" rather than "m.kg".</summary>
    internal static readonly IReadOnlyList<string> Numerator = ["kg", "m", "s", "A", "K", "mol", "cd"];

    /// <summary>Denominator order: "kg/(m.s2)".</summary>
    internal static readonly IReadOnlyList<string> Denominator = ["kg", "m", "s", "A", "K", "mol", "cd"];

    /// <summary>
    /// The position of <paramref name="abbreviation"/> in <paramref name="order"/>, or
    /// order.Count when it is not listed.
    /// </summary>
    internal static int RankOf(string abbreviation, IReadOnlyList<string> order)
    {
        for (var i = 0; i < order.Count; i++)
        {
            if (string.Equals(order[i], abbreviation, StringComparison.Ordinal))
                return i;
        }

        return order.Count;
    }
}
