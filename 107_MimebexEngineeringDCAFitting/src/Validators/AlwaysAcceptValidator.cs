using System.Collections.Generic;
using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Validators;

/// <summary>
/// Validator that accepts all fit results.
/// </summary>
public sealed class AlwaysAcceptValidator : IFitValidator
{
    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    public static readonly AlwaysAcceptValidator Instance = new();

    /// <summary>
    /// The private constructor limits the type to the shared Instance.
    /// </summary>
    private AlwaysAcceptValidator()
    { }

    /// <summary>
    /// Always returns true.
    /// </summary>
    /// <param name="model">The fitted model</param>
    /// <param name="time">Time observations</param>
    /// <param name="rate">Rate observations</param>
    /// <param name="lower">Lower bounds</param>
    /// <param name="upper">Upper bounds</param>
    /// <returns>True</returns>
    public bool IsAcceptable(
        DeclineModelBase model,
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        double[] lower,
        double[] upper)
    {
        // With this validator, FitterBuilder accepts the first attempt and never consults the
        // fallback.
        return true;
    }

    /// <summary>
    /// Always returns null since result is always accepted.
    /// </summary>
    /// <param name="model">The fitted model</param>
    /// <param name="time">Time observations</param>
    /// <param name="rate">Rate observations</param>
    /// <param name="lower">Lower bounds</param>
    /// <param name="upper">Upper bounds</param>
    /// <returns>Null</returns>
    public string? GetRejectionReason(
        DeclineModelBase model,
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        double[] lower,
        double[] upper)
    {
        // FitterBuilder never asks for a reason here, because it requests one only after a
        // rejection.
        return null;
    }
}
