using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Electrolyte;

/// <summary>
/// Composition bookkeeping for aqueous solutions of monovalent and multivalent salts together with an
/// inhibitor (an alcohol here).
/// </summary>
/// <remarks>
/// Each salt is given as a mass fraction of the <b>whole solution</b>.
/// </remarks>
public static class AqueousInhibitedBrine
{
	/// <summary>
	/// Kilograms per mole, so 1 / 0.01801528 ≈ 55.51 mol of water per kilogram, the solvent term
	/// MoleFractions uses.
	/// </summary>
	public const double WaterMolarMassKilogramsPerMole = 0.01801528;
	public const double SodiumChlorideMolarMassKilogramsPerMole = 0.05844;
	public const double PotassiumChlorideMolarMassKilogramsPerMole = 0.0745513;
	public const double CalciumChlorideMolarMassKilogramsPerMole = 0.110984;
	public const double MethanolMolarMassKilogramsPerMole = 0.03204;
	public const double EthyleneGlycolMolarMassKilogramsPerMole = 0.06206784;

	/// <summary>Sodium chloride as a two-ion salt.</summary>
	public static Salt SodiumChloride(double massFraction) => new(massFraction, SodiumChlorideMolarMassKilogramsPerMole, IonCount: 2);

	/// <summary>Potassium chloride as a two-ion salt.</summary>
	public static Salt PotassiumChloride(double massFraction) => new(massFraction, PotassiumChlorideMolarMassKilogramsPerMole, IonCount: 2);

	/// <summary>Calcium chloride as a three-ion salt.</summary>
	public static Salt CalciumChloride(double massFraction) => new(massFraction, CalciumChlorideMolarMassKilogramsPerMole, IonCount: 3);

	/// <summary>
	/// The salts of a formation water diluted by the inhibitor, expressed as mass fractions of the
	/// whole solution.
	/// </summary>
	/// <remarks>
	/// Diluting one mass with another conserves the dissolved masses, so the salt mass fractions scale
	/// with the water-side content: <c>solution_content = water_fraction * (1 - inhibitor_fraction)</c>.
	/// At <paramref name="inhibitorMassFraction"/> = 0 this is the identity.
	/// </remarks>
	/// <param name="formationWaterSalts">The formation-water salt fractions, as mass fractions of the formation water.</param>
	/// <param name="inhibitorMassFraction">Inhibitor mass fraction of the solution, in [0, 1).</param>
	/// <returns>The same salts, as mass fractions of the whole solution.</returns>
	public static Salt[] SaltsOfSolution(IReadOnlyList<Salt> formationWaterSalts, double inhibitorMassFraction)
	{
		// Each formation-water fraction is checked inside the loop, so an invalid one throws
		// before any scaled salt is returned.
		ArgumentNullException.ThrowIfNull(formationWaterSalts);
		RequireMassFraction(inhibitorMassFraction, nameof(inhibitorMassFraction));

		// The inhibitor fraction is below 1, so this factor stays positive. For example, 0.10 NaCl
		// in formation water with 0.3 inhibitor becomes 0.10 * 0.7 = 0.07 of the solution.
		double waterSideContent = 1d - inhibitorMassFraction;
		var result = new Salt[formationWaterSalts.Count];
		for (int i = 0; i < formationWaterSalts.Count; i++)
		{
			var salt = formationWaterSalts[i];
			RequireMassFraction(salt.MassFraction, $"{nameof(formationWaterSalts)}[{i}].{nameof(Salt.MassFraction)}");
			// The with-copy keeps the molar mass and ion count and only rescales the fraction.
			result[i] = salt with { MassFraction = salt.MassFraction * waterSideContent };
		}
		return result;
	}

