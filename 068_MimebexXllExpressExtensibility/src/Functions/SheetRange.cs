using ExcelDna.Integration;

namespace Mimebex.XllExpress.Extensibility.Functions;

/// <summary>
/// Represents data retrieved from or intended for worksheet cells. This can include strings, numbers, or dates. Empty cells are explicitly marked using an empty string (""), as they cannot be represented within a 2-dimensional object array.
/// </summary>
/// <param name="Values">The cell values.</param>
/// <param name="Address">The address of the range, or <c>null</c> when unknown.</param>
public sealed record SheetRange(object[,] Values, string? Address)
{
    /// <summary>
    /// Enables assigning raw Excel values to <see cref="SheetRange"/>. The address that the
    /// range originated from will be <c>null</c> for instances produced via this operator.
    /// </summary>
    /// <param name="values">The raw worksheet values.</param>
    /// <returns>A new <see cref="SheetRange"/> wrapping <paramref name="values"/>.</returns>
    public static implicit operator SheetRange(
        object[,] values) => new(values, null);
}
