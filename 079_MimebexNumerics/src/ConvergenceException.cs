namespace Mimebex.Numerics;

/// <summary>
/// The exception thrown when an iterative numerical method fails to converge.
/// </summary>
public class ConvergenceException : InvalidOperationException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ConvergenceException"/> class.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public ConvergenceException(string message) : base(message) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConvergenceException"/> class.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public ConvergenceException(string message, Exception innerException) : base(message, innerException) { }
}
