namespace Mimebex.Engineering.PVT.Quality;

/// <summary>
/// The result of the Coats consistency check on one tabulated pressure interval
/// <c>[PressureFrom, PressureTo]</c>: all five identities (<see cref="CoatsChecks"/>) evaluated at
/// both node values with the difference-quotient derivatives over the same span, combined so that
/// a check passes only when it holds at both ends. <see cref="CoatsPvtConsistency.CheckSaturatedTable(IReadOnlyList{double}, IReadOnlyList{double}, IReadOnlyList{double}, IReadOnlyList{double}, IReadOnlyList{double})"/>
/// returns one of these per interval.
/// </summary>
public readonly record struct CoatsIntervalCheck(
    double PressureFrom,
    double PressureTo,
    CoatsChecks Checks);
