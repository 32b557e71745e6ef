namespace Mimebex.Content.Core.Parsing;

/// <summary>
/// A top-level <c>## SectionName</c> block within a content document,
/// with its name and trimmed body content.
/// </summary>
public sealed record ContentSection(string Name, string Content);
