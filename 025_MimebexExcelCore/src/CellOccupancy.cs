using System;
using System.Collections.Generic;

namespace Mimebex.Excel.Core;

/// <summary>
/// Pre-insert validation for a blueprint fragment that writes cells: a blueprint that writes a
/// formula over existing content would silently destroy it.
/// </summary>
public static class CellOccupancy
{
    /// <summary>
    /// Every occupied proposed cell becomes one error. An empty proposal is vacuously clear.
    /// </summary>
    public static ValidationResult Evaluate(IReadOnlyList<ProposedCell> proposed, Func<int, int, OccupiedCell?> probe)
    {
        // The probe is checked before the empty-proposal shortcut, so a null probe throws even
        // when nothing is proposed.
        ArgumentNullException.ThrowIfNull(probe);
        if (proposed == null || proposed.Count == 0) return ValidationResult.Success;

        var errors = new List<ValidationError>();
        foreach (var cell in proposed)
        {
            // The probe receives offsets, not absolute addresses. It returns the resolved address
            // used in the error.
            var occupied = probe(cell.RowOffset, cell.ColumnOffset);
            if (occupied != null)
                errors.Add(ValidationError.CellConflict(occupied.Address, occupied.CurrentValue, cell.Value));
        }

        return errors.Count == 0 ? ValidationResult.Success : ValidationResult.WithErrors(errors);
    }
}
