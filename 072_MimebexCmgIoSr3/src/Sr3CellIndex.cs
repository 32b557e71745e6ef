namespace Mimebex.Cmg.Io.Sr3;

/// <summary>
/// A cell index into an SR3 grid.
/// </summary>
public readonly record struct Sr3CellIndex(int I, int J, int K)
{
		/// <summary>Formats as I, J, K, comma separated.</summary>
		public override string ToString() => $"{I},{J},{K}";
}
