namespace Mimebex.Numerics.Statistics;

/// <summary>
/// Goodness-of-fit and parameter-estimate statistics for weighted least-squares regressions.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="GoodnessOfFit"/> scores a single fit, while <see cref="BuildJacobian"/>,
/// <see cref="Calculate"/>, and <see cref="RegressionStatistics"/> support optimizers that also report
/// per-parameter standard errors and covariance from the model Jacobian.
/// </para>
/// <para>
/// The coefficient covariance is the residual mean square times the inverse of <c>JᵀWJ</c>, the
/// residual standard error uses n - p degrees of freedom, and RSS is retained for callers.
/// </para>
/// </remarks>
public static class Regression
{
    /// <summary>
    /// Computes goodness-of-fit statistics for a set of observations versus model predictions.
    /// </summary>
    /// <param name="observed">The observed (target) values.</param>
    /// <param name="predicted">The model's predicted values at the same points.</param>
    /// <param name="weights">
    /// Optional per-observation weights; when provided must have <paramref name="predicted"/>'s length.
    /// Null treats all observations with equal weight.
    /// </param>
    /// <returns>
    /// A tuple whose <c>RSquared</c> is the weighted coefficient of determination
    /// (<c>1 - SS_res / SS_tot</c>), where <c>SS_tot</c> is the weighted sum of squares about the weighted
    /// mean of <paramref name="observed"/>; and <c>RMSE</c> is the root-mean-square of
    /// <c>predicted[i] - observed[i]</c> across observations. When <c>SS_tot</c> is zero, <c>RSquared</c> is 1.
    /// </returns>
    /// <exception cref="ArgumentNullException"><paramref name="observed"/> or <paramref name="predicted"/> is null.</exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="observed"/> or <paramref name="predicted"/> is empty, their lengths differ, or
    /// <paramref name="weights"/> is provided with a length that does not match <paramref name="observed"/>.
    /// </exception>
    public static (double RSquared, double RMSE) GoodnessOfFit(
        IReadOnlyList<double> observed,
        IReadOnlyList<double> predicted,
        IReadOnlyList<double>? weights = null)
    {
        // A null observed or predicted throws before any length check, so an empty pair of lists
        // reaches the Count comparison only when both are non-null.
        ArgumentNullException.ThrowIfNull(observed);
        ArgumentNullException.ThrowIfNull(predicted);

        if (observed.Count != predicted.Count)
            throw new ArgumentException($"observed.Count ({observed.Count}) must equal predicted.Count ({predicted.Count})");
        if (observed.Count == 0)
            throw new ArgumentException("At least one data point is required");

        // Null weights become an array of ones, so every sum below reduces to its unweighted form.
        // NaN, infinite or negative weights throw inside ResolveWeights.
        var w = ResolveWeights(observed.Count, weights);

        double sumW = 0, sumWy = 0;
        for (int i = 0; i < observed.Count; i++)
        {
            sumW += w[i];
            sumWy += w[i] * observed[i];
        }

        // If every weight is zero, sumW is 0 and the mean is NaN. RMSE is then NaN too, and
        // RSquared reports 1 because a NaN ssTot fails the > 0 test.
        double mean = sumWy / sumW;

        double ssTot = 0, ssRes = 0;
        for (int i = 0; i < observed.Count; i++)
        {
            double yi = observed[i] - mean;
            ssTot += w[i] * yi * yi;
            double err = predicted[i] - observed[i];
            ssRes += w[i] * err * err;
        }

        // RSquared goes negative when the fit is worse than the weighted mean (ssRes > ssTot). A
        // constant observed series has ssTot 0 and reports 1 whatever the residuals are.
        double rSquared = ssTot > 0 ? 1 - ssRes / ssTot : 1.0;
        // RMSE divides by the total weight, not by n - p. With unit weights it is the plain
        // root-mean-square error.
        double rmse = Math.Sqrt(ssRes / sumW);
        return (rSquared, rmse);
    }

