/*
 * Reports a brine outside its qualified range, storing the reason and the qualified range
 * separately and joining both into the message.
 */
using System;

namespace Mimebex.Engineering.Thermodynamics.Electrolyte;

public sealed class UnsupportedSalinityRangeException(string reason, string qualifiedRange)
    : InvalidOperationException($"The brine is outside its qualified range: {reason}. " +
        $"The qualified range is {qualifiedRange}.")
{
    public string Reason { get; } = reason;

    public string QualifiedRange { get; } = qualifiedRange;
}
