namespace Mimebex.Engineering.Thermodynamics.LabMatch;

/// <summary>A proposed fit parameter that falls outside its search interval.</summary>
public readonly record struct BoundExcursion(string Parameter, double Proposed, double Lower, double Upper);
