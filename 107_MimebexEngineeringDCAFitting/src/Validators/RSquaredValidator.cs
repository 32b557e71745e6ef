using System.Collections.Generic;
using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Validators;

/// <summary>
/// Accepts a fit whose unweighted R² on the rates reaches a minimum.
/// </summary>
public sealed class RSquaredValidator(double minRSquared) : IFitValidator
{
    /// <summary>
    /// The lowest R² accepted.
    /// </summary>
    public double MinRSquared { get; } = minRSquared;

    /// <inheritdoc />
    public bool IsAcceptable(DeclineModelBase model, IReadOnlyList<double> time, IReadOnlyList<double> rate, double[] lower, double[] upper)
        => FitResult.ComputeRSquared(model, time, rate) >= MinRSquared;

    /// <inheritdoc />
    public string? GetRejectionReason(DeclineModelBase model, IReadOnlyList<double> time, IReadOnlyList<double> rate, double[] lower, double[] upper)
    {
        double rSquared = FitResult.ComputeRSquared(model, time, rate);
        return rSquared >= MinRSquared ? null : $"R-squared {rSquared:G6} is below the threshold {MinRSquared:G6}.";
    }
}
