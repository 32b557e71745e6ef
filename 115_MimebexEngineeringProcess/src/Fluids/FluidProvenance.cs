using System.Collections.Immutable;
using Mimebex.Engineering.Thermodynamics.Flash;

namespace Mimebex.Engineering.Process.Fluids;

/// <summary>
/// The assumptions under which a <see cref="ProcessFluid"/> was realised: where each package
/// component came from, the characterisation and split of each plus fraction, the binary
/// coefficients, and how the equation of state was tuned.
/// </summary>
/// <remarks>
/// <para>
/// The provenance covers the package <i>composition</i> — the components, plus fractions, kij and
/// volume shift the declaration supplied — together with the flash options. What an operating flow
/// does about a plus fraction is done by
/// <see cref="Expand(System.Collections.Generic.IReadOnlyList{Mimebex.Numerics.Quantity})"/>.
/// </para>
/// <para>
/// Every record is immutable and <see cref="Expand(System.Collections.Generic.IReadOnlyList{Mimebex.Numerics.Quantity})"/>
/// does not change the recorded state; a flow of a plus fraction is divided on the flow vector at hand.
/// </para>
/// </remarks>
public sealed record FluidProvenance : IEquatable<FluidProvenance>
{
	/// <summary>
	/// Creates the provenance of a package.
	/// </summary>
	public FluidProvenance(
		string Equation,
		IReadOnlyList<string> Declared,
		IReadOnlyList<FluidComponentOrigin> Components,
		IReadOnlyList<PlusCharacterisation> PlusFractions,
		KijSource Kij,
		VolumeShift VolumeShift,
		FlashOptions Flash
	) {
		// The lists are stored as passed, not copied, so this record holds the same list instances
		// the caller gave.
		this.Equation = Equation;
		this.Declared = Declared;
		this.Components = Components;
		this.PlusFractions = PlusFractions;
		this.Kij = Kij;
		this.VolumeShift = VolumeShift;
		this.Flash = Flash;
	}

	/// <summary>
	/// The equation of state the package was made with.
	/// </summary>
    public string Equation { get; init; }

	/// <summary>
	/// The components the composition lists, as the declaration gives them.
	/// </summary>
	public IReadOnlyList<string> Declared { get; init; }

	/// <summary>
	/// Where each component of the package came from, ordered as the package's components.
	/// </summary>
	public IReadOnlyList<FluidComponentOrigin> Components { get; init; }

	/// <summary>
	/// The characterisation and split of each plus fraction the declaration gave.
	/// </summary>
	public IReadOnlyList<PlusCharacterisation> PlusFractions { get; init; }

	/// <summary>
	/// The binary interaction coefficients, and the temperature they were estimated at when no
	/// kij table was supplied.
	/// </summary>
	public KijSource Kij { get; init; }

	/// <summary>
	/// The volume translation applied to the equation of state, if any.
	/// </summary>
	public VolumeShift VolumeShift { get; init; }

	/// <summary>
	/// The flash options the package was made with.
	/// </summary>
	public FlashOptions Flash { get; init; }

	/// <summary>
	/// Stretches a flow vector that is expressed over the declared components onto the components
	/// the package holds: a flow of a plus fraction is divided across the pseudo components its
	/// characterisation produced, each taking its fraction of the plus fraction's molar flow.
	/// A vector already of the package's length is returned as it is.
	/// </summary>
	/// <param name="flows">
	/// A flow vector, either of one flow per declared component — a flow of a plus fraction being
	/// its total molar rate — or of one flow per package component.
	/// </param>
	/// <exception cref="ArgumentException">
	/// <paramref name="flows"/> has neither the declared nor the package's length, or a flow of a
	/// plus fraction is not a molar rate.
	/// </exception>
	public IReadOnlyList<Quantity> Expand(IReadOnlyList<Quantity> flows)
	{
		ArgumentNullException.ThrowIfNull(flows);
		// The package length is tested first, so when the declared and package counts are equal
		// the same instance comes back and no plus fraction is split, even if one is declared.
		if (flows.Count == Components.Count)
			return flows;
		if (flows.Count != Declared.Count)
			throw new ArgumentException(
				$"Expected {Declared.Count} flows, one per declared component, or {Components.Count}, one per package component, and got {flows.Count}.",
				nameof(flows)
			);

		// The output follows the declared order, and each plus fraction's pseudo flows are
		// inserted where that plus fraction stood.
		var expanded = new List<Quantity>(Components.Count);
		for (var i = 0; i < flows.Count; i++)
		{
			// Names are matched exactly and case-sensitively, and the first match wins. A declared
			// component with no characterisation keeps its flow unchanged, in whatever unit it
			// carries.
			var plus = PlusFractions.FirstOrDefault(p => p.Name == Declared[i]);
			if (plus is null)
				expanded.Add(flows[i]);
			else
			{
				double molar;
				try
				{
					// Only a plus fraction's flow has to convert to a molar rate; other flows are
					// never checked for units.
					molar = Si.MolePerSecond(flows[i]);
				}
				catch (Exception e) when (e is ArgumentException or Mimebex.UnitsOfMeasure.Exceptions.IncompatibleUnitsException)
				{
					throw new ArgumentException(
						$"The flow of plus fraction '{plus.Name}' must be a molar rate to be split: {e.Message}",
						nameof(flows),
						e
					);
				}

				// The fractions are not normalised here, so the pieces add up to the molar flow
				// times their sum. For example, 10 mol/s with fractions 0.6 and 0.4 gives 6 and 4
				// mol/s. The results are always in mol/s, whatever unit came in.
				expanded.AddRange(plus.Fractions.Select(f => Quantity.MolePerSecond(molar * f)));
			}
		}

		return expanded;
	}

	/// <summary>
	/// Deconstructs the provenance into its parts.
	/// </summary>
	public void Deconstruct(
		out string Equation,
		out IReadOnlyList<string> Declared,
		out IReadOnlyList<FluidComponentOrigin> Components,
		out IReadOnlyList<PlusCharacterisation> PlusFractions,
		out KijSource Kij,
		out VolumeShift VolumeShift,
		out FlashOptions Flash
	) {
		Equation = this.Equation;
		Declared = this.Declared;
		Components = this.Components;
		PlusFractions = this.PlusFractions;
		Kij = this.Kij;
		VolumeShift = this.VolumeShift;
		Flash = this.Flash;
	}
}
