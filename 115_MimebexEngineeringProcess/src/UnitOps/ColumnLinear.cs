/*
 * Solves a square system in place: elimination with row swaps reduces the row-major matrix to
 * upper-triangular form, then back substitution overwrites b with the solution.
 */
namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// Gaussian elimination with partial pivoting, on a row-major square system. The solution
/// replaces the right-hand side.
/// </summary>
internal static class ColumnLinear
{
    /// <returns>False when a pivot comes out numerically zero.</returns>
    internal static bool Solve(double[] a, double[] b, int n)
    {
        for (int c = 0; c < n; c++)
        {
            int pivot = c;
            double best = Math.Abs(a[c * n + c]);
            for (int i = c + 1; i < n; i++)
            {
                double candidate = Math.Abs(a[i * n + c]);
                if (candidate > best) { best = candidate; pivot = i; }
            }
            // The check is absolute, on the largest remaining entry in the column; on false, a and
            // b are left part-way through elimination.
            if (best < 1e-12) return false;

            if (pivot != c)
            {
                // Columns before c are skipped because nothing reads them again. Example: a =
                // [0,1; 1,1], b = [2,3] swaps to [1,1; 0,1], b = [3,2], giving x = [1,2].
                for (int j = c; j < n; j++)
                {
                    double held = a[c * n + j];
                    a[c * n + j] = a[pivot * n + j];
                    a[pivot * n + j] = held;
                }
                double heldRight = b[c]; b[c] = b[pivot]; b[pivot] = heldRight;
            }

            double diag = a[c * n + c];
            for (int i = c + 1; i < n; i++)
            {
                double factor = a[i * n + c] / diag;
                // Column c below the diagonal is never zeroed, since only the upper triangle is
                // read later.
                for (int j = c + 1; j < n; j++) a[i * n + j] -= factor * a[c * n + j];
                b[i] -= factor * b[c];
            }
        }

        for (int c = n - 1; c >= 0; c--)
        {
            double value = b[c];
            for (int j = c + 1; j < n; j++) value -= a[c * n + j] * b[j];
            // The pivot check above keeps every diagonal magnitude at or above 1e-12.
            b[c] = value / a[c * n + c];
        }

        return true;
    }
}
