using System.Collections.Generic;
using System.Linq;

namespace Mimebex.XllExpress.Extensibility.Ribbon;

/// <summary>
/// Result of ribbon XML validation against the schema.
/// </summary>
public class RibbonValidationResult
{
    /// <summary>
    /// Messages are kept in the order they are reported, with errors and warnings mixed.
    /// </summary>
    private readonly List<RibbonValidationMessage> _messages = [];

    /// <summary>Validation messages (errors and warnings).</summary>
    public IReadOnlyList<RibbonValidationMessage> Messages => _messages;

    /// <summary>True if there are no errors (warnings are acceptable).</summary>
    public bool IsValid => !Errors.Any();

    /// <summary>Errors that must be fixed.</summary>
    public IEnumerable<RibbonValidationMessage> Errors => _messages.Where(m => m.Severity == ValidationSeverity.Error);

    /// <summary>Warnings that should be reviewed but are not critical.</summary>
    public IEnumerable<RibbonValidationMessage> Warnings => _messages.Where(m => m.Severity == ValidationSeverity.Warning);

    /// <summary>True if there are warnings.</summary>
    public bool HasWarnings => Warnings.Any();

    internal void AddError(string message, int lineNumber = 0, int linePosition = 0)
    {
        _messages.Add(new RibbonValidationMessage(ValidationSeverity.Error, message, lineNumber, linePosition));
    }

    internal void AddWarning(string message, int lineNumber = 0, int linePosition = 0)
    {
        _messages.Add(new RibbonValidationMessage(ValidationSeverity.Warning, message, lineNumber, linePosition));
    }
}

/// <summary>
/// A single ribbon validation message.
/// </summary>
/// <param name="Severity">Error or Warning.</param>
/// <param name="Message">Description of the issue.</param>
/// <param name="LineNumber">Line number in the XML (0 if unknown).</param>
/// <param name="LinePosition">Column position in the XML (0 if unknown).</param>
public record RibbonValidationMessage(ValidationSeverity Severity, string Message, int LineNumber, int LinePosition);
