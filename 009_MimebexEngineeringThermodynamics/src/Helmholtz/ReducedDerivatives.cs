namespace Mimebex.Engineering.Thermodynamics.Helmholtz;

/// <summary>
/// A reduced Helmholtz sum A(δ,τ) at one state point together with its first and second
/// partial derivatives in the reduced variables.
/// </summary>
internal readonly record struct ReducedDerivatives(
    double A, double DeltaA, double Delta2A, double TauA, double Tau2A, double DeltaTauA)
{
    /// <summary>Returns this value plus <paramref name="weight"/> times <paramref name="term"/>, member by member.</summary>
    public ReducedDerivatives Add(ReducedDerivatives term, double weight) => new(
        A + weight * term.A, DeltaA + weight * term.DeltaA, Delta2A + weight * term.Delta2A,
        TauA + weight * term.TauA, Tau2A + weight * term.Tau2A, DeltaTauA + weight * term.DeltaTauA);
}
