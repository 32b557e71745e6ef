namespace Mimebex.XllExpress.Aspects;

/// <summary>
/// Helpers for shaping values into the <c>object[rows, columns]</c> arrays that Excel
/// dynamic arrays (spill ranges) expect as their return value.
/// </summary>
public static class ExcelSpillArray
{
    /// <summary>
    /// Converts a 1D array to a 2D column array (Excel dynamic array format).
    /// Each element becomes a separate row in a single column: [n,1].
    /// </summary>
    public static object[,] ToColumnArray(double[] array)
    {
        // A double[] argument binds here rather than to the generic overload. Each value is boxed
        // into its own row, and an empty input gives a [0,1] array.
        var result = new object[array.Length, 1];
        for (int i = 0; i < array.Length; i++)
        {
            result[i, 0] = array[i];
        }
        return result;
    }

    /// <summary>
    /// Converts a 1D array of any type to a 2D column array (Excel dynamic array format).
    /// Each element becomes a separate row in a single column: [n,1].
    /// </summary>
    public static object[,] ToColumnArray<T>(T[] array)
    {
        var result = new object[array.Length, 1];
        for (int i = 0; i < array.Length; i++)
        {
            // The null-forgiving operator only silences the nullable warning; null elements are
            // stored as null cells.
            result[i, 0] = array[i]!;
        }
        return result;
    }

    /// <summary>
    /// Converts a 1D array to a 2D row array (Excel dynamic array format).
    /// Each element becomes a separate column in a single row: [1,n].
    /// </summary>
    public static object[,] ToRowArray(params double[] values)
    {
        // Called with no arguments, this returns a [1,0] array.
        var result = new object[1, values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            result[0, i] = values[i];
        }
        return result;
    }

    /// <summary>
    /// Converts a 1D array of any type to a 2D row array (Excel dynamic array format).
    /// Each element becomes a separate column in a single row: [1,n].
    /// </summary>
    public static object[,] ToRowArray<T>(T[] array)
    {
        var result = new object[1, array.Length];
        for (int i = 0; i < array.Length; i++)
        {
            result[0, i] = array[i]!;
        }
        return result;
    }

    /// <summary>
    /// Converts a typed 2D <c>double[,]</c> matrix to an <c>object[rows, columns]</c> array for
    /// Excel dynamic array (spill) return values.
    /// </summary>
    public static object[,] ToMatrix(double[,] matrix)
    {
        // Dimension 0 is rows and dimension 1 is columns, so the spilled shape matches the source.
        // For example, a 3x2 input spills 3 rows by 2 columns.
        int rows = matrix.GetLength(0);
        int cols = matrix.GetLength(1);
        var out2D = new object[rows, cols];
        for (int r = 0; r < rows; r++)
            for (int c = 0; c < cols; c++)
                out2D[r, c] = matrix[r, c];
        return out2D;
    }
}
