/*
 * Answers gas property queries at a given pressure and temperature from one fixed gas specific
 * gravity, passing each query to a correlation; density reuses this provider's own Z-factor.
 */
namespace Mimebex.Engineering.PVT.Providers;

public class CorrelationGasPropProvider(Mimebex.Engineering.Core.Measures.GasSpecificGravity gasSpecificGravity) 
    : Abstractions.IGasPropProvider
{
    private readonly Core.Measures.GasSpecificGravity _gasSG = gasSpecificGravity;

    public Core.Measures.GasSpecificGravity GasSpecificGravity => _gasSG;

    public Core.Measures.GasCompressibilityFactor GasZFactor(Core.Measures.Pressure p, Core.Measures.Temperature t)
        => Correlations.GasZFactor.ByDranchukAbouKassem(_gasSG, p, t);

    public Core.Measures.Density GasDensity(Core.Measures.Pressure p, Core.Measures.Temperature t)
    {
        // Density needs the Z-factor, so it is computed first through GasZFactor and then passed
        // to the density equation.
        var gz = GasZFactor(p, t);
        return Correlations.GasDensity.Equation2(p, t, _gasSG, gz);
    }

    public Core.Measures.Viscosity GasViscosity(Core.Measures.Pressure p, Core.Measures.Temperature t)
        => Correlations.GasViscosity.ByLGE4(_gasSG, p, t);
}
