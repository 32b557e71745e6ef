using System;

namespace Mimebex.Eclipse.Common;

/// <summary>
/// Fixed display labels for quantities, per unit system.
/// </summary>
public static class EclipseUnits
{
    /// <summary>
    /// INTEHEAD keyword position (0-based) of the unit code word: 1 METRIC, 2 FIELD,
    /// 3 LAB, 4 PVT-M. Surfaces read this instead of hard-coding the number.
    /// </summary>
    public const int InteheadUnitWordIndex = 2;

    /// <summary>
    /// The system named by <see cref="InteheadUnitWordIndex"/>'s code word: 1 METRIC,
    /// 2 FIELD, 3 LAB, 4 PVT-M; anything else maps to <see cref="EclipseUnitSystem.Unknown"/>.
    /// </summary>
    public static EclipseUnitSystem FromInteheadWord(int word) => word switch
    {
        1 => EclipseUnitSystem.Metric,
        2 => EclipseUnitSystem.Field,
        3 => EclipseUnitSystem.Lab,
        4 => EclipseUnitSystem.PvtM,
        _ => EclipseUnitSystem.Unknown,
    };

    /// <summary>
    /// Display label for <paramref name="quantity"/> in <paramref name="system"/>;
    /// empty for <see cref="EclipseQuantity.None"/> or when the system is
    /// <see cref="EclipseUnitSystem.Unknown"/>.
    /// </summary>
    public static string Label(EclipseQuantity quantity, EclipseUnitSystem system)
    {
        // None is checked before the system, so it stays empty in every system.
        if (quantity == EclipseQuantity.None)
        {
            return string.Empty;
        }

        // Fraction and Permeability return their labels whatever the system, including Unknown.
        if (quantity == EclipseQuantity.Fraction)
        {
            return "fraction";
        }

        if (quantity == EclipseQuantity.Permeability)
        {
            // mD in every unit system.
            return "mD";
        }

        // Unknown and any undeclared enum value yield an empty label.
        return system switch
        {
            EclipseUnitSystem.Metric => Metric(quantity),
            EclipseUnitSystem.Field => Field(quantity),
            EclipseUnitSystem.Lab => Lab(quantity),
            EclipseUnitSystem.PvtM => PvtM(quantity),
            _ => string.Empty,
        };
    }

    /// <summary>
    /// Quantities without an arm here, and so also in PvtM, get an empty label.
    /// </summary>
    private static string Metric(EclipseQuantity quantity) => quantity switch
    {
        EclipseQuantity.Length => "m",
        EclipseQuantity.Pressure => "barsa",
        EclipseQuantity.ReservoirVolume => "rm³",
        EclipseQuantity.SurfaceVolumeOil => "sm³",
        EclipseQuantity.SurfaceVolumeGas => "sm³",
        EclipseQuantity.SurfaceVolumeWater => "sm³",
        EclipseQuantity.Temperature => "°C",
        EclipseQuantity.Time => "days",
        _ => string.Empty,
    };

    /// <summary>
    /// Gas surface volume is in Mscf, while oil and water use stb.
    /// </summary>
    private static string Field(EclipseQuantity quantity) => quantity switch
    {
        EclipseQuantity.Length => "ft",
        EclipseQuantity.Pressure => "psia",
        EclipseQuantity.ReservoirVolume => "rb",
        EclipseQuantity.SurfaceVolumeOil => "stb",
        EclipseQuantity.SurfaceVolumeGas => "Mscf",
        EclipseQuantity.SurfaceVolumeWater => "stb",
        EclipseQuantity.Temperature => "°F",
        EclipseQuantity.Time => "days",
        _ => string.Empty,
    };

    private static string Lab(EclipseQuantity quantity) => quantity switch
    {
        EclipseQuantity.Length => "cm",
        EclipseQuantity.Pressure => "atma",
        EclipseQuantity.ReservoirVolume => "rcc",
        EclipseQuantity.SurfaceVolumeOil => "scc",
        EclipseQuantity.SurfaceVolumeGas => "scc",
        EclipseQuantity.SurfaceVolumeWater => "scc",
        EclipseQuantity.Temperature => "°C",
        EclipseQuantity.Time => "hr",
        _ => string.Empty,
    };

    /// <summary>
    /// Differs from METRIC only in pressure (atma). Every other quantity uses the METRIC label.
    /// </summary>
    private static string PvtM(EclipseQuantity quantity) => quantity switch
    {
        EclipseQuantity.Pressure => "atma",
        _ => Metric(quantity),
    };

    /// <summary>
    /// Stable id for serialized snapshots when a label is needed there.
    /// </summary>
    public static string? Id(EclipseQuantity quantity) => quantity switch
    {
        EclipseQuantity.Fraction => "fraction",
        EclipseQuantity.Length => "length",
        EclipseQuantity.Pressure => "pressure",
        EclipseQuantity.Permeability => "permeability",
        EclipseQuantity.ReservoirVolume => "reservoirVolume",
        EclipseQuantity.SurfaceVolumeOil => "surfaceVolumeOil",
        EclipseQuantity.SurfaceVolumeGas => "surfaceVolumeGas",
        EclipseQuantity.SurfaceVolumeWater => "surfaceVolumeWater",
        EclipseQuantity.Temperature => "temperature",
        EclipseQuantity.Time => "time",
        _ => null,
    };

    /// <summary>
    /// Parses the stable id produced by <see cref="Id"/>.
    /// </summary>
    public static bool TryParseId(string? id, out EclipseQuantity quantity)
    {
        // Set before any return, so a failed parse always leaves None.
        quantity = EclipseQuantity.None;
        if (string.IsNullOrWhiteSpace(id))
        {
            return false;
        }

        // None has no id, since Id returns null for it, so None is never a parse result. The id is
        // trimmed and compared ignoring case, so " Pressure " gives Pressure.
        foreach (var candidate in Enum.GetValues<EclipseQuantity>())
        {
            if (string.Equals(Id(candidate), id!.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                quantity = candidate;
                return true;
            }
        }

        return false;
    }
}
