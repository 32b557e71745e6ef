using System;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// Thrown when one of a column's strategies fails to meet its specifications, so the caller can
/// tell which of the three reasons applies without parsing a message.
/// </summary>
public sealed class ColumnSolveException : Exception
{
    public ColumnSolveException(string unitName, ColumnNotConvergedReason reason, string message, Exception inner = null)
        : base(message, inner)
    {
        // Empty and whitespace-only names are rejected, so UnitName always holds visible text.
        if (string.IsNullOrWhiteSpace(unitName))
        {
            throw new ArgumentException("A column failure needs the unit's name.", nameof(unitName));
        }

        // Rejects reason values cast from integers outside the enumeration.
        if (!Enum.IsDefined(reason))
        {
            throw new ArgumentOutOfRangeException(nameof(reason), reason, "MaxIterations, Stalled or SpecInfeasible.");
        }

        UnitName = unitName;
        Reason = reason;
    }

    /// <summary>
    /// The unit that failed, as the caller named it.
    /// </summary>
    public string UnitName
    {
        get;
    }

    /// <summary>
    /// Why it failed.
    /// </summary>
    public ColumnNotConvergedReason Reason
    {
        get;
    }
}
