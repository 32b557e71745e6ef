namespace Mimebex.Excel.Blueprints.Core
{
    using System.Collections.Generic;

    /// <summary>
    /// Identity and searchable facets for one Blueprint; no cells, prose, or build specification. Everything a reader needs to
    /// <em>list</em> and <em>discover</em> what a Blueprint is. The reference library organizes by workbook topic; practice
    /// catalogs organize by assessment objective; both (and any future axis) are just <see cref="Facets"/> rows - the catalog never
    /// names a specific one.
    /// </summary>
    /// <remarks>
    /// Loading is a two-stage pipeline, the same fence in both engines: this listing is stage one - identity and discovery only -
    /// and any targeted session loads it fully, using it as the filter key; the full detail and settled model come near the end,
    /// once per run, and only for the Blueprint the run actually uses. The pipeline never expands a Blueprint on another
    /// Blueprint's behalf.
    /// </remarks>
    /// <param name="Id">Stable case-insensitive inclusion key matched by the Blueprint list. Required; the fake builder assigns one.</param>
    /// <param name="Slug">Stable short name, often the lambda name. Required; the fake builder defaults it to the id.</param>
    /// <param name="Title">Display name; defaults to the slug when built without a markdown H1.</param>
    /// <param name="Hub">Main workbook family or catalog section. Defaults to empty.</param>
    /// <param name="Tags">Search terms in frontmatter order. Defaults to empty.</param>
    /// <param name="Facets">Tag categories keyed by Markdown taxonomy name (e.g. topic, objective); see DESIGN-blueprint-listing-taxonomy.md. Defaults to empty.</param>
    /// <param name="Summary">Catalog line from the Markdown requirement sentence. Defaults to empty.</param>
    public sealed record BlueprintListing
    {
        /// <summary>
        /// Gets stable case-insensitive inclusion key matched by the Blueprint list. Required; the fake builder assigns one.
        /// </summary>
        public required string Id { get; init; }

        /// <summary>
        /// Gets stable short name, often the lambda name. Required; the fake builder defaults it to the id.
        /// </summary>
        public required string Slug { get; init; }

        /// <summary>
        /// Gets display name; defaults to the slug when built without a markdown H1.
        /// </summary>
        public required string Title { get; init; }

        /// <summary>
        /// Gets main workbook family or catalog section. Defaults to empty.
        /// </summary>
        public string Hub { get; init; } = "";

        /// <summary>
        /// Gets search terms in frontmatter order. Defaults to empty.
        /// </summary>
        public IReadOnlyList<string> Tags { get; init; } = [];

        /// <summary>
        /// Gets tag categories keyed by Markdown taxonomy name (e.g. topic, objective); see DESIGN-blueprint-listing-taxonomy.md. Defaults to empty.
        /// </summary>
        public IReadOnlyDictionary<string, string> Facets { get; init; } = new Dictionary<string, string>();

        /// <summary>
        /// Gets catalog line from the Markdown requirement sentence. Defaults to empty.
        /// </summary>
        public string Summary { get; init; } = "";

        /// <summary>
        /// Gets the card caption: the uppercased hub, or "Uncategorized" when the Blueprint has no hub.
        /// </summary>
        public string Category => string.IsNullOrWhiteSpace(this.Hub) ? "Uncategorized" : this.Hub.ToUpperInvariant();

        /// <summary>
        /// A listing's name for selector pickers and logs: its title.
        /// </summary>
        public override string ToString() => this.Title;
    }
}