	/// <summary>
	/// The water mass fraction left behind by the given salts and inhibitor:
	/// <c>1 - Σ salt_fractions - inhibitor_fraction</c>.
	/// </summary>
	public static double WaterMassFraction(IReadOnlyList<Salt> salts, double inhibitorMassFraction)
	{
		ArgumentNullException.ThrowIfNull(salts);
		RequireMassFraction(inhibitorMassFraction, nameof(inhibitorMassFraction));

		double saltFractions = 0d;
		foreach (var salt in salts)
		{
			// Each fraction is checked alone, so their sum can still exceed 1; the check below
			// catches that.
			RequireMassFraction(salt.MassFraction, nameof(salts) + '.' + nameof(Salt.MassFraction));
			saltFractions += salt.MassFraction;
		}

		// For example, NaCl 0.07 and inhibitor 0.3 leave 0.63 water.
		double water = 1d - saltFractions - inhibitorMassFraction;
		// Exactly zero passes here, but SaltMolality and InhibitorMolality then refuse it as a
		// divisor.
		if (water < 0d)
		{
			throw new ArgumentOutOfRangeException(nameof(salts), "The salts and the inhibitor take more than the whole solution's mass.");
		}
		return water;
	}

	/// <summary>
	/// The salt molality: <c>Σ (mass_fraction * ion_count / molar_mass) / water_mass_fraction / 2</c>.
	/// </summary>
	/// <remarks>
	/// Each salt contributes its ion count; halving the sum gives the molality of an equivalent
	/// two-ion salt, as <see cref="MoleFractions"/> expects.
	/// </remarks>
	/// <param name="salts">The inhibited solution's salts, as mass fractions of the whole solution.</param>
	/// <param name="waterMassFraction">
	/// Water mass fraction in (0, 1), as <see cref="WaterMassFraction"/> gives it.
	/// </param>
	/// <returns>Salt molality in mol per kilogram of water.</returns>
	public static double SaltMolality(IReadOnlyList<Salt> salts, double waterMassFraction)
	{
		ArgumentNullException.ThrowIfNull(salts);
		RequireWaterMassFraction(waterMassFraction);

		double saltMolality = 0d;
		foreach (var salt in salts)
		{
			// NaN is tested explicitly because NaN <= 0 is false and would slip through.
			if (double.IsNaN(salt.MolarMassKilogramsPerMole) || salt.MolarMassKilogramsPerMole <= 0d)
			{
				throw new ArgumentOutOfRangeException(nameof(salts), salt.MolarMassKilogramsPerMole, "The molar mass of a salt must be positive.");
			}
			if (salt.IonCount <= 0)
			{
				throw new ArgumentOutOfRangeException(nameof(salts), salt.IonCount, "The ion count of a salt must be positive.");
			}

			// Moles of this salt per kilogram of water.
			double saltMoleNumber = salt.MassFraction / (salt.MolarMassKilogramsPerMole * waterMassFraction);
			// The ion count weights each salt, so CaCl2 (3 ions) counts 1.5 times its moles after
			// the halving below.
			saltMolality += salt.IonCount * saltMoleNumber;
		}
		// For example, 0.07 NaCl with 0.63 water gives 0.07 / (0.05844 * 0.63) ≈ 1.901 mol/kg; the
		// factor 2 and the halving cancel for a two-ion salt.
		return saltMolality / 2d;
	}

	/// <summary>
	/// The inhibitor molality: <c>inhibitor_fraction / (molar_mass * water_mass_fraction)</c>.
	/// </summary>
	public static double InhibitorMolality(double inhibitorMassFraction, double inhibitorMolarMassKilogramsPerMole, double waterMassFraction)
	{
		RequireMassFraction(inhibitorMassFraction, nameof(inhibitorMassFraction));
		if (double.IsNaN(inhibitorMolarMassKilogramsPerMole) || inhibitorMolarMassKilogramsPerMole <= 0d)
		{
			throw new ArgumentOutOfRangeException(nameof(inhibitorMolarMassKilogramsPerMole), inhibitorMolarMassKilogramsPerMole, "The molar mass of the inhibitor must be positive.");
		}
		RequireWaterMassFraction(waterMassFraction);

		// For example, methanol at 0.3 with 0.63 water gives 0.3 / (0.03204 * 0.63) ≈ 14.86
		// mol/kg.
		return inhibitorMassFraction / (inhibitorMolarMassKilogramsPerMole * waterMassFraction);
	}

