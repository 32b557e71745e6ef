namespace Mimebex.Engineering.Thermodynamics.LabMatch;

/// <summary>
/// An observation the run could not be matched to -- see
/// <see cref="MatchingReport.Unmatched"/>.
/// </summary>
public readonly record struct UnmatchedObservation(
    string Experiment, string Property, double Pressure, double Measured, string Reason);
