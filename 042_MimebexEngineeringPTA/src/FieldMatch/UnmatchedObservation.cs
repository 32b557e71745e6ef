namespace Mimebex.Engineering.PTA.FieldMatch;

/// <summary>One measured observation of a property, at a time the model produced no value for it.</summary>
/// <param name="Series">The enrolled name of the series the measurement came from.</param>
/// <param name="Property">The property probed for it.</param>
/// <param name="TimeHours">The time in hours from the start of the test — the matching key, as for <see cref="Residual"/>.</param>
/// <param name="Measured">The value the field recorded, in the record's own unit.</param>
/// <param name="Reason">Why no value could be paired with it.</param>
public readonly record struct UnmatchedObservation(
    string Series,
    string Property,
    double TimeHours,
    double Measured,
    string Reason);
