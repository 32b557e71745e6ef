using System.Reflection;
using System.Text.Json;

namespace Mimebex.Excel.Functions.Core;

/// <summary>
/// Helpers for coercing calculation function arguments to CLR built-ins.
/// Retained for catalog-loaded functions where arguments cross assembly boundaries as
/// JSON-projected primitives, arrays, or <c>double[,]</c> matrices for spreadsheet ranges.
/// </summary>
public static class ArgumentCleaner
{
    /// <summary>Flattens scalars, JSON arrays, or ranges to <c>double[]</c> (row-major).</summary>
    /// <remarks>
    /// Non-numeric cells in ranges are skipped. Empty inputs return an empty array.
    /// </remarks>
    public static double[] ToDoubleArray(object value)
    {
        if (value is null or Missing)
        {
            return [];
        }

        switch (value)
        {
            // The caller's array is returned as the same instance, not a copy, so writing to the
            // result also changes the input.
            case double[] d:
                return d;

            // Cells are read row by row and non-numeric cells are dropped, so cell positions are
            // lost. For example, {{1,"x"},{null,4}} gives [1,4], not four values.
            case object[,] grid:
            {
                var rows = grid.GetLength(0);
                var cols = grid.GetLength(1);
                // rows*cols is only an upper bound on the count, because skipped cells are never
                // added.
                var list = new List<double>(rows * cols);
                for (var i = 0; i < rows; i++)
                {
                    for (var j = 0; j < cols; j++)
                    {
                        if (TryCoerce(grid[i, j], out var n))
                        {
                            list.Add(n);
                        }
                    }
                }

                return list.ToArray();
            }

            case object[] row:
            {
                var list = new List<double>(row.Length);
                foreach (var c in row)
                {
                    if (TryCoerce(c, out var n))
                    {
                        list.Add(n);
                    }
                }

                return list.ToArray();
            }

            default:
                return TryCoerce(value, out var single) ? [single] : [];
        }
    }

    /// <summary>Flattens scalars, JSON arrays, or ranges to <c>string[]</c> (row-major), skipping empty cells.</summary>
    public static string[] ToStringArray(object value)
    {
        if (value is null or Missing)
        {
            return [];
        }

        switch (value)
        {
            case string[] d:
                return d;

            case object[,] grid:
            {
                var rows = grid.GetLength(0);
                var cols = grid.GetLength(1);
                var list = new List<string>(rows * cols);
                for (var i = 0; i < rows; i++)
                {
                    for (var j = 0; j < cols; j++)
                    {
                        if (TryCoerceString(grid[i, j], out var text))
                        {
                            list.Add(text);
                        }
                    }
                }

                return list.ToArray();
            }

            case object[] row:
            {
                var list = new List<string>(row.Length);
                foreach (var c in row)
                {
                    if (TryCoerceString(c, out var text))
                    {
                        list.Add(text);
                    }
                }

                return list.ToArray();
            }

            default:
                return TryCoerceString(value, out var single) ? [single] : [];
        }
    }

    /// <summary>
    /// Coerces to a dense <c>double[,]</c>; missing input yields an empty 0×0 matrix.
    /// </summary>
    public static double[,] ToMatrix(object value)
    {
        if (value is null or Missing)
        {
            return new double[0, 0];
        }

        switch (value)
        {
            case double[,] d:
                return d;

            case object[,] grid:
            {
                var rows = grid.GetLength(0);
                var cols = grid.GetLength(1);
                var matrix = new double[rows, cols];
                for (var i = 0; i < rows; i++)
                {
                    for (var j = 0; j < cols; j++)
                    {
                        matrix[i, j] = TryCoerce(grid[i, j], out var n) ? n : 0d;
                    }
                }

                return matrix;
            }

            default:
                return TryCoerce(value, out var single) ? new[,] { { single } } : new double[0, 0];
        }
    }

    /// <summary>
    /// Tries to coerce a loosely typed cell to a <see cref="double"/>. Empty cells (<see langword="null"/>,
    /// <see cref="Missing"/>) are explicitly <see langword="false"/>.
    /// </summary>
    private static bool TryCoerce(object? cell, out double value)
    {
        // The out value must be assigned on every path, so every false return leaves it at 0.
        value = 0d;
        if (cell is null or Missing)
        {
            return false;
        }

        if (cell is double d)
        {
            value = d;
            return true;
        }

        if (cell is JsonElement je)
        {
            // Only JSON numbers count; a JSON string such as "3" is rejected here, while a plain
            // CLR string "3" is parsed below.
            if (je.ValueKind == JsonValueKind.Number)
            {
                value = je.GetDouble();
                return true;
            }

            return false;
        }

        if (cell is string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return false;
            }

            // double.TryParse without a culture argument uses the current culture's number format.
            if (double.TryParse(s, out var p))
            {
                value = p;
                return true;
            }

            return false;
        }

        value = Convert.ToDouble(cell);
        return true;
    }

    /// <summary>
    /// Coerces to <see cref="string"/>; returns <see langword="false"/> for cells that should be skipped
    /// (empty or whitespace strings) so callers building string arrays can ignore holes in the source range.
    /// </summary>
    private static bool TryCoerceString(object? cell, out string value)
    {
        value = string.Empty;
        if (cell is null or Missing)
        {
            return false;
        }

        // A JSON string is unwrapped to its text; whitespace-only text counts as an empty cell.
        if (cell is JsonElement je && je.ValueKind == JsonValueKind.String)
        {
            value = je.GetString() ?? string.Empty;
            return !string.IsNullOrWhiteSpace(value);
        }

        var str = Convert.ToString(cell);
        if (string.IsNullOrWhiteSpace(str))
        {
            return false;
        }

        value = str;
        return true;
    }
}
