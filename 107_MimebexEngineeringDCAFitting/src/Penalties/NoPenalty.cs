using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Penalties;

/// <summary>
/// Penalty that always returns 0.0.
/// Used when no penalty is needed.
/// </summary>
public class NoPenalty : IPenaltyFunction
{
 /// <summary>
 /// Singleton instance of NoPenalty.
 /// </summary>
 public static NoPenalty Instance { get; } = new();

 /// <inheritdoc />
 public double Compute(double[] parameters) => 0.0;
}
