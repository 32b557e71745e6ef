namespace Mimebex.Engineering.Thermodynamics.Models;

/// <summary>
/// The result of a two-phase <c>(T, P)</c> calculation: the liquid and vapor results, and whether
/// the point is two-phase.
/// </summary>
public readonly record struct TwoPhaseResult(
    double T,
    double P,
    EoSResult Liquid,
    EoSResult Vapor,
    bool IsTwoPhase);
