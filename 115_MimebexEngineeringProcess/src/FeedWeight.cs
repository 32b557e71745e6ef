using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Process;

/// <summary>
/// The molecular weight of a stream's feed: its mole fractions weighted by the molar masses of
/// the components its equilibrium was flashed with.
/// </summary>
internal static class FeedWeight
{
    /// <summary>Σ zᵢ·Mwᵢ, [kg/mol]. For z = [0.5, 0.5] over methane (0.016043) and ethane
    /// (0.030069), 0.023056 kg/mol.</summary>
    /// <exception cref="ArgumentException">The equilibrium has no phase, or the fractions do not
    /// match its components.</exception>
    internal static double MolecularWeight(PhaseEquilibrium equilibrium, ReadOnlySpan<double> fractions)
    {
        ArgumentNullException.ThrowIfNull(equilibrium);
        // Every phase carries the full component list, so the first one is read.
        if (equilibrium.Phases.Count == 0)
            throw new ArgumentException("The equilibrium has no phase to read molar masses from.", nameof(equilibrium));
        var components = equilibrium.Phases[0].State.Mixture.Components;
        if (components.Length != fractions.Length)
            throw new ArgumentException(
                $"Expected {components.Length} mole fractions and got {fractions.Length}.", nameof(fractions));

        double weight = 0.0;
        for (int i = 0; i < fractions.Length; i++)
            weight += fractions[i] * components[i].Mw;
        return weight;
    }
}
