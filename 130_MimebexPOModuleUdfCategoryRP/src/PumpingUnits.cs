using Mimebex.Engineering.AL.RP;
using System;

namespace Mimebex.PO.Module.Udf.Category.RP;

/// <summary>
/// Reads the pumping unit geometry argument shared by the rod pump load functions.
/// </summary>
public static class PumpingUnits
{
    /// <summary>
    /// The <c>geometry</c> argument that selects <see cref="PumpingUnitGeometry.Conventional"/>.
    /// </summary>
    public const string Conventional = "conventional";

    /// <summary>
    /// Converts a <c>geometry</c> argument into a <see cref="PumpingUnitGeometry"/>.
    /// </summary>
    /// <param name="geometry">
    /// The geometry: <c>"conventional"</c>, <c>"air-balanced"</c> or <c>"airbalanced"</c>,
    /// case-insensitive. Hyphen, underscore and spaces are ignored.
    /// </param>
    /// <exception cref="ArgumentException"><paramref name="geometry"/> is not one of those values.</exception>
    public static PumpingUnitGeometry Parse(string geometry)
    {
        // Only null falls back to "conventional". An empty or blank string trims to "" and reaches
        // the throw. Hyphens, spaces and underscores are removed anywhere, so "Air Balanced" and
        // "air_balanced" both match.
        string normalised = (geometry ?? Conventional).Trim().Replace("-", "").Replace(" ", "").Replace("_", "");

        // The comparison ignores case, and the stripping applies here too, so "CON-VENTIONAL" also
        // matches.
        if (normalised.Equals(Conventional, StringComparison.OrdinalIgnoreCase))
            return PumpingUnitGeometry.Conventional;

        if (normalised.Equals("airbalanced", StringComparison.OrdinalIgnoreCase))
            return PumpingUnitGeometry.AirBalanced;

        // The message shows the argument as received, before trimming or stripping.
        throw new ArgumentException("geometry must be \"conventional\" or \"air-balanced\"; got '" + geometry + "'.", nameof(geometry));
    }
}
