/*
 * Reports a salt name outside the qualified set, keeping that name and stating that sodium
 * chloride alone is covered.
 */
using System;

namespace Mimebex.Engineering.Thermodynamics.Electrolyte;

public sealed class UnsupportedSaltException(string saltName)
    : InvalidOperationException(
        "'" + saltName + "' is not a qualified brine salt. The brine model covers sodium chloride only.")
{
    public string SaltName { get; } = saltName;
}
