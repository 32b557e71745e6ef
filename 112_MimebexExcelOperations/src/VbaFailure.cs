using System;
using System.Collections.Generic;
using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

/// <summary>
/// A structured description of a failed VBA call (compile, run, macro, or module management).
/// </summary>
/// <remarks>
/// <para>
/// Instead of collapsing every failure into a single string such as
/// <c>"Error {n}: {message} (module M, procedure P, line x)"</c>, which an agent would have to
/// regex to learn anything, this type carries each piece as a typed property, including
/// <c>ExcelUsable</c> - whether the Excel instance itself survived.
/// </para>
/// <para>
/// The wire serialization is deliberately <i>not</i> defined here: consumers project the
/// property set this type carries (<c>Kind</c>/<c>Message</c>/<c>ErrorNumber</c>/
/// <c>Module</c>/<c>Procedure</c>/<c>Line</c>/<c>SourceLine</c>/<c>Stack</c>/<c>Dialog</c>/<c>ExcelUsable</c>/<c>Hint</c>)
/// into their own error envelope instead of recovering it from <c>Message</c>'s free text.
/// </para>
/// </remarks>
public sealed record VbaFailure
{
    /// <summary>
    /// Stack has no initializer and is not required, so without this constructor a failure built
    /// without naming Stack would carry null where its doc promises an empty list for compile
    /// failures and calls with nothing to inspect. Object initializers run after the constructor,
    /// so a caller's own Stack still replaces the empty array. Because this constructor does not
    /// claim to set required members, every caller must still supply Kind and Message.
    /// </summary>
    public VbaFailure() => Stack = Array.Empty<string>();

    /// <summary>What kind of failure this is.</summary>
    public required VbaFailureKind Kind { get; init; }

    /// <summary>The VBA error's own description (<c>Err.Description</c>) or, if none was captured, a generic fallback.</summary>
    public required string Message { get; init; }

    /// <summary>The raw VBA error number (<c>Err.Number</c>), or <c>null</c> if this failure is not VBA-engine-reported at all.</summary>
    public int? ErrorNumber { get; init; }

    /// <summary>The component containing the failing code, if known.</summary>
    public string? Module { get; init; }

    /// <summary>The enclosing procedure, if known.</summary>
    public string? Procedure { get; init; }

    /// <summary>The first erroring line, 1-based, if known.</summary>
    public int? Line { get; init; }

    /// <summary>The first erroring column, 1-based, if known.</summary>
    public int? Column { get; init; }

    /// <summary>The text of the line at <see cref="Line"/>, if it could be read.</summary>
    public string? SourceLine { get; init; }

    /// <summary>
    /// Procedures that were on the VBE call stack when the error hit, outermost-first. Empty when
    /// this failure did not come through the run path (e.g. a compile failure), or where nothing
    /// was exposed to inspect.
    /// </summary>
    public IReadOnlyList<string> Stack { get; init; }

    /// <summary>
    /// A modal dialog that was observed during the failing operation, if any.
    /// </summary>
    public VbaDialogInfo? Dialog { get; init; }

    /// <summary>
    /// Whether the Excel instance is still usable after the failure, so a retry can succeed.
    /// Defaults to <c>true</c>.
    /// </summary>
    public bool ExcelUsable { get; init; } = true;

    /// <summary>A short actionable suggestion for the agent, where one exists.</summary>
    public string? Hint { get; init; }
}
