using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimebex.AddinSearch;

/// <summary>
/// Pluggable source of workbook content. Mirrors <see cref="IFunctionDocSource"/>;
/// some callers hand the engine records directly, others scan a folder.
/// <see cref="AddinSearch"/> never does file I/O itself.
/// </summary>
public interface IWorkbookSource
{
    /// <summary>
    /// Each record's Id becomes the document id. Null tags or a null category are indexed as empty.
    /// </summary>
    Task<IReadOnlyList<WorkbookRecord>> GetAllAsync(CancellationToken ct = default);
}
