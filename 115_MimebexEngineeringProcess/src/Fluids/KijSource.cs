using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Process.Fluids;

/// <summary>
/// Where a package's binary interaction coefficients came from.
/// </summary>
/// <remarks>
/// The coefficients may be zero, estimated from the components' own properties, or supplied as a
/// table; the report says which, rather than treating a table that is absent as a table that is zero.
/// </remarks>
public sealed record KijSource
{
	/// <summary>
	/// No binary interaction — every <c>kij</c> is zero.
	/// </summary>
	public static KijSource Zero { get; } = new(KijSourceKind.Zero, null, null);

	/// <summary>
	/// The table is kept private as a rectangular array, and callers only ever receive copies of
	/// it, from Matrix or from SuppliedFor.
	/// </summary>
	private readonly double[,]? _matrix;

	private KijSource(KijSourceKind kind, double? temperature, double[,]? matrix)
	{
		Kind = kind;
		Temperature = temperature;
		_matrix = matrix;
	}

	/// <summary>
	/// Where the coefficients came from.
	/// </summary>
	public KijSourceKind Kind { get; }

	/// <summary>
	/// The temperature, in kelvin, the coefficients were estimated at, or <c>null</c> when they
	/// were not estimated.
	/// </summary>
	public double? Temperature { get; }

	/// <summary>
	/// The supplied table, row by row, or <c>null</c> when none was supplied.
	/// </summary>
	public IReadOnlyList<IReadOnlyList<double>>? Matrix
	{
		get
		{
			if (_matrix is null)
				return null;
			// A fresh set of n×n arrays is built on every read, so a caller cannot change the
			// recorded table through what it gets back.
			var n = _matrix.GetLength(0);
			var rows = new IReadOnlyList<double>[n];
			for (var r = 0; r < n; r++)
			{
				var row = new double[n];
				for (var c = 0; c < n; c++)
					row[c] = _matrix[r, c];
				rows[r] = Array.AsReadOnly(row);
			}

			return Array.AsReadOnly(rows);
		}
	}

	/// <summary>
	/// Estimates <c>kij</c> between each pair from the components' own properties, at 298.15
	/// kelvin.
	/// </summary>
	public static KijSource Estimated() => Estimated(Quantity.Kelvin(298.15));

	/// <summary>
	/// Estimates <c>kij</c> between each pair from the components' own properties, at an
	/// explicit temperature.
	/// </summary>
	public static KijSource Estimated(Quantity temperature)
	{
		var kelvin = Si.Kelvin(temperature);
		// NaN, infinities, zero and negative kelvin are rejected, so 0 K fails here rather than in
		// the estimate.
		if (!double.IsFinite(kelvin) || kelvin <= 0)
			throw new ArgumentOutOfRangeException(nameof(temperature), kelvin, "A kij estimate needs a positive temperature.");
		return new KijSource(KijSourceKind.Estimated, kelvin, null);
	}

	/// <summary>
	/// The coefficients the declaration supplied: a square table, one row and one column per
	/// component, with a zero diagonal. Checked against the components when a package is
	/// assembled.
	/// </summary>
	public static KijSource Supplied(IReadOnlyList<IReadOnlyList<double>> kij)
	{
		ArgumentNullException.ThrowIfNull(kij);
		var n = kij.Count;
		// The rows are copied, so later edits to the caller's lists do not reach this source. Only
		// squareness is checked here, and an empty list gives a 0 by 0 table. Finiteness, the zero
		// diagonal and symmetry are checked in SuppliedFor, once the components are known.
		var matrix = new double[n, n];
		for (var r = 0; r < n; r++)
		{
			var row = kij[r] ?? throw new ArgumentException($"kij row {r} is null.", nameof(kij));
			if (row.Count != n)
				throw new ArgumentException($"kij row {r} has {row.Count} values for {n} rows.", nameof(kij));
			for (var c = 0; c < n; c++)
				matrix[r, c] = row[c];
		}

		return new KijSource(KijSourceKind.Supplied, null, matrix);
	}

	/// <summary>
	/// The report's account of where the coefficients came from.
	/// </summary>
	public override string ToString() => Kind switch
	{
		KijSourceKind.Estimated => string.Create(
			System.Globalization.CultureInfo.InvariantCulture,
			$"estimated at {Temperature:0.##} K"
		),
		KijSourceKind.Zero => "all zero",
		_ => $"supplied, {_matrix!.GetLength(0)} by {_matrix.GetLength(0)}",
	};

	/// <summary>
	/// The supplied table against the components it must cover, as a square matrix.
	/// </summary>
	internal double[,] SuppliedFor(Component[] components)
	{
		var n = components.Length;
		// This is only for a supplied source, because the zero and estimated kinds hold no table.
		var matrix = _matrix!;
		if (matrix.GetLength(0) != n || matrix.GetLength(1) != n)
			throw new ArgumentException(
				$"The supplied kij is {matrix.GetLength(0)} by {matrix.GetLength(1)} for {n} components ({string.Join(", ", components.Select(c => c.Name))})."
			);
		for (var r = 0; r < n; r++)
		for (var c = 0; c < n; c++)
		{
			if (!double.IsFinite(matrix[r, c]))
				throw new ArgumentException($"The supplied kij for {components[r].Name}–{components[c].Name} is not finite.");
			if (r == c && matrix[r, r] != 0)
				throw new ArgumentException(
					$"The supplied kij for {components[r].Name} with itself is {matrix[r, r]}; the diagonal must be zero."
				);
			// Symmetry is checked by exact equality with no tolerance, so 0.1 against 0.1000001 is
			// rejected.
			if (matrix[r, c] != matrix[c, r])
				throw new ArgumentException(
					$"The supplied kij is not symmetric: {components[r].Name}–{components[c].Name} differs from {components[c].Name}–{components[r].Name}."
				);
		}

		// The result is a clone, so the caller may modify the matrix it gets without changing the
		// recorded table.
		return (double[,])matrix.Clone();
	}
}
