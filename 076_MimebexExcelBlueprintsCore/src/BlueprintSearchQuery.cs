using System.Collections.Generic;

namespace Mimebex.Excel.Blueprints.Core
{
    /// <summary>
    /// Query parameters for searching the blueprint catalog.
    /// </summary>
    public sealed record BlueprintSearchQuery
    {
        /// <summary>Free-text search against name, description, and tags.</summary>
        public string? Text { get; init; }

        /// <summary>Filter by category.</summary>
        public string? Category { get; init; }

        /// <summary>Filter to blueprints that have all of the specified tags.</summary>
        public IReadOnlyList<string>? Tags { get; init; }

        /// <summary>Filter to blueprints that declare the specified required functions.</summary>
        public IReadOnlyList<string>? RequiredFunctions { get; init; }

        /// <summary>True when no criteria are specified — the caller wants all results.</summary>
        public bool IsEmpty =>
            string.IsNullOrWhiteSpace(Text)
            && string.IsNullOrWhiteSpace(Category)
            && (Tags is null || Tags.Count == 0)
            && (RequiredFunctions is null || RequiredFunctions.Count == 0);
    }
}
