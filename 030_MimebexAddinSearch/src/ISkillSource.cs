using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimebex.AddinSearch;

/// <summary>
/// Pluggable source of skill content. Mirrors <see cref="IFunctionDocSource"/>:
/// some callers hand the engine records directly, others wrap a folder.
/// <see cref="AddinSearch"/> never does file I/O itself.
/// </summary>
public interface ISkillSource
{
    /// <summary>
    /// Skill names become document ids, so the returned names should be unique.
    /// </summary>
    Task<IReadOnlyList<SkillRecord>> GetAllAsync(CancellationToken ct = default);
}
