using Mimebex.Numerics;
using Mimebex.Engineering.Thermodynamics.Flash;

namespace Mimebex.Engineering.Process;

internal static partial class StreamBasis
{
    /// <summary>
    /// The molecular weight of each component of the package, in kg/mol, read from the
    /// components of one flash of an equimolar blend at the stream's temperature and pressure.
    /// </summary>
    /// <exception cref="ConvergenceException">The flash returns no phase.</exception>
    private static double[] ComponentWeights(IFluidPackage package, double temperature, double pressure)
    {
        int count = package.Components.Count;
        var blend = new double[count];
        Array.Fill(blend, 1.0 / count);

        var equilibrium = package.Flash(new FlashSpec.TP(temperature, pressure), blend);
        if (equilibrium.Phases.Count == 0)
            throw new ConvergenceException("The flash for the component molecular weights returned no phase.");

        var components = equilibrium.Phases[0].State.Mixture.Components;
        var weights = new double[components.Length];
        for (int i = 0; i < weights.Length; i++)
            weights[i] = components[i].Mw;
        return weights;
    }
}