    /// <summary>
    /// Estimates the residual Jacobian for a full parameter vector using finite differences.
    /// </summary>
    /// <param name="residualFunction">
    /// Function returning residuals for a candidate full parameter vector.
    /// This should be the same residual/objective function used during optimization.
    /// </param>
    /// <param name="parameters">
    /// The current full parameter vector. Free parameters are perturbed in place via a cloned array.
    /// </param>
    /// <param name="freeParameterIndices">
    /// Indices into <paramref name="parameters"/> that are free parameters rather than locked constants.
    /// Jacobian columns are ordered according to this list.
    /// </param>
    /// <param name="differences">Whether forward or central differences are used.</param>
    /// <returns>
    /// A matrix with one row per residual and one column per free parameter:
    /// <c>J[i, j] = d residual[i] / d freeParameter[j]</c>.
    /// </returns>
    public static double[,] BuildJacobian(
        Func<double[], IReadOnlyList<double>> residualFunction,
        double[] parameters,
        IReadOnlyList<int> freeParameterIndices,
        DifferenceKind differences = DifferenceKind.Central)
    {
        ArgumentNullException.ThrowIfNull(residualFunction);
        ArgumentNullException.ThrowIfNull(parameters);
        ArgumentNullException.ThrowIfNull(freeParameterIndices);

        if (freeParameterIndices.Count == 0)
            throw new ArgumentException("At least one free parameter is required.");

        // The base call fixes n, and every later call must return at least n residuals in the same
        // order. Central differences use the base call only for n.
        var baseResiduals = residualFunction(parameters);
        int n = baseResiduals.Count;
        var jacobian = new double[n, freeParameterIndices.Count];
        // One working copy is reused for every column, so the caller's parameters array is never
        // written.
        var work = (double[])parameters.Clone();

        for (int col = 0; col < freeParameterIndices.Count; col++)
        {
            int p = freeParameterIndices[col];
            // An index is checked only when its column is reached, so residualFunction may already
            // have run before this throws. Duplicate indices are accepted and give identical
            // columns, which Calculate rejects as rank deficient.
            if (p < 0 || p >= parameters.Length)
                throw new ArgumentException($"freeParameterIndices contains {p}, outside the parameter vector.");

            // The step is relative to the parameter, with a floor for magnitudes below 1. Example:
            // a parameter of 250 gives h = 2.5e-4, and a parameter of 0.01 gives h = 1e-6.
            double h = 1e-6 * Math.Max(Math.Abs(parameters[p]), 1.0);

            work[p] = parameters[p] + h;
            var plus = residualFunction(work);

            // Forward differences cost one extra evaluation per column with O(h) error. Central
            // differences cost two with O(h²) error.
            if (differences == DifferenceKind.Forward)
            {
                for (int i = 0; i < n; i++)
                    jacobian[i, col] = (plus[i] - baseResiduals[i]) / h;
            }
            else
            {
                work[p] = parameters[p] - h;
                var minus = residualFunction(work);
                for (int i = 0; i < n; i++)
                    jacobian[i, col] = (plus[i] - minus[i]) / (2.0 * h);
            }

            // Restore the value before the next column so that each column perturbs exactly one
            // parameter.
            work[p] = parameters[p];
        }

        return jacobian;
    }