	/// <summary>Convenience wrapper holding the intermediate results.</summary>
	public static Composition Compose(IReadOnlyList<Salt> salts, double inhibitorMassFraction, double inhibitorMolarMassKilogramsPerMole)
	{
		// The water fraction comes first, so the over-full-mixture check runs before either
		// molality divides by it.
		double waterMassFraction = WaterMassFraction(salts, inhibitorMassFraction);
		return new Composition(
			waterMassFraction,
			SaltMolality(salts, waterMassFraction),
			InhibitorMolality(inhibitorMassFraction, inhibitorMolarMassKilogramsPerMole, waterMassFraction));
	}

	/// <summary>
	/// Feed mole fractions in the fixed component order <c>[water, Na+, Cl-, inhibitor]</c>:
	/// <c>x_w = moles_water / Σ</c>, <c>x₊ = x_− = molality / Σ</c>,
	/// <c>x_inh = molality_inhibitor / Σ</c>, with <c>Σ = moles_water + 2 * molality + molality_inhibitor</c>.
	/// </summary>
	public static double[] MoleFractions(double saltMolality, double inhibitorMolality)
	{
		if (double.IsNaN(saltMolality) || saltMolality < 0d)
		{
			throw new ArgumentOutOfRangeException(nameof(saltMolality), saltMolality, "The molality cannot be negative.");
		}
		if (double.IsNaN(inhibitorMolality) || inhibitorMolality < 0d)
		{
			throw new ArgumentOutOfRangeException(nameof(inhibitorMolality), inhibitorMolality, "The molality cannot be negative.");
		}

		// The basis is one kilogram of water.
		double solventMolality = 1d / WaterMolarMassKilogramsPerMole;
		double total = solventMolality + 2d * saltMolality + inhibitorMolality;
		// Na+ and Cl- get equal slots, which keeps the feed charge-neutral. For example, m = 1
		// with no inhibitor gives x_w = 55.51 / 57.51 ≈ 0.9652.
		return [solventMolality / total, saltMolality / total, saltMolality / total, inhibitorMolality / total];
	}

	/// <summary>
	/// The component set the brine mixture uses: water, the Na+ and Cl- ions, and the inhibitor.
	/// </summary>
	public static Component[] Components(string inhibitor)
	{
		// The slot order here must match MoleFractions: water, Na+, Cl-, inhibitor.
		ArgumentException.ThrowIfNullOrEmpty(inhibitor);

		return
		[
			ComponentDatabase.Get("water"),
			new Component("Na+", 0d, 0d, 0d, AqueousNaCl.SodiumMolarMassKilogramsPerMole, null, null, null, ComponentKind.Ion,
				null, null, null, null, null, null, null, null, null, null),
			new Component("Cl-", 0d, 0d, 0d, AqueousNaCl.ChlorideMolarMassKilogramsPerMole, null, null, null, ComponentKind.Ion,
				null, null, null, null, null, null, null, null, null, null),
			ComponentDatabase.Get(inhibitor)
		];
	}

	private static void RequireMassFraction(double massFraction, string name)
	{
		// The upper bound is excluded, so 1 - fraction is never zero.
		if (double.IsNaN(massFraction) || massFraction < 0d || massFraction >= 1d)
		{
			throw new ArgumentOutOfRangeException(name, massFraction, "The mass fraction must be in [0, 1).");
		}
	}

	private static void RequireWaterMassFraction(double waterMassFraction)
	{
		// Zero is excluded because callers divide by this value.
		if (double.IsNaN(waterMassFraction) || waterMassFraction <= 0d || waterMassFraction >= 1d)
		{
			throw new ArgumentOutOfRangeException(nameof(waterMassFraction), waterMassFraction, "The water mass fraction must be in (0, 1).");
		}
	}

	/// <summary>
	/// A dissolved salt as a mass fraction of the whole solution. <paramref name="IonCount"/> is the number
	/// of ionic bodies one salt molecule gives on dissolution (2 for NaCl and KCl, 3 for CaCl2).
	/// </summary>
	public sealed record Salt(double MassFraction, double MolarMassKilogramsPerMole, int IonCount);

	/// <summary>The intermediate fractions and molalities, for callers that want more than the mixture.</summary>
	public sealed record Composition(double WaterMassFraction, double SaltMolality, double InhibitorMolality);
}
