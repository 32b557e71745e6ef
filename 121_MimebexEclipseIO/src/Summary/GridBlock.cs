namespace Mimebex.Eclipse.IO.Summary;

/// <summary>A 1-based grid cell I, J, K.</summary>
public sealed record GridBlock(int I, int J, int K)
{
    /// <summary>
    /// The cell of a 1-based block number, numbered i-fastest, j next, k slowest (the inverse of
    /// <c>SummaryBlockAddress.Number</c>): block 63 of a 10x5x3 grid is 3,2,2. Null when the grid
    /// is not known or the number lies outside it.
    /// </summary>
    public static GridBlock? GetGridBlockByIndex(int index, int nx, int ny, int nz)
    {
        if (nx <= 0 || ny <= 0 || nz <= 0 || index < 1 || index > nx * ny * nz)
        {
            return null;
        }

        var zero = index - 1;
        return new GridBlock(zero % nx + 1, zero / nx % ny + 1, zero / (nx * ny) + 1);
    }

    public override string ToString() => $"{I},{J},{K}";
}

/// <summary>What a summary vector's values are: plain numbers, or dates.</summary>
public enum SummaryValueKind
{
    Numeric,
    Date,
}
