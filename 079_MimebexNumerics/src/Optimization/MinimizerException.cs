using System;

namespace Mimebex.Numerics.Optimization;

/// <summary>
/// A calibration that could not be posed, or ran out of evaluations.
/// </summary>
public class MinimizerException : ConvergenceException
{
    /// <summary>The partial result, when the calibration stopped rather than failing to start.</summary>
    public MinimizerResult? Result { get; }

    /// <summary>
    /// Initialises an instance with a message.
    /// </summary>
    /// <param name="message">The message describing the failure.</param>
    public MinimizerException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Initialises an instance with a message and the partial result.
    /// </summary>
    /// <param name="message">The message describing the failure.</param>
    /// <param name="result">The partial result, or <see langword="null"/> when the failure was in posing the problem.</param>
    public MinimizerException(string message, MinimizerResult? result)
        : base(message)
    {
        // Only this overload sets Result; the other constructors leave it null. PointOrThrow uses
        // it to carry the unconverged result, so a handler can still read the best point found.
        this.Result = result;
    }

    /// <summary>
    /// Initialises an instance with a message and a wrapped exception.
    /// </summary>
    /// <param name="message">The message describing the failure.</param>
    /// <param name="innerException">The exception that caused the failure.</param>
    public MinimizerException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
