namespace Mimebex.Engineering.PTA.FieldMatch;

/// <summary>
/// A proposed parameter value outside its declared bound, recorded rather
/// than silently clamped.
/// </summary>
/// <param name="Parameter">Which parameter fell outside its bound.</param>
/// <param name="Proposed">The value the solver proposed.</param>
/// <param name="Lower">The declared lower bound.</param>
/// <param name="Upper">The declared upper bound.</param>
public readonly record struct BoundExcursion(
    string Parameter, double Proposed, double Lower, double Upper);
