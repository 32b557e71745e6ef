/*
 * Defines the severities and rule identifiers that lambda validation findings use.
 */
namespace Mimebex.Excel.Lambdas.Core;

public enum LambdaValidationSeverity
{
    /// <summary>
    /// Warning is the first member, so it is the enum's default value.
    /// </summary>
    Warning,
    Error
}

public enum LambdaValidationRule
{
    FrontmatterRequired,
    FrontmatterRequiredFields,
    FrontmatterInvalid,
    TitleRequired,
    DescriptionRequired,
    FormulaRequired,
    DescriptionTooLong,
    UnrecognizedSection,
    TestCasesColumnMismatch,
    TestCasesInvalidValue,
    LambdasColumnDeprecated
}
