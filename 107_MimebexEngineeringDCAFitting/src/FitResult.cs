using System.Diagnostics.CodeAnalysis;
using MathNet.Numerics.LinearAlgebra;
using Mimebex.Engineering.DCA.DeclineModels;

namespace Mimebex.Engineering.DCA.Fitting
{
    /// <summary>
    /// Immutable result of a model fit operation.
    /// </summary>
    public record FitResult(
        double[] Parameters,
        double RSquared,
        bool IsAccepted,
        string? RejectionReason,
        int AttemptCount)
    {
        /// <summary>
        /// This is only set through an initializer, and the Success and Rejected factories leave it
        /// null.
        /// </summary>
        public FitStatistics? Statistics { get; init; }

        /// <summary>
        /// When using IRLS, indicates whether the weight norm change converged.
        /// Null when weights were provided externally (no IRLS was run).
        /// </summary>
        public bool? WeightsConverged { get; init; }

        /// <summary>
        /// An accepted fit carries no rejection reason, and attemptCount defaults to a single
        /// attempt.
        /// </summary>
        public static FitResult Success(double[] parameters, double rSquared, int attemptCount = 1)
            => new(parameters, rSquared, true, null, attemptCount);

        public static FitResult Rejected(double[] parameters, double rSquared, string reason, int attemptCount)
            => new(parameters, rSquared, false, reason, attemptCount);

        public static double ComputeRSquared(DeclineModelBase model, IReadOnlyList<double> time, IReadOnlyList<double> rate)
        {
            // Empty data returns 0 instead of dividing by zero. The rate list needs at least as
            // many entries as the time list.
            if (time.Count == 0) return 0;
            var meanRate = rate.Average();
            double ssTot = 0, ssRes = 0;
            for (int i = 0; i < time.Count; i++)
            {
                var qi = rate[i];
                var fi = model.Rate(time[i]);
                ssTot += (qi - meanRate) * (qi - meanRate);
                ssRes += (qi - fi) * (qi - fi);
            }
            // Example: ssRes 2 and ssTot 10 give 0.8. A fit worse than the mean gives a negative
            // value. Constant observed rates make ssTot 0, so the result is 1 however poor the
            // fit.
            return ssTot > 0 ? 1 - ssRes / ssTot : 1;
        }
    }

    /// <summary>
    /// Statistical parameter diagnostics computed from the Jacobian matrix.
    /// </summary>
    public sealed record FitStatistics
    {
        /// <summary>R-squared (coefficient of determination).</summary>
        public required double RSquared { get; init; }

        /// <summary>Root Mean Square Error.</summary>
        public required double RMSE { get; init; }

        /// <summary>
        /// Residual Standard Error (Standard Error of the Regression).
        /// Formula: sqrt(SSR / (n - p)) where p is the number of parameters.
        /// </summary>
        public required double ResidualStandardError { get; init; }

        /// <summary>Degrees of freedom: n - p.</summary>
        public required int DegreesOfFreedom { get; init; }

        /// <summary>
        /// Standard error on each fitted parameter.
        /// Computed from the diagonal of the parameter covariance matrix.
        /// </summary>
        public required double[] StandardErrors { get; init; }
    }
}
