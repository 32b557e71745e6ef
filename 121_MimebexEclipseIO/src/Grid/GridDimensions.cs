namespace Mimebex.Eclipse.IO.Grid;

/// <summary>Cell counts of a structured grid along I, J and K.</summary>
public readonly record struct GridDimensions(int Nx, int Ny, int Nz)
{
    public int CellCount => Nx * Ny * Nz;
}
