using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimebex.PO.Snippets.Catalog
{
    /// <summary>
    /// The snippets compiled into this assembly, one list a function category. Lookups ignore case;
    /// a blank or unknown id or function gives null.
    /// </summary>
    public sealed class EmbeddedSnippetRepository : ISnippetRepository
    {
        private static readonly IReadOnlyList<SnippetDocument> Documents = FaSnippets.All
            .Concat(FracSnippets.All)
            .Concat(IprSnippets.All)
            .Concat(MbeSnippets.All)
            .Concat(PtaSnippets.All)
            .Concat(PvtSnippets.All)
            .Concat(ScalSnippets.All)
            .Concat(SfSnippets.All)
            .Concat(SplineSnippets.All)
            .Concat(VfpSnippets.All)
            .ToList();

        public SnippetDocument GetSnippetById(string id)
            => string.IsNullOrWhiteSpace(id) ? null
                : Documents.FirstOrDefault(d => string.Equals(d.Id, id, StringComparison.OrdinalIgnoreCase));

        public SnippetDocument GetSnippetByFunction(string function)
            => string.IsNullOrWhiteSpace(function) ? null
                : Documents.FirstOrDefault(d => string.Equals(d.CallableName(), function, StringComparison.OrdinalIgnoreCase));

        public IReadOnlyList<SnippetDocument> GetAll() => Documents;
    }
}
