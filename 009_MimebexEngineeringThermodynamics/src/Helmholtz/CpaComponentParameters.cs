namespace Mimebex.Engineering.Thermodynamics.Helmholtz;

/// <summary>Cubic-plus-association parameters for one component.</summary>
internal sealed record CpaComponentParameters(
    string Name,
    double A0,
    double B,
    double C1,
    double AssociationEnergy,
    double AssociationVolume);
