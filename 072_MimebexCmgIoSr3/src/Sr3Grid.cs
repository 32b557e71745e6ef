namespace Mimebex.Cmg.Io.Sr3;

/// <summary>
/// The grid and every static array the results file carries, in one place.
/// </summary>
public sealed class Sr3Grid(
	int cellCountI,
	int cellCountJ,
	int cellCountK,
	bool[] isActive,
	System.Collections.Generic.IReadOnlyDictionary<string, double[]> arrays)
{
	/// <summary>I-direction cell count.</summary>
	public int CellCountI { get; } = cellCountI;
	/// <summary>J-direction cell count.</summary>
	public int CellCountJ { get; } = cellCountJ;
	/// <summary>K-direction cell count.</summary>
	public int CellCountK { get; } = cellCountK;

	/// <summary>Product of the three axes.</summary>
	public int CellCount => CellCountI * CellCountJ * CellCountK;

	/// <summary>Axes greater than 1: 3 for a 3D model, 2 for a cross section, 1 for a column.</summary>
	public int Dimensionality => ((CellCountI > 1) ? 1 : 0) + ((CellCountJ > 1) ? 1 : 0) + ((CellCountK > 1) ? 1 : 0);

	/// <summary>Per cell: true where the cell is active.</summary>
	public bool[] IsActive { get; } = isActive;
	/// <summary>Number of true entries in <see cref="IsActive"/>.</summary>
	public int ActiveCellCount => System.Linq.Enumerable.Count(IsActive, (bool active) => active);

	/// <summary>
	/// Every static array present in the file, keyed by keyword.
	/// </summary>
	public System.Collections.Generic.IReadOnlyDictionary<string, double[]> Arrays { get; } = arrays;

	/// <summary>Cell depth per cell (<c>BLOCKDEPTH</c>).</summary>
	public double[] BlockDepth => Array("BLOCKDEPTH");

	/// <summary>Per-cell bulk volume (<c>BVOL</c>).</summary>
	public double[] BlockVolume => Array("BVOL");

	/// <summary>Per-cell pore volume (<c>BLOCKPVOL</c>).</summary>
	public double[] PoreVolume => Array("BLOCKPVOL");

	/// <summary>Cell size in the I direction (every third <c>BLOCKSIZE</c> entry, from offset 0).</summary>
	public double[] BlockSizeI => BlockSize(0);

	/// <summary>Cell size in the J direction (every third <c>BLOCKSIZE</c> entry, from offset 1).</summary>
	public double[] BlockSizeJ => BlockSize(1);

	/// <summary>Cell size in the K direction (every third <c>BLOCKSIZE</c> entry, from offset 2).</summary>
	public double[] BlockSizeK => BlockSize(2);

	/// <summary>
	/// A keyword that isn't in Arrays yields an empty array, never null, so the properties built on
	/// this report length 0 for absent data. A found array is the stored instance itself, so
	/// writing into it changes Arrays too.
	/// </summary>
	private double[] Array(string name)
	{
		if (!Arrays.TryGetValue(name, out var value))
		{
			return [];
		}

		return value;
	}

	private double[] BlockSize(int offset)
	{
		var blockSize = Array("BLOCKSIZE");
		if (blockSize.Length < 3)
		{
			return [];
		}

		// BLOCKSIZE holds one I, J, K triple per cell. Integer division drops a trailing partial
		// triple: 7 entries give 2 cells, and entry 6 is ignored.
		var length = blockSize.Length / 3;
		var result = new double[length];
		for (var i = 0; i < length; i++)
		{
			// For example, offset 1 at i = 2 reads entry 7. Each call builds a new array.
			result[i] = blockSize[(i * 3) + offset];
		}

		return result;
	}
}
