namespace Mimebex.Excel.Blueprints.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Mimebex.Excel.Core.Snapshots;

    /// <summary>
    /// One fully assembled Blueprint: its parsed detail and the workbook it compiles to. The compiled workbook travels with its
    /// detail so consumers that need both - the settle check, the catalog, the exam runtime - cannot pair a detail with the wrong
    /// snapshot, and a test trait can settle any ready-made detail with any engine's compiler. The <see cref="Detail"/> alone
    /// suffices for consumers that never compile.
    /// </summary>
    public sealed record BlueprintItem(BlueprintDetail Detail, ExcelStateSnapshot Snapshot)
    {
        /// <summary>
        /// Gets stable identity and discovery text - what the Blueprint is, before how it is built.
        /// </summary>
        public BlueprintListing Listing => this.Detail.Listing;

        /// <summary>
        /// Determines whether this Blueprint answers to an id or slug given on the command line; exact and case-insensitive.
        /// </summary>
        public bool Is(string idOrSlug) =>
            !string.IsNullOrWhiteSpace(idOrSlug)
            && (this.Listing.Id.Equals(idOrSlug, StringComparison.OrdinalIgnoreCase)
                || this.Listing.Slug.Equals(idOrSlug, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Determines whether any listing field contains the text, case-insensitively; an empty text matches all.
        /// </summary>
        public bool Matches(string text) =>
            string.IsNullOrWhiteSpace(text)
            || Contains(this.Listing.Title, text)
            || Contains(this.Listing.Summary, text)
            || this.Listing.Tags.Any(t => Contains(t, text));

        /// <summary>
        /// The Blueprint answering this id or slug, or <c>null</c>. The one search for the whole family, so a bad id reads the
        /// same wherever it is given (the CLI validate/settle/play commands, the exam play browser, the Excel play block).
        /// </summary>
        public static BlueprintItem? Find(IEnumerable<BlueprintItem> items, string? idOrSlug) =>
            string.IsNullOrWhiteSpace(idOrSlug)
                ? null
                : items.FirstOrDefault(i => i.Is(idOrSlug));

        /// <summary>
        /// The Blueprints matching this text, in order - the one catalog query behind every list command.
        /// </summary>
        public static IReadOnlyList<BlueprintListing> List(IEnumerable<BlueprintItem> items, string? text) =>
            items.Where(i => i.Matches(text)).Select(i => i.Listing).ToList();

        /// <summary>
        /// The == true turns a null candidate into false, so a listing with a null title or summary
        /// fails to match instead of throwing. The test is an ordinal, case-insensitive substring
        /// search: "sum" matches "SUMIFS Practice". Matches returns early on blank text, so text is
        /// never blank here.
        /// </summary>
        private static bool Contains(string? candidate, string text) =>
            candidate?.Contains(text, StringComparison.OrdinalIgnoreCase) == true;
    }
}
