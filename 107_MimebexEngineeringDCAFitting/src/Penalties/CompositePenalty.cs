using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Penalties;

/// <summary>
/// Penalty that sums multiple child penalties.
/// Useful for combining bound and relational constraints.
/// </summary>
public class CompositePenalty : IPenaltyFunction
{
 private readonly List<IPenaltyFunction> _penalties = [];

 /// <summary>
 /// Adds a penalty to the composite.
 /// </summary>
 /// <param name="penalty">The penalty to add.</param>
 /// <returns>This composite penalty for method chaining.</returns>
 public CompositePenalty Add(IPenaltyFunction penalty)
 {
  // Null is rejected when a penalty is added, so Compute can iterate without checks.
  _penalties.Add(penalty ?? throw new ArgumentNullException(nameof(penalty)));
  return this;
 }

 /// <inheritdoc />
 public double Compute(double[] parameters)
 {
  double totalPenalty = 0.0;
  // Children are summed in insertion order. A composite with no children returns 0.
  foreach (IPenaltyFunction penalty in _penalties)
  {
   totalPenalty += penalty.Compute(parameters);
  }
  return totalPenalty;
 }
}
