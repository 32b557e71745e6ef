using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Solids;

/// <summary>
/// A solid phase (hydrate, ice) that may form from a fluid: which feeds can form it, and the
/// solid in equilibrium with a fluid of given component log-fugacities at (T, P).
/// </summary>
public interface ISolidPhaseModel
{
    /// <summary>The components carried, in the fluid's order.</summary>
    IReadOnlyList<Component> Components { get; }

    /// <summary>Whether a feed of composition <paramref name="z"/> holds what the solid needs.</summary>
    bool CanForm(ReadOnlySpan<double> z);

    /// <summary>The solid at (T, P) against the fluid's ln f per component, with its
    /// chemical-potential gaps.</summary>
    SolidPhase? Evaluate(double T, double P, ReadOnlySpan<double> fluidLnFugacities);
}
