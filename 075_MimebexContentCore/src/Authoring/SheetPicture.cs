namespace Mimebex.Content.Core.Authoring;

/// <summary>
/// Pairs a picture flag with an optional cell range for a worksheet.
/// </summary>
public sealed record SheetPicture(string? Range = null, bool Pictured = true)
{
    /// <summary>
    /// A bare new SheetPicture() is pictured with a null range; None differs only in Pictured being
    /// false.
    /// </summary>
    public static SheetPicture None { get; } = new(null, false);
    public static SheetPicture Cells(string range) => new(range, true);
}
