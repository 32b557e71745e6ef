using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Quality;

/// <summary>
/// Thermodynamic-consistency check for saturated-oil/gas relations
/// (<c>Bo</c>, <c>Bg</c>, <c>Rs</c>, <c>Rv</c> and their pressure derivatives), either at a single
/// state or over a tabulated pressure grid. The five Coats identities <c>I₁</c>-<c>I₅</c> are
/// reported as <see cref="CoatsChecks"/>.
/// </summary>
public static class CoatsPvtConsistency
{
    /// <summary>
    /// Consistency of a single saturated state against the Coats identities
    /// <c>I₁</c>-<c>I₅</c>. Everything is evaluated <b>exactly at</b> <paramref name="state"/> —
    /// derivatives are taken as supplied. The caller is responsible for supplying the derivatives
    /// (for a table, the node-level difference quotients that <see cref="CheckSaturatedTable(IReadOnlyList{double}, IReadOnlyList{double}, IReadOnlyList{double}, IReadOnlyList{double}, IReadOnlyList{double})"/>
    /// computes internally).
    /// </summary>
    public static CoatsChecks Check(in CoatsSaturatedState state)
    {
        // Bo and Bg must be strictly positive. Rs and Rv may be zero, since Rv is zero when
        // untracked. The derivatives only need to be finite and may have either sign. Invalid
        // input is rejected here, before any comparison can quietly come out false.
        Validate.That(state.Bo, "state.Bo").IsFinite().IsPositive();
        Validate.That(state.Bg, "state.Bg").IsFinite().IsPositive();
        Validate.That(state.Rs, "state.Rs").IsFinite().IsNonNegative();
        Validate.That(state.Rv, "state.Rv").IsFinite().IsNonNegative();
        Validate.That(state.DBoDp, "state.DBoDp").IsFinite();
        Validate.That(state.DBgDp, "state.DBgDp").IsFinite();
        Validate.That(state.DRsDp, "state.DRsDp").IsFinite();
        Validate.That(state.DRvDp, "state.DRvDp").IsFinite();

        // I₁ and I₂ share this factor. With Rv = 0 it is exactly 1, so I₁ reduces to Bg·∂Rs/∂p >
        // ∂Bo/∂p.
        double oneMinusRvRs = 1.0 - state.Rv * state.Rs;

        // All comparisons are strict, so an exact equality counts as a failure.
        return new CoatsChecks(
            SaturatedOilCompressibility: (state.Bg - state.Rv * state.Bo) * state.DRsDp > state.DBoDp * oneMinusRvRs,
            SaturatedGasCompressibility: (state.Bo - state.Rs * state.Bg) * state.DRvDp > state.DBgDp * oneMinusRvRs,
            DissolvedRatioProduct: state.Rs * state.Rv < 1.0,
            PositiveFreeGas: state.Bg - state.Rv * state.Bo > 0.0,
            PositiveFreeOil: state.Bo - state.Rs * state.Bg > 0.0);
    }

    /// <summary>
    /// Consistency check over a tabulated saturated-oil/gas set, one
    /// <see cref="CoatsIntervalCheck"/> per adjacent node pair
    /// <c>[pressure[i], pressure[i+1]]</c>: the five Coats identities (<see cref="CoatsChecks"/>)
    /// evaluated at both nodes with the difference-quotient derivatives over the interval.
    /// </summary>
    /// <remarks>
    /// Node count must be at least 2 (one interval). <paramref name="pressure"/> must be strictly
    /// ascending; <paramref name="Bo"/>, <paramref name="Bg"/>, <paramref name="Rs"/>,
    /// <paramref name="Rv"/> must match its length and be finite.
    /// </remarks>
    public static CoatsTableCheck CheckSaturatedTable(
        IReadOnlyList<double> pressure,
        IReadOnlyList<double> Bo,
        IReadOnlyList<double> Bg,
        IReadOnlyList<double> Rs,
        IReadOnlyList<double> Rv)
    {
        // The whole table is validated before any interval is computed, so the method either
        // throws or returns a result for every interval.
        ValidateTable(pressure, Bo, Bg, Rs, Rv);

        CoatsIntervalCheck[] intervals = new CoatsIntervalCheck[pressure.Count - 1];
        for (int i = 0; i < intervals.Length; i++)
        {
            // Strict ascending order guarantees span > 0, so these quotients never divide by zero.
            // Example: pressures 1000 and 1500 with Bo 1.20 and 1.25 give ∂Bo/∂p = 0.05 / 500 =
            // 1e-4.
            double span = pressure[i + 1] - pressure[i];
            double dBodP = (Bo[i + 1] - Bo[i]) / span;
            double dBgDp = (Bg[i + 1] - Bg[i]) / span;
            double dRsDp = (Rs[i + 1] - Rs[i]) / span;
            double dRvDp = (Rv[i + 1] - Rv[i]) / span;

            // All five Coats checks at both node points,
            // AND'd into one result per interval (an interval holds only when it holds at both ends).
            var atFrom = Check(new CoatsSaturatedState(Bo[i], Bg[i], Rs[i], Rv[i], dBodP, dBgDp, dRsDp, dRvDp));
            // Both ends use the same interval derivatives; only the node values differ.
            var atTo = Check(new CoatsSaturatedState(Bo[i + 1], Bg[i + 1], Rs[i + 1], Rv[i + 1], dBodP, dBgDp, dRsDp, dRvDp));
            intervals[i] = new CoatsIntervalCheck(pressure[i], pressure[i + 1], atFrom.And(atTo));
        }
        return new CoatsTableCheck(intervals);
    }

