namespace Mimebex.Engineering.Process.Fluids;

/// <summary>
/// The volume shift applied to equilibrium liquid densities.
/// </summary>
/// <remarks>
/// <see cref="None"/> reports the equation of state densities unchanged; <see cref="Peneloux"/> and
/// <see cref="JhaveriYoungren"/> select a correlation; <see cref="Explicit"/> carries one supplied value per component.
/// </remarks>
public sealed record VolumeShift
{
	/// <summary>No shift: the cubic equation of state densities are reported unchanged.</summary>
	public static VolumeShift None { get; } = new VolumeShift(VolumeShiftKind.None, null);

	/// <summary>Péneloux volume translation.</summary>
	public static VolumeShift Peneloux { get; } = new VolumeShift(VolumeShiftKind.Peneloux, null);

	/// <summary>Jhaveri and Youngren's correlation.</summary>
	public static VolumeShift JhaveriYoungren { get; } = new VolumeShift(VolumeShiftKind.JhaveriYoungren, null);

	/// <summary>
	/// An explicit shift, one value per canonical component.
	/// </summary>
	public static VolumeShift Explicit(params IReadOnlyList<double> shifts)
	{
		ArgumentNullException.ThrowIfNull(shifts);

		// The spread copies the caller's list into a new array, so later changes to that list
		// leave this shift unchanged.
		return new VolumeShift(VolumeShiftKind.Explicit, [.. shifts]);
	}

	private readonly double[]? _shifts;
	private readonly VolumeShiftKind _kind;

	private VolumeShift(VolumeShiftKind kind, double[]? shifts)
	{
		this._kind = kind;
		_shifts = shifts;
	}

	/// <summary>The correlation applied.</summary>
	public VolumeShiftKind Kind => _kind;

	/// <summary>The explicit shifts, or <see langword="null"/> otherwise.</summary>
	public IReadOnlyList<double>? Shifts => _shifts is null ? null : Array.AsReadOnly(_shifts);

	/// <inheritdoc />
	public override string ToString() => Kind switch
	{
		VolumeShiftKind.None => "none",
		VolumeShiftKind.Peneloux => "Péneloux",
		VolumeShiftKind.JhaveriYoungren => "Jhaveri–Youngren",
		_ => $"explicit, {_shifts!.Length} shifts",
	};

	/// <summary>
	/// Only an Explicit shift carries values, so callers check Kind first; for every other kind
	/// _shifts is null.
	/// </summary>
	internal double[] ExplicitFor(int components)
	{
		// A count that differs from the component count throws rather than padding or truncating:
		// three values for four components fail.
		if (_shifts!.Length != components)
		{
			throw new ArgumentException($"The volume shift has {_shifts.Length} values for {components} components.");
		}

		// This is the stored array itself, not a copy, so callers must not write to it.
		return _shifts;
	}
}
