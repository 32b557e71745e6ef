using System.Text;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Numerics;

namespace Mimebex.Engineering.Thermodynamics.Flash;

/// <summary>
/// Thrown when a specification flash cannot produce a converged answer.
/// </summary>
public sealed class FlashSpecNotConvergedException : ConvergenceException
{
    /// <summary>The specification that failed.</summary>
    public string Spec { get; }

    /// <summary>The fixed state variable value.</summary>
    public double FixedValue { get; }

    /// <summary>The specified target value.</summary>
    public double SpecifiedValue { get; }

    /// <summary>
    /// The ambiguous initial branches, when known. Empty otherwise.
    /// </summary>
    public IReadOnlyList<SaturationBranch> AmbiguousRoots { get; init; } = Array.Empty<SaturationBranch>();

    /// <summary>
    /// Creates an exception for a specification flash that did not converge.
    /// </summary>
    public FlashSpecNotConvergedException(
        string spec,
        double fixedValue,
        double specifiedValue,
        string message)
        : base(message)
    {
        // The raw values are kept so callers can read the failed target without parsing the
        // message; AmbiguousRoots stays empty unless set at construction.
        Spec = spec;
        FixedValue = fixedValue;
        SpecifiedValue = specifiedValue;
    }

    /// <summary>
    /// Raised when the specified property falls outside the range produced in the searched
    /// window, so there is no root to search for.
    /// </summary>
    public static FlashSpecNotConvergedException NoBracket(
        string spec,
        double fixedValue,
        double specifiedValue,
        string propertyName,
        string window)
    {
        StringBuilder message = new();
        message.Append(spec);
        message.Append(" flash did not converge: specified ");
        message.Append(propertyName);
        message.Append(' ');
        // Appending a double uses the current culture's default formatting, so the target's digits
        // and decimal mark in the message depend on the thread culture.
        message.Append(specifiedValue);
        message.Append(" is outside the range the cubic produces in ");
        message.Append(window);
        message.Append(". A last-iterate state is not an answer.");
        // The message already holds the spec and target, so the stored properties and the text
        // describe the same failure.
        return new FlashSpecNotConvergedException(spec, fixedValue, specifiedValue, message.ToString());
    }

    /// <summary>
    /// Raised when the nested <c>PT</c> search ended without meeting its residual tolerance.
    /// </summary>
    public static FlashSpecNotConvergedException SearchFailed(
        string spec,
        double fixedValue,
        double specifiedValue,
        string propertyName,
        double residual)
    {
        StringBuilder message = new();
        message.Append(spec);
        message.Append(" flash did not converge: nested PT search for ");
        message.Append(propertyName);
        message.Append(' ');
        message.Append(specifiedValue);
        message.Append(" ended with residual ");
        // E3 gives scientific notation with three decimals and an exponent of at least three
        // digits, so a residual of 0.00012345 reads "1.235E-004" (the decimal mark follows the
        // current culture).
        message.Append(residual.ToString("E3"));
        message.Append(". A last-iterate state is not an answer.");
        return new FlashSpecNotConvergedException(spec, fixedValue, specifiedValue, message.ToString());
    }
}
