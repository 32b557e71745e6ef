using MathNet.Numerics.LinearAlgebra;
using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.InitialGuess;

/// <summary>
/// Uses parameters from a previous fit as initial guess.
/// </summary>
public sealed class FromPreviousFit : IInitialGuessStrategy
{
    private readonly double[] _previousParameters;
    private readonly int[]? _parameterMapping;

    public FromPreviousFit(
        double[] previousParameters,
        int[]? parameterMapping = null)
    {
        // The caller's array is stored as given, so changes made to it later show up in later
        // guesses.
        _previousParameters = previousParameters ?? throw new ArgumentNullException(nameof(previousParameters));
        _parameterMapping = parameterMapping;
    }

    public double[] ComputeInitialGuess(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        double[] lower,
        double[] upper)
    {
        // The guess length follows the bounds, not the previous fit.
        var guess = new double[lower.Length];

        if (_parameterMapping != null)
        {
            for (int i = 0; i < lower.Length; i++)
            {
                // mapping[i] names the previous-fit index for parameter i. Example: [0, 1, -1]
                // copies the first two and starts the third at its midpoint.
                if (i < _parameterMapping.Length && _parameterMapping[i] >= 0 && _parameterMapping[i] < _previousParameters.Length)
                {
                    guess[i] = _previousParameters[_parameterMapping[i]];
                }
                else
                {
                    guess[i] = (lower[i] + upper[i]) / 2.0;
                }
                // Copied values are clamped as well, so an old value outside the new bounds lands
                // on the nearest bound.
                guess[i] = Math.Min(Math.Max(guess[i], lower[i]), upper[i]);
            }
        }
        else
        {
            for (int i = 0; i < lower.Length; i++)
            {
                // Without a mapping, values are copied by position; extra previous values are
                // ignored, and missing ones start at the midpoint.
                if (i < _previousParameters.Length)
                {
                    guess[i] = _previousParameters[i];
                }
                else
                {
                    guess[i] = (lower[i] + upper[i]) / 2.0;
                }
                guess[i] = Math.Min(Math.Max(guess[i], lower[i]), upper[i]);
            }
        }

        return guess;
    }
}
