using System.Collections.Immutable;

namespace Mimebex.Engineering.Thermodynamics.Eos.Kij;

/// <summary>
/// A source-ordered coefficient table for one published kij algorithm.
/// Rows and columns are source rows and columns; no ordering is inferred.
/// </summary>
public sealed class KijCoefficientTable
{
    /// <summary>
    /// Rows keep source order, so a row index names the same binary pair as the published table.
    /// </summary>
    internal KijCoefficientTable(ImmutableArray<KijCoefficientSet> rows)
    {
        if (rows.IsDefaultOrEmpty)
        {
            throw new ArgumentException(
                "A Nikos coefficient table has one row per binary pair.",
                nameof(rows));
        }

        // Default and empty arrays are rejected above; a null entry is rejected here, so
        // Coefficients never reads a null set.
        for (var i = 0; i < rows.Length; i++)
        {
            if (rows[i] is null)
            {
                throw new ArgumentException("A row is missing.", nameof(rows));
            }
        }

        Rows = rows;
    }

    public ImmutableArray<KijCoefficientSet> Rows { get; }

    public int RowCount => Rows.Length;

    /// <summary>
    /// Each row is one δ0, δ1, δ2 triple, so the column count is fixed.
    /// </summary>
    public int ColumnCount => 3;

    /// <summary>
    /// Return the coefficients of one source cell: δ0, δ1 or δ2 of one row.
    /// </summary>
    /// <param name="row">A source row index.</param>
    /// <param name="column">A source column index: 0 is δ0, 1 is δ1, and 2 is δ2.</param>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="row"/> is invalid or the
    /// column is not δ0, δ1, or δ2 (<c>paramName</c> <c>row</c> or <c>column</c>).</exception>
    public ImmutableArray<double> Coefficients(int row, int column)
    {
        // The unsigned cast turns a negative row into a large value, so one comparison rejects
        // both ends.
        if ((uint)row >= (uint)Rows.Length)
        {
            throw new ArgumentOutOfRangeException(
                nameof(row), row, "The row is not a supported binary pair.");
        }

        var set = Rows[row];
        return column switch
        {
            0 => set.Delta0,
            1 => set.Delta1,
            2 => set.Delta2,
            _ => throw new ArgumentOutOfRangeException(
                nameof(column), column, "The column is not δ0, δ1 or δ2."),
        };
    }
}
