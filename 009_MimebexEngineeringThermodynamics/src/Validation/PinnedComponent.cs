namespace Mimebex.Engineering.Thermodynamics.Validation;

/// <summary>
/// Pinned critical constants, acentric factor, molar mass, ideal-gas heat-capacity coefficients
/// and Peneloux shift for one component.
/// </summary>
public readonly record struct PinnedComponent(string Name, double Tc, double Pc, double Omega, double Mw, double CpA, double CpB, double CpC, double CpD, double CpE, double Peneloux);
