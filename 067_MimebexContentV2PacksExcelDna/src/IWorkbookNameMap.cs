namespace Mimebex.Content.V2.Packs.ExcelDna;

/// <summary>
/// A source of the open workbook's defined names: each name's RefersTo string, keyed
/// case-insensitively by the name.
/// </summary>
public interface IWorkbookNameMap
{
    Task<IReadOnlyDictionary<string, string>> GetNamesAsync(CancellationToken cancellationToken = default);
}
