using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimebex.AddinSearch;

/// <summary>
/// Pluggable source of Excel task templates. Mirrors
/// <see cref="IWorkbookSource"/>; some callers hand the engine records
/// directly, others scan a folder. <see cref="AddinSearch"/> never does file
/// I/O itself.
/// </summary>
public interface ITemplateSource
{
    /// <summary>
    /// Each record's Id becomes the search document id, so ids should be unique.
    /// </summary>
    Task<IReadOnlyList<TemplateRecord>> GetAllAsync(CancellationToken ct = default);
}
