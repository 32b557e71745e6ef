using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Helmholtz;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Electrolyte;

/// <summary>
/// Aqueous NaCl brine, evaluated with the electrolyte CPA equation of state over water and the
/// Na+ and Cl- ions.
/// </summary>
public static class AqueousNaCl
{
	public const double WaterMolarMassKilogramsPerMole = 0.01801528;
	public const double SodiumMolarMassKilogramsPerMole = 0.02299;
	public const double ChlorideMolarMassKilogramsPerMole = 0.03545;
	public const double SodiumChlorideMolarMassKilogramsPerMole = 0.05844;

	/// <summary>
	/// Molality of sodium chloride from its mass fraction of the solution:
	/// molality = x_salt / ((1 - x_salt) * M_NaCl).
	/// </summary>
	/// <param name="saltMassFraction">NaCl mass fraction of the aqueous solution, in [0, 1).</param>
	/// <returns>Sodium chloride molality in mol per kilogram of water.</returns>
	public static double MolalityFromMassFraction(double saltMassFraction)
	{
		if (double.IsNaN(saltMassFraction) || saltMassFraction < 0d || saltMassFraction >= 1d)
		{
			throw new ArgumentOutOfRangeException(nameof(saltMassFraction), saltMassFraction, "The salt mass fraction must be in [0, 1).");
		}

		// For example, 0.05 gives 0.05 / (0.95 * 0.05844) ≈ 0.9006 mol/kg.
		return saltMassFraction / ((1d - saltMassFraction) * SodiumChlorideMolarMassKilogramsPerMole);
	}

	/// <summary>
	/// Molality of sodium chloride from its mole fraction of the solution:
	/// molality = x_salt / ((1 - x_salt) * M_water).
	/// </summary>
	/// <param name="saltMoleFraction">NaCl mole fraction of the aqueous solution, in [0, 1).</param>
	/// <returns>Sodium chloride molality in mol per kilogram of water.</returns>
	public static double MolalityFromMoleFraction(double saltMoleFraction)
	{
		if (double.IsNaN(saltMoleFraction) || saltMoleFraction < 0d || saltMoleFraction >= 1d)
		{
			throw new ArgumentOutOfRangeException(nameof(saltMoleFraction), saltMoleFraction, "The salt mole fraction must be in [0, 1).");
		}

		// The mole fraction is below 1, so the denominator stays nonzero.
		return saltMoleFraction / ((1d - saltMoleFraction) * WaterMolarMassKilogramsPerMole);
	}

	/// <summary>
	/// The ternary mixture for an aqueous NaCl solution - water plus the Na+ and Cl- ion bodies.
	/// </summary>
	public static Component[] Components() =>
	[
		ComponentDatabase.Get("water"),
		new Component("Na+", 0d, 0d, 0d, SodiumMolarMassKilogramsPerMole, null, null, null, ComponentKind.Ion,
			null, null, null, null, null, null, null, null, null, null),
		new Component("Cl-", 0d, 0d, 0d, ChlorideMolarMassKilogramsPerMole, null, null, null, ComponentKind.Ion,
			null, null, null, null, null, null, null, null, null, null)
	];

	/// <summary>
	/// Mole fractions of a brine in the fixed slot order: water, Na+, Cl-.
	/// </summary>
	public static double[] MoleFractions(double molality)
	{
		if (double.IsNaN(molality) || molality < 0d)
		{
			throw new ArgumentOutOfRangeException(nameof(molality), molality, "The molality cannot be negative.");
		}

		double solventMolality = 1d / WaterMolarMassKilogramsPerMole;
		double total = solventMolality + 2d * molality;
		// For example, m = 1 gives x_w ≈ 0.9652 and about 0.01739 for each ion.
		return [solventMolality / total, molality / total, molality / total];
	}

	/// <summary>
	/// The ternary equation of state: <see cref="ElectrolyteCpa"/> handed the three bodies directly.
	/// </summary>
	public static HelmholtzEoS EquationOfState()
	{
		var components = Components();
		return new HelmholtzEoS(new ElectrolyteCpa(components), components);
	}

	/// <summary>
	/// Activity of water over a liquid brine of the specified NaCl molality: the fugacity ratio form
	/// water_activity = x_w * φ_w(x) / φ_w(water) at the cubic's liquid state.
	/// </summary>
	/// <param name="temperature">Brine temperature in Kelvin.</param>
	/// <param name="pressure">Brine pressure in bar.</param>
	/// <param name="molality">NaCl molality in mol per kilogram of water.</param>
	public static double WaterActivity(double temperature, double pressure, double molality)
	{
		if (double.IsNaN(molality) || molality < 0d)
		{
			throw new ArgumentOutOfRangeException(nameof(molality), molality, "The molality cannot be negative.");
		}
		// Pure water has unit activity; returning early skips building the equation of state.
		if (molality == 0d)
		{
			return 1d;
		}

		var eos = EquationOfState();
		var components = eos.Components.ToArray();
		var moleFractions = MoleFractions(molality);
		// The equation of state is given the pressure in pascals.
		double pressureInPa = pressure * 1e5;

		var brine = Mixture.FromFractions(components, moleFractions);
		// The reference uses the same component set, so slot 0 is water in both states.
		var pureWater = Mixture.FromFractions(components, [1d, 0d, 0d]);
		var brineState = eos.StateAt(temperature, pressureInPa, brine, Phase.Liquid);
		var pureWaterState = eos.StateAt(temperature, pressureInPa, pureWater, Phase.Liquid);

		// Taking the ratio to pure water at the same T and P makes a_w equal 1 in the pure-water
		// limit.
		return moleFractions[0] * brineState.FugacityCoefficients[0] / pureWaterState.FugacityCoefficients[0];
	}

	/// <summary>
	/// Osmotic coefficient of the brine out of the cubic's own water slot:
	/// φ = -ln a_w / (2 * M_w * m_salt).
	/// </summary>
	/// <inheritdoc cref="WaterActivity"/>
	public static double OsmoticCoefficient(double temperature, double pressure, double molality)
	{
		if (double.IsNaN(molality) || molality < 0d)
		{
			throw new ArgumentOutOfRangeException(nameof(molality), molality, "The molality cannot be negative.");
		}
		if (molality == 0d)
		{
			// Zero molality would give 0/0 below; 1 is the limit value.
			return 1d;
		}

		// For example, a_w = 0.9669 at m = 1 gives 0.03366 / 0.03603 ≈ 0.934.
		return -Math.Log(WaterActivity(temperature, pressure, molality)) / (2d * WaterMolarMassKilogramsPerMole * molality);
	}
}
