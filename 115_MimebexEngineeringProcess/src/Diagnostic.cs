using System;

namespace Mimebex.Engineering.Process;

/// <summary>
/// A note a unit raises while evaluating, without failing.
/// </summary>
public sealed record Diagnostic
{
    /// <summary>
    /// Creates a diagnostic.
    /// </summary>
    /// <param name="severity">How serious the note is.</param>
    /// <param name="message">A human-readable description.</param>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="severity"/> is not a defined <see cref="DiagnosticSeverity"/>.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="message"/> is <see langword="null"/>, empty, or white space.
    /// </exception>
    /// <remarks>
    /// A note with no words says nothing about what was found or where it was found, so a
    /// message is required.
    /// </remarks>
    public Diagnostic(DiagnosticSeverity severity, string message)
    {
        // A value cast from an integer that names no member would get past the parameter type
        // alone. IsDefined catches it.
        if (!Enum.IsDefined(severity))
        {
            throw new ArgumentOutOfRangeException(nameof(severity), severity, "Information, warning or error.");
        }

        // This one test covers null, empty and white-space-only messages.
        if (string.IsNullOrWhiteSpace(message))
        {
            throw new ArgumentException("A diagnostic needs a message.", nameof(message));
        }

        Severity = severity;
        Message = message;
    }

    /// <summary>
    /// Gets how serious the note is.
    /// </summary>
    public DiagnosticSeverity Severity { get; }

    /// <summary>
    /// Gets a human-readable description.
    /// </summary>
    public string Message { get; }
}
