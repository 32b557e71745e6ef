using MathNet.Numerics.LinearAlgebra;

namespace Mimebex.Engineering.DCA.Fitting.ModelSelection;

/// <summary>
/// Computes the complexity-independent residual sum of squares (in log-rate space) used as
/// the data-fit term of model-selection criteria such as AIC and BIC.
/// </summary>
/// <remarks>
/// The log-rate residual is scale-free: a 1% model error weighs the same at the peak and deep
/// in the tail.
/// </remarks>
internal static class SelectionResiduals
{
    /// <summary>
    /// A single shared objective instance serves every call.
    /// </summary>
    private static readonly Mimebex.Engineering.DCA.Fitting.Objectives.LogSseObjective Objective = new();

    /// <summary>RSS = Σ (log ŷ − log y)² for the given model over the data.</summary>
    public static double LogRss(Mimebex.Engineering.DCA.DeclineModels.DeclineModelBase model, IReadOnlyList<double> time, IReadOnlyList<double> rate)
    {
        // Predictions are built index by index, so predicted[i] lines up with rate[i]. rate must
        // be at least as long as time.
        double[] predicted = new double[time.Count];
        for (int i = 0; i < time.Count; i++)
        {
            predicted[i] = model.Rate(time[i]);
        }

        return Objective.Compute(rate, predicted, null);
    }
}
