namespace Mimebex.Engineering.Thermodynamics.LabMatch
{
    /// <summary>
    /// Bounds on the search <see cref="Regression.Run"/> performs.
    /// </summary>
    public readonly record struct RegressionOptions()
    {
        /// <summary>
        /// Evaluation cap, forwarded to the minimizer. Deliberately finite: a derivative-free
        /// search that is still moving has not converged.
        /// </summary>
        public int MaximumEvaluations { get; init; } = 2000;

        /// <summary>
        /// Relative convergence tolerance, forwarded to the minimizer.
        /// </summary>
        public double Tolerance { get; init; } = 1e-8;

        /// <summary>
        /// The shipped defaults. Not the same as <c>default(RegressionOptions)</c>, which leaves
        /// every value at zero.
        /// </summary>
        public static RegressionOptions Default => new();
    }
}