    /// <summary>
    /// Thin convenience for tables without an <c>Rv</c> column. Delegates to
    /// <see cref="CheckSaturatedTable(IReadOnlyList{double}, IReadOnlyList{double}, IReadOnlyList{double}, IReadOnlyList{double}, IReadOnlyList{double})"/>
    /// with <c>Rv = 0</c> at every node.
    /// </summary>
    public static CoatsTableCheck CheckSaturatedTable(
        IReadOnlyList<double> pressure,
        IReadOnlyList<double> Bo,
        IReadOnlyList<double> Bg,
        IReadOnlyList<double> Rs)
    {
        ArgumentNullException.ThrowIfNull(pressure);
        // pressure is null-checked first because its Count sizes the Rv column. A new double array
        // is all zeros and matches pressure's length, so the length check passes.
        return CheckSaturatedTable(pressure, Bo, Bg, Rs, new double[pressure.Count]);
    }

    private static void ValidateTable(
        IReadOnlyList<double> pressure,
        IReadOnlyList<double> Bo,
        IReadOnlyList<double> Bg,
        IReadOnlyList<double> Rs,
        IReadOnlyList<double> Rv)
    {
        ArgumentNullException.ThrowIfNull(pressure);
        ArgumentNullException.ThrowIfNull(Bo);
        ArgumentNullException.ThrowIfNull(Bg);
        ArgumentNullException.ThrowIfNull(Rs);
        ArgumentNullException.ThrowIfNull(Rv);

        // With fewer than two nodes there is no interval, and zero nodes would give a negative
        // array length.
        if (pressure.Count < 2)
            throw new ArgumentException($"pressure must have at least 2 nodes to form an interval. Got: {pressure.Count}.", nameof(pressure));

        RequireSameLength(pressure, Bo, nameof(Bo));
        RequireSameLength(pressure, Bg, nameof(Bg));
        RequireSameLength(pressure, Rs, nameof(Rs));
        RequireSameLength(pressure, Rv, nameof(Rv));

        RequireFiniteColumn(pressure, nameof(pressure));
        RequireFiniteColumn(Bo, nameof(Bo));
        RequireFiniteColumn(Bg, nameof(Bg));
        RequireFiniteColumn(Rs, nameof(Rs));
        RequireFiniteColumn(Rv, nameof(Rv));

        // Equal neighbouring pressures are rejected too, because they would give a zero span.
        for (int i = 1; i < pressure.Count; i++)
        {
            if (pressure[i] <= pressure[i - 1])
                throw new ArgumentException(
                    $"pressure must be strictly ascending; pressure[{i}] = {pressure[i]} is not greater than pressure[{i - 1}] = {pressure[i - 1]}.",
                    nameof(pressure));
        }
    }

    private static void RequireSameLength(IReadOnlyList<double> pressure, IReadOnlyList<double> column, string paramName)
    {
        if (column.Count != pressure.Count)
            throw new ArgumentException($"{paramName} has {column.Count} nodes but pressure has {pressure.Count}.", paramName);
    }

    /// <summary>
    /// This checks every element, so a NaN or infinity anywhere in a column is reported with its
    /// index.
    /// </summary>
    private static void RequireFiniteColumn(IReadOnlyList<double> column, string paramName)
    {
        for (int i = 0; i < column.Count; i++)
        {
            if (!double.IsFinite(column[i]))
                throw new ArgumentException($"{paramName}[{i}] must be finite. Got: {column[i]}.", paramName);
        }
    }
}
