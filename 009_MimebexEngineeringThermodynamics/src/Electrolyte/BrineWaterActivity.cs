using Mimebex.Numerics;

namespace Mimebex.Engineering.Thermodynamics.Electrolyte;

/// <summary>
/// Water activity of brines from the Pitzer osmotic coefficient, for the models that take a
/// water activity as input.
/// </summary>
public static class BrineWaterActivity
{
	/// <summary>
	/// Kilograms per mole, the same value the other brine classes hold.
	/// </summary>
	public const double WaterMolarMassKilogramsPerMole = 0.01801528;

	/// <summary>The charge-balance drift on an assembled brine that is still believed.</summary>
	public const double ChargeBalanceTolerance = 1e-12;

	/// <summary>
	/// Water activity of pure NaCl brine, <c>water_activity = exp(-φ_w * 2 m M_w)</c>, with φ_w from
	/// <see cref="PitzerNaCl.OsmoticCoefficient"/>.
	/// </summary>
	/// <param name="temperature">Absolute temperature in Kelvin.</param>
	/// <param name="pressure">Pressure in bar. The Pitzer terms carry no pressure term; it is checked
	/// against the 1 to 150 bar qualified range.</param>
	/// <param name="molality">NaCl molality in mol per kilogram of water.</param>
	public static double NaCl(double temperature, double pressure, double molality)
	{
		BrineQualification.Require(temperature, pressure, molality);
		// For NaCl the ionic strength equals m, since I = ½(m·1² + m·1²); the factor 2m counts
		// both ions.
		return Math.Exp(-PitzerNaCl.OsmoticCoefficient(temperature, molality, molality) * 2d * molality * WaterMolarMassKilogramsPerMole);
	}

	/// <summary>
	/// Water activity over a brine of arbitrary dissolved ions, by the same <c>exp(-φ_w * Σ m M_w)</c>
	/// route, with φ_w from <see cref="PitzerNaCl.OsmoticCoefficient"/> at the mean ion molality and
	/// the ionic strength.
	/// </summary>
	/// <param name="temperature">Absolute temperature in Kelvin.</param>
	/// <param name="pressure">Pressure in bar. The Pitzer terms carry no pressure term; it is checked
	/// against the 1 to 150 bar qualified range.</param>
	/// <param name="ions">Dissolved ion species.</param>
	/// <param name="molalities">Matching dissolved-ion molalities in mol per kilogram of water.</param>
	/// <returns>Water activity.</returns>
	public static double FromIons(double temperature, double pressure, IReadOnlyList<IonSpecies> ions, IReadOnlyList<double> molalities)
	{
		ArgumentNullException.ThrowIfNull(ions);
		ArgumentNullException.ThrowIfNull(molalities);

		if (ions.Count != molalities.Count)
		{
			throw new ArgumentException("The ion and molality lists must be the same length.", nameof(molalities));
		}

		double totalMolality = 0d;
		double chargeBalance = 0d;
		double ionicStrength = 0d;
		for (int i = 0; i < ions.Count; i++)
		{
			// Every ion must be known to IonData, otherwise the whole call is refused.
			if (!IonData.TryGet(ions[i].Name, out var data))
			{
				throw new UnsupportedSaltException(ions[i].Name);
			}

			double molality = molalities[i];
			// Only the sign is checked per ion; the qualified range applies to the mean molality
			// below.
			if (double.IsNaN(molality) || molality < 0d)
			{
				throw new UnsupportedSalinityRangeException("the molality of " + ions[i].Name, BrineQualification.RangeText);
			}
			totalMolality += molality;
			chargeBalance += ions[i].Charge * molality;
			// For example, Ca2+ at 1 mol/kg with Cl- at 2 mol/kg gives I = 0.5(1·4 + 2·1) = 3.
			ionicStrength += 0.5d * molality * ions[i].Charge * ions[i].Charge;
		}

		// The tolerance is absolute, in charge times mol/kg.
		if (Math.Abs(chargeBalance) > ChargeBalanceTolerance)
		{
			throw new UnbalancedSaltChargeException(chargeBalance);
		}

		// An empty list balances trivially and returns before Require, so temperature and pressure
		// go unchecked then.
		if (ions.Count == 0)
		{
			return 1d;
		}

		// The mean ion molality stands in for the (possibly mixed) salt composition.
		double salinity = totalMolality / ions.Count;
		// For example, NaCl at 1 mol/kg as two ions gives a total of 2 and a mean of 1, matching
		// the NaCl method.
		BrineQualification.Require(temperature, pressure, salinity);
		// The total counts every ion, so for NaCl it equals 2m as in the NaCl method.
		return Math.Exp(-PitzerNaCl.OsmoticCoefficient(temperature, salinity, ionicStrength) * totalMolality * WaterMolarMassKilogramsPerMole);
	}
}