    /// <summary>
    /// Calculates parameter standard errors and the coefficient covariance matrix from residuals and
    /// their Jacobian with respect to the free parameters.
    /// </summary>
    /// <param name="residuals">
    /// Residuals in the same units used for optimization.
    /// </param>
    /// <param name="totalSumOfSquares">Weighted total sum of squares about the weighted mean of the observed data.</param>
    /// <param name="jacobian">
    /// Derivatives of each residual with respect to each free parameter. Rows correspond to residuals and
    /// columns correspond to free parameters, not locked constants.
    /// </param>
    /// <param name="weights">Optional sample weights. Must have the same length as <paramref name="residuals"/>; null means all 1.</param>
    /// <returns>Summary statistics and covariance for the supplied regression.</returns>
    public static RegressionStatistics Calculate(
        IReadOnlyList<double> residuals,
        double totalSumOfSquares,
        double[,] jacobian,
        IReadOnlyList<double>? weights = null)
    {
        ArgumentNullException.ThrowIfNull(residuals);
        ArgumentNullException.ThrowIfNull(jacobian);

        int n = residuals.Count;
        int p = jacobian.GetLength(1);

        if (jacobian.GetLength(0) != n)
            throw new ArgumentException($"jacobian rows ({jacobian.GetLength(0)}) must equal residuals.Count ({n})");
        if (p == 0)
            throw new ArgumentException("At least one free parameter is required.");
        // Requiring n > p keeps dof at least 1, so the divisions by dof below never divide by
        // zero.
        if (n <= p)
            throw new ArgumentException($"residuals.Count ({n}) must be greater than the number of free parameters ({p})");

        var w = ResolveWeights(n, weights);

        var rss = 0.0;
        for (int i = 0; i < n; i++)
            rss += w[i] * residuals[i] * residuals[i];

        // Column scaling makes the formation well conditioned; the scaling cancels exactly.
        var norm = new double[p];
        // norm[j] is the weighted Euclidean length of column j. A column that is zero on every row
        // with positive weight gives norm 0 and is rejected before anything divides by it.
        for (int j = 0; j < p; j++)
        {
            double s = 0;
            for (int i = 0; i < n; i++)
                s += w[i] * jacobian[i, j] * jacobian[i, j];

            norm[j] = Math.Sqrt(s);
            if (norm[j] <= 0)
                throw new ArgumentException($"The residual Jacobian has a zero column for parameter {j}, so the parameters are not separately identifiable.");
        }

        // Normal matrix A = Jᵀ W J in the scaled basis.
        var normal = new double[p, p];
        // Each column is divided by its norm, so the normal matrix has a unit diagonal and the
        // pivot threshold in Invert does not depend on parameter units. Example: two proportional
        // columns scale to the same vector up to sign and give [[1, ±1], [±1, 1]]. Its second
        // pivot is 0, so Invert throws.
        for (int a = 0; a < p; a++)
        {
            for (int b = 0; b < p; b++)
            {
                double s = 0;
                for (int i = 0; i < n; i++)
                    s += w[i] * (jacobian[i, a] / norm[a]) * (jacobian[i, b] / norm[b]);

                normal[a, b] = s;
            }
        }

        // Invert throws once a pivot of the scaled matrix falls to 1e-12 or below.
        var inverse = Invert(normal);

        int dof = n - p;
        // Example: n = 10 and p = 3 give dof = 7, so residualMeanSquare = rss / 7.
        double residualMeanSquare = rss / dof;

        // covariance = MSE · (JᵀWJ)⁻¹, unscaled back to the original parameters.
        var covariance = new double[p * p];
        for (int a = 0; a < p; a++)
            for (int b = 0; b < p; b++)
                covariance[a * p + b] = residualMeanSquare * inverse[a, b] / (norm[a] * norm[b]);

        var standardErrors = new double[p];
        for (int j = 0; j < p; j++)
            standardErrors[j] = Math.Sqrt(Math.Max(0, covariance[j * p + j]));

        double sumW = 0;
        for (int i = 0; i < n; i++)
            sumW += w[i];

        // totalSumOfSquares comes from the caller. This RSquared matches GoodnessOfFit only when
        // that total was formed with these same weights. A total of zero or less reports 1.
        double rSquared = totalSumOfSquares > 0
            ? 1 - rss / totalSumOfSquares
            : 1.0;
        // RMSE divides by the total weight, while the residual standard error below divides by
        // dof.
        double rmse = Math.Sqrt(rss / sumW);
        double residualStandardError = Math.Sqrt(residualMeanSquare);

        return new RegressionStatistics
        {
            ObservationCount = n,
            ParameterCount = p,
            DegreesOfFreedom = dof,
            ResidualSumOfSquares = rss,
            ResidualStandardError = residualStandardError,
            RSquared = rSquared,
            RMSE = rmse,
            StandardErrors = standardErrors,
            Covariance = covariance
        };
    }

