using System.Collections.Immutable;

namespace Mimebex.Engineering.Process.Fluids;

/// <summary>
/// How a plus fraction was characterised, so that a package, and a report on one, show where its
/// pseudo components came from rather than simply having them.
/// </summary>
/// <remarks>
/// Through <see cref="Split"/> the characterisation gives the fractions of the plus fraction that
/// go to each of its pseudo components.
/// </remarks>
public sealed record PlusCharacterisation(
	string Name,
	double MolarMass,
	double SpecificGravity,
	string Characterization,
	PlusSplit Split,
	IReadOnlyList<string> Pseudos,
	IReadOnlyList<double> Fractions,
	IReadOnlyList<string> Warnings
);

/// <summary>
/// How a plus fraction's carbon number fractions are obtained.
/// </summary>
public sealed record PlusSplit
{
	/// <summary>
	/// A single pseudo component.
	/// </summary>
	public static PlusSplit None { get; } = new(null, null);

	/// <summary>
	/// A null MaxCarbon is what marks the single-pseudo split, and ToString relies on it.
	/// </summary>
	private PlusSplit(int? maxCarbon, int? groups)
	{
		MaxCarbon = maxCarbon;
		Groups = groups;
	}

	/// <summary>
	/// Whitson's gamma split up to carbon number <paramref name="maxCarbon"/>, in
	/// <paramref name="groups"/> groups or the default number.
	/// </summary>
	public static PlusSplit Whitson(int maxCarbon = 20, int? groups = null)
	{
		// MaxCarbon must be at least 8, and Groups, when given, must be at least 1. A null Groups
		// is kept as null to mean the default number.
		ArgumentOutOfRangeException.ThrowIfLessThan(maxCarbon, 8, nameof(maxCarbon));
		if (groups is { } g)
			ArgumentOutOfRangeException.ThrowIfLessThan(g, 1, nameof(groups));
		return new PlusSplit(maxCarbon, groups);
	}

	/// <summary>
	/// The carbon number the split ends at, or <c>null</c> for a single pseudo.
	/// </summary>
	public int? MaxCarbon { get; }

	/// <summary>
	/// The number of groups, or <c>null</c> for the default.
	/// </summary>
	public int? Groups { get; }

	/// <summary>
	/// The report's account of the split.
	/// </summary>
	public override string ToString() => MaxCarbon is { } max
		? $"Whitson gamma to C{max}, {Groups?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "default"} groups"
		: "one pseudo-component";
}
