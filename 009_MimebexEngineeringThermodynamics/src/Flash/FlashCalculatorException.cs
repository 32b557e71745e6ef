using Mimebex.Numerics;

namespace Mimebex.Engineering.Thermodynamics.Flash;

/// <summary>Thrown when a flash calculation cannot produce a solution.</summary>
public sealed class FlashCalculatorException : ConvergenceException
{
    public FlashCalculatorException(string message) : base(message) { }

    public FlashCalculatorException(string message, Exception innerException) : base(message, innerException) { }
}
