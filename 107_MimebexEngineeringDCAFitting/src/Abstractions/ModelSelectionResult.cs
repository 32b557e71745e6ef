using Mimebex.Engineering.DCA.DeclineModels;

namespace Mimebex.Engineering.DCA.Fitting.Abstractions;

/// <summary>
/// Result of model selection comparing multiple candidate models.
/// Contains the winning model and detailed comparison statistics.
/// </summary>
/// <param name="Model">The best performing model.</param>
/// <param name="Score">Normalized model selection score (0-1, where higher is better).</param>
/// <param name="RSquared">R² value observed for this model.</param>
/// <param name="ModelType">The model type (Exponential, Hyperbolic, Duong, etc.).</param>
public record ModelSelectionResult(
  DeclineModelBase Model,
  double Score,
  double RSquared,
  Type ModelType
);
