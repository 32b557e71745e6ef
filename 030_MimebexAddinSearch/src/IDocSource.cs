using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimebex.AddinSearch;

/// <summary>
/// Supplies the <see cref="AddinSearch"/> search engine with all documentation records
/// (theory and help) that should be indexed. Implementations are expected to
/// cache results across calls; this method may be invoked many times.
/// </summary>
public interface IDocSource
{
    /// <summary>
    /// Theory and help records come back in one list; each record's IsTheory decides its type.
    /// </summary>
    Task<IReadOnlyList<DocRecord>> GetAllAsync(CancellationToken ct = default);
}
