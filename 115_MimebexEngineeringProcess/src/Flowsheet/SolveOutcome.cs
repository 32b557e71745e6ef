/*
 * Solve status with optional non-convergence reason, failed unit and exception.
 */
namespace Mimebex.Engineering.Process.Flowsheet;

using System;

internal readonly record struct SolveOutcome(
    SolveStatus Status,
    NotConvergedReason? Reason,
    string? FailedUnit = null,
    Exception? Failure = null);
