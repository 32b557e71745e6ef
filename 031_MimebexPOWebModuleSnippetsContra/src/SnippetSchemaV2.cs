/*
 * Plain data shapes for a snippet package: a hash, creation text, and entries, each holding an id
 * and a grid of string cells.
 */
using System.Collections.Generic;

namespace Mimebex.PO.Web.Module.Snippets.Contracts.V2;

public sealed class SnippetPackageResponse {
    /// <summary>
    /// Every property starts empty rather than null.
    /// </summary>
    public string Hash { get; set; } = string.Empty;
    public string CreatedAt { get; set; } = string.Empty;
    public List<SnippetEntryDto> Snippets { get; set; } = [];
}

public sealed class SnippetEntryDto {
    public string Id { get; set; } = string.Empty;
    public List<List<string>> Cells { get; set; } = [];
}
