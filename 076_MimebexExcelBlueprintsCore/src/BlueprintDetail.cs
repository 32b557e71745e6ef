namespace Mimebex.Excel.Blueprints.Core
{
    using System.Collections.Generic;
    using Mimebex.Content.Core;

    /// <summary>
    /// One fully assembled Blueprint: its listing metadata, its authored exam prose, its test cases, and its settled model. A
    /// Blueprint is a worksheet in the seven-sheets style - named, described, built, evaluated against test cases, and settled
    /// to a defined state. <see cref="Shape"/> is its defined cell layout: where every declared part sits and which worksheet
    /// each range belongs to and what the declared names mean, so a checker or a test can verify the work a candidate produced
    /// without knowing the spec that built the block.
    /// </summary>
    /// <param name="Listing">Identity and searchable facets used to select the Blueprint.</param>
    /// <param name="Heading">Main title from Markdown (often "Exam N - Topic").</param>
    /// <param name="Description">Workbook Description text and any required cell assignments.</param>
    /// <param name="Workflow">Evaluation sequence and set order.</param>
    /// <param name="Notes">Validation criteria, ranges, and precision guidance.</param>
    /// <param name="TestCases">Test cases from the Markdown Test Cases table.</param>
    /// <param name="Shape">Declared parts, ranges, and name roles.</param>
    /// <param name="Markdown">Full Markdown source (file or embedded), ending with the expected ## Excel layer.</param>
    public sealed record BlueprintDetail
    {
        /// <summary>
        /// Gets identity and searchable facets used to select the Blueprint.
        /// </summary>
        public required BlueprintListing Listing { get; init; }

        /// <summary>
        /// Gets main title from Markdown (often "Exam N - Topic").
        /// </summary>
        public string Heading { get; init; } = "";

        /// <summary>
        /// Gets workbook Description text and any required cell assignments.
        /// </summary>
        public string Description { get; init; } = "";

        /// <summary>
        /// Gets evaluation sequence and set order.
        /// </summary>
        public string Workflow { get; init; } = "";

        /// <summary>
        /// Gets validation criteria, ranges, and precision guidance.
        /// </summary>
        public string Notes { get; init; } = "";

        /// <summary>
        /// Gets test cases from the Markdown Test Cases table.
        /// </summary>
        public IReadOnlyList<ContentTestCase> TestCases { get; init; } = [];

        /// <summary>
        /// Gets declared parts, ranges, and name roles.
        /// </summary>
        public required BlueprintShape Shape { get; init; }

        /// <summary>
        /// Gets full Markdown source (file or embedded), ending with the expected ## Excel layer.
        /// </summary>
        public string Markdown { get; init; } = "";

        /// <summary>
        /// Gets description for listings and the catalog: Description, then Notes when both are present and distinct.
        /// </summary>
        public string DisplayDescription
        {
            get
            {
                // Only Notes decides the joined form. IsNullOrEmpty counts whitespace-only Notes
                // as present, so they still take this branch.
                if (!string.IsNullOrEmpty(this.Notes))
                {
                    // A blank line keeps the two texts as separate Markdown paragraphs:
                    // Description "Sum A1:A3" and Notes "Round to 2 places" give "Sum
                    // A1:A3\n\nRound to 2 places".
                    return string.IsNullOrEmpty(this.Description)
                        ? this.Notes
                        : $"{this.Description}\n\n{this.Notes}";
                }

                // This is reached when Notes is null or empty. Description is returned as is, so
                // when both are empty the result is an empty string.
                return this.Description;
            }
        }
    }
}
