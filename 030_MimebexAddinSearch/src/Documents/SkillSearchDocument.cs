using System.Collections.Generic;
using Mimebex.Search.Abstractions;

namespace Mimebex.AddinSearch.Documents;

/// <summary>
/// Adapter that exposes a <see cref="SkillRecord"/> as an
/// <see cref="ISearchDocument"/> for the shared search index. The full record
/// is available via <see cref="Skill"/>.
/// </summary>
internal sealed class SkillSearchDocument : ISearchDocument
{
    /// <summary>
    /// Exposes no category or facets; the hub is surfaced separately.
    /// </summary>
    private readonly SkillRecord _skill;

    public SkillSearchDocument(SkillRecord skill)
    {
        _skill = skill;
    }

    /// <summary>
    /// The skill name is both Id and Name, so two skills with the same name share an id.
    /// </summary>
    public string Id => _skill.Name;

    public string Name => _skill.Name;

    public string Description => _skill.Description;

    /// <summary>The hub the skill belongs to.</summary>
    public string Hub => _skill.Hub;

    public IReadOnlyList<string> Tags => _skill.Tags;

    /// <summary>The underlying record.</summary>
    public SkillRecord Skill => _skill;
}
