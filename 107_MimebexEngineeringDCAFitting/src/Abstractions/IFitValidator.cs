using Mimebex.Engineering.DCA.DeclineModels;

namespace Mimebex.Engineering.DCA.Fitting.Abstractions;

/// <summary>
/// Decides whether a fitted model is accepted.
/// </summary>
public interface IFitValidator
{
  /// <summary>
  /// Whether the model, holding the fitted parameters, is acceptable for the data.
  /// </summary>
  bool IsAcceptable(DeclineModelBase model, IReadOnlyList<double> time, IReadOnlyList<double> rate, double[] lower, double[] upper);

  /// <summary>
  /// Why the model is rejected, or null when it is accepted.
  /// </summary>
  string? GetRejectionReason(DeclineModelBase model, IReadOnlyList<double> time, IReadOnlyList<double> rate, double[] lower, double[] upper);
}
