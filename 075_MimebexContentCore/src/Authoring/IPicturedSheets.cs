namespace Mimebex.Content.Core.Authoring;

/// <summary>
/// Provides access to sheet-level picture metadata for a worksheet.
/// Maps sheet names to <see cref="SheetPicture"/> values indicating whether
/// a sheet's content should be captured as a picture, and the optional cell range.
/// </summary>
public interface IPicturedSheets
{
    /// <summary>
    /// Keys are sheet names, and a sheet can map to SheetPicture.None to mark it as not pictured.
    /// </summary>
    IReadOnlyDictionary<string, SheetPicture> SheetPictures { get; }
}
