using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Flash;

/// <summary>
/// One sample of a specification search: the equilibrium at a trial temperature or pressure and
/// its scaled residual. <see cref="Failed"/> marks a sample whose flash did not converge.
/// </summary>
internal readonly record struct ResidualSample(PhaseEquilibrium Equilibrium, double Residual)
{
    public static ResidualSample Failed => new(null!, double.NaN);

    public static ResidualSample From(double residual, PhaseEquilibrium equilibrium) => new(equilibrium, residual);

    private readonly bool _rejected;

    /// <summary>Whether the sample holds an equilibrium and a finite residual; a search may set it
    /// false to reject a sample that still carries its equilibrium.</summary>
    public bool Ok
    {
        get => !_rejected && Equilibrium is not null && double.IsFinite(Residual);
        init => _rejected = !value;
    }
}