    private static double[] ResolveWeights(int observationCount, IReadOnlyList<double>? weights)
    {
        var resolved = new double[observationCount];
        if (weights is null)
        {
            Array.Fill(resolved, 1.0);
            return resolved;
        }

        if (weights.Count != observationCount)
            throw new ArgumentException($"weights.Count ({weights.Count}) must equal observed.Count ({observationCount})");

        for (int i = 0; i < observationCount; i++)
        {
            var weight = weights[i];
            // Zero weights are allowed and drop an observation from the sums. In Calculate that
            // observation still counts towards n and the degrees of freedom.
            if (double.IsNaN(weight) || double.IsInfinity(weight) || weight < 0)
                throw new ArgumentException("Weight values must be finite and >= 0.");

            resolved[i] = weight;
        }

        return resolved;
    }

    /// <summary>
    /// Gauss-Jordan inversion with partial pivoting; throws on a numerically singular matrix so a rank
    /// deficient (combinatorial/coupled) parameterization fails loudly instead of reporting garbage.
    /// </summary>
    private static double[,] Invert(double[,] matrix)
    {
        int n = matrix.GetLength(0);
        // Work runs on a copy so the caller's matrix is left intact. inverse starts as the
        // identity and receives every row operation applied to work.
        var work = (double[,])matrix.Clone();
        var inverse = new double[n, n];

        for (int i = 0; i < n; i++)
            inverse[i, i] = 1.0;

        for (int i = 0; i < n; i++)
        {
            // Partial pivoting for numerical stability.
            int pivot = i;
            double pivotAbs = Math.Abs(work[i, i]);
            for (int k = i + 1; k < n; k++)
            {
                double candidate = Math.Abs(work[k, i]);
                if (candidate > pivotAbs)
                {
                    pivotAbs = candidate;
                    pivot = k;
                }
            }

            // This threshold is absolute. Calculate passes a unit-diagonal matrix, which makes it
            // effectively relative there.
            if (pivotAbs <= 1e-12)
                throw new ArgumentException("The residual Jacobian is rank deficient, so the parameters are not separately identifiable and no covariance can be computed.");

            // Rows are swapped in both matrices so that inverse tracks the same permutation.
            if (pivot != i)
            {
                for (int k = 0; k < n; k++)
                {
                    (work[i, k], work[pivot, k]) = (work[pivot, k], work[i, k]);
                    (inverse[i, k], inverse[pivot, k]) = (inverse[pivot, k], inverse[i, k]);
                }
            }

            double diag = work[i, i];

            for (int k = 0; k < n; k++)
            {
                work[i, k] /= diag;
                inverse[i, k] /= diag;
            }

            // Gauss-Jordan clears column i in the rows above as well as below. work ends as the
            // identity, so no back-substitution is needed.
            for (int other = 0; other < n; other++)
            {
                if (other == i)
                    continue;

                double factor = work[other, i];
                if (factor == 0)
                    continue;

                for (int k = 0; k < n; k++)
                {
                    work[other, k] -= factor * work[i, k];
                    inverse[other, k] -= factor * inverse[i, k];
                }
            }
        }

        return inverse;
    }
}

/// <summary>
/// Statistics for a model fitted with weighted least squares.
/// </summary>
public sealed record RegressionStatistics
{
    /// <summary>Number of observations used in the regression.</summary>
    public required int ObservationCount { get; init; }

    /// <summary>Number of free model parameters included in the covariance matrix.</summary>
    public required int ParameterCount { get; init; }

    /// <summary>Residual degrees of freedom, <c>n - p</c>.</summary>
    public required int DegreesOfFreedom { get; init; }

    /// <summary>Weighted residual sum of squares.</summary>
    public required double ResidualSumOfSquares { get; init; }

    /// <summary>Residual standard error, <c>sqrt(RSS / (n - p))</c>.</summary>
    public required double ResidualStandardError { get; init; }

    /// <summary>Weighted coefficient of determination, <c>1 - RSS / SSTO</c>.</summary>
    public required double RSquared { get; init; }

    /// <summary>Root-mean-square deviation between observed and fitted values.</summary>
    public required double RMSE { get; init; }

    /// <summary>Standard error for each free parameter, in free-parameter order.</summary>
    public required double[] StandardErrors { get; init; }

    /// <summary>
    /// Flat covariance matrix for free parameters in row-major order.
    /// Entry <c>[i * ParameterCount + j]</c> is <c>Cov(param[i], param[j])</c>.
    /// </summary>
    public required double[] Covariance { get; init; }
}
