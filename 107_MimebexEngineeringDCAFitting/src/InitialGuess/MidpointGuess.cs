namespace Mimebex.Engineering.DCA.Fitting.InitialGuess;

using Abstractions;

/// <summary>
/// Initial guess strategy that uses the midpoint of each parameter's bounds.
/// </summary>
/// <remarks>
/// Uses the singleton pattern since there are no configurable parameters.
/// </remarks>
public sealed class MidpointGuess : IInitialGuessStrategy
{
    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    public static readonly MidpointGuess Instance = new();

    /// <summary>
    /// The constructor is private, so Instance is the only object of this type.
    /// </summary>
    private MidpointGuess()
    {
    }

    /// <summary>
    /// Computes initial guess as midpoint of each parameter's search range.
    /// </summary>
    public double[] ComputeInitialGuess(IReadOnlyList<double> time, IReadOnlyList<double> rate, double[] lower, double[] upper)
    {
        var guess = new double[lower.Length];

        // The length is taken from lower, so upper must have at least as many entries. For
        // example, bounds 0 and 2 give 1.
        for (int i = 0; i < lower.Length; i++)
        {
            guess[i] = (lower[i] + upper[i]) / 2.0;
        }

        return guess;
    }
}
