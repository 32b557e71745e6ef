namespace Mimebex.Excel.Blueprints.Core;

/// <summary>
/// Identifies which validation rule produced a <see cref="BlueprintValidationIssue"/>.
/// </summary>
public enum BlueprintValidationRule
{
    /// <summary>No frontmatter block was found.</summary>
    FrontmatterRequired,

    /// <summary>Frontmatter was present but a required field was missing or empty.</summary>
    FrontmatterRequiredFields,

    /// <summary>Frontmatter could not be parsed as a YAML mapping.</summary>
    FrontmatterInvalid,

    /// <summary>Title / H1 heading is missing or empty.</summary>
    TitleRequired,

    /// <summary>Description (frontmatter or fallback prose) is missing or empty.</summary>
    DescriptionRequired,

    /// <summary>No <c>## Spreadsheet</c>, <c>## Lambdas</c>, <c>## Named Cells</c>, <c>## Workflows</c>, or <c>## Charts</c> section found.</summary>
    ContentRequired,

    /// <summary>The Spreadsheet section could not be parsed or was structurally invalid.</summary>
    SpreadsheetTableInvalid,

    /// <summary>A lambda YAML block could not be deserialized.</summary>
    LambdaYamlInvalid,

    /// <summary>The description exceeds the 250-character limit.</summary>
    DescriptionTooLong,

    /// <summary>A <c>## Workflows</c> section is present but contains no <c>### </c> steps.</summary>
    WorkflowEmpty,

    /// <summary>A level-2 heading was present but did not match any known section type.</summary>
    UnrecognizedSection,

    /// <summary>A <c>## Spreadsheet</c> section could not be parsed - likely missing cells.</summary>
    SpreadsheetNoCells,

    /// <summary>The Lambdas table header does not match the expected column set (<c>Lambda | Formula</c>).</summary>
    LambdasTableHeaderMismatch,

    /// <summary>The Lambdas table uses the legacy <c>Comment</c> column which is no longer supported.</summary>
    LambdasColumnDeprecated,

    /// <summary>A Lambdas table row could not be parsed as a valid lambda formula.</summary>
    LambdasUnparseable,

    /// <summary>The Names table header does not match the expected column set (<c>Name | Range</c>).</summary>
    NamesTableHeaderMismatch,

    /// <summary>The Names table uses the legacy <c>Comment</c> column which is no longer supported.</summary>
    NamesColumnDeprecated,

    /// <summary>A Names table row could not be parsed (missing name or range component).</summary>
    NamesUnparseable,

    /// <summary>A names table comment exceeds the 250-character limit.</summary>
    NamesCommentTooLong,

    /// <summary>A lambdas table comment exceeds the 250-character limit.</summary>
    LambdasCommentTooLong,
}
