using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Process;

// A fluid package: one equation of state for flashes, plus the transport properties of its phases.
public interface IFluidPackage
{
    IReadOnlyList<string> Components { get; }
    /// <summary>
    /// z holds one mole fraction per entry of Components, in the same order.
    /// </summary>
    PhaseEquilibrium Flash(FlashSpec spec, ReadOnlySpan<double> z, FlashGuess? guess = null);
    double Viscosity(EquilibriumPhase phase);
    double ThermalConductivity(EquilibriumPhase phase);
    double InterfacialTension(PhaseEquilibrium equilibrium);

    /// <summary>
    /// A (P, V/F) flash AT A KNOWN TEMPERATURE <paramref name="temperature"/>, in kelvin, so a caller
    /// sweeping pressure reads every flash at ONE consistent state.
    /// </summary>
    /// <remarks>
    /// A non-positive or non-finite temperature is rejected. When the default branch does not
    /// converge and the upper root is among the ambiguous roots, the flash is retried on the upper
    /// branch; any other failure surfaces as <c>FlashSpecNotConvergedException</c>.
    /// </remarks>
    PhaseEquilibrium FlashPVFNear(double pressure, double beta, ReadOnlySpan<double> z,
        double temperature, IReadOnlyList<double>? k = null)
    {
        // The negated comparison also rejects NaN.
        if (!(temperature > 0) || !double.IsFinite(temperature))
            throw new ArgumentOutOfRangeException(nameof(temperature), "Temperature must be positive and finite, [K].");
        // The first attempt is always on the lower saturation branch.
        var spec = new FlashSpec.PVF(pressure, beta, SaturationBranch.Lower);
        // Both attempts start near the known temperature and K-values.
        var guess = FlashGuess.Near(temperature, null) with { K = k };
        try
        {
            // Only a non-converged flash that lists Upper among its ambiguous roots is retried.
            // Any other exception, including a second failure on the upper branch, propagates.
            return Flash(spec, z, guess);
        }
        catch (FlashSpecNotConvergedException e)
            when (e.AmbiguousRoots.Contains(SaturationBranch.Upper))
        {
            // The default branch did not converge; retry on the upper root.
            return Flash(spec with { Branch = SaturationBranch.Upper }, z, guess);
        }
    }

    /// <summary>
    /// The phase cap the package's flash honours, or null when it carries none.
    /// </summary>
    public int? PhaseCap => null;
}
