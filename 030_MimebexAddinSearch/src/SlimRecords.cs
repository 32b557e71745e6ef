/*
 * Three immutable records for docs, skills and templates; only docs and templates have a nullable
 * Category, and only docs carry IsTheory.
 */
using System.Collections.Generic;

namespace Mimebex.AddinSearch;

public sealed record DocRecord(string Slug, string Title, string Description, string? Category, bool IsTheory);

public sealed record SkillRecord(string Name, string Description, string Hub, IReadOnlyList<string> Tags);

public sealed record TemplateRecord(
    string Id, string Title, string Description, string? Category,
    IReadOnlyList<string> Tags, IReadOnlyList<string> Functions);
