using Mimebex.Engineering.DCA.DeclineModels;

namespace Mimebex.Engineering.DCA.Fitting.Abstractions;

/// <summary>
/// Picks the best of several fitted candidate models for the same data.
/// </summary>
public interface IBestModelSelector
{
  /// <summary>
  /// Returns the winning candidate with its score.
  /// </summary>
  ModelSelectionResult SelectBest(IReadOnlyList<DeclineModelBase> candidates, IReadOnlyList<double> time, IReadOnlyList<double> rate);
}
