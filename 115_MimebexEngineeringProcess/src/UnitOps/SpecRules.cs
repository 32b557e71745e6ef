/*
 * Validates unit settings before a unit stores them. Each quantity check converts to SI through
 * Si, tests the range on that number and returns it, so a caller such as ShortcutColumnSpec.Create
 * keeps the SI double. Any failure throws with the setting's name and the rejected SI value.
 */
namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// Checks shared by the unit settings; each names the offending setting and
/// reports its value in SI.
/// </summary>
internal static class SpecRules
{
    internal static double PositivePressure(Quantity pressure, string name)
    {
        var si = Si.Pascal(pressure);
        // Written as a negated comparison so that NaN, for which every comparison is false, is
        // rejected along with zero and negatives.
        if (!(si > 0))
        {
            throw new ArgumentOutOfRangeException(name, si,
                $"{name} must be positive, [Pa].");
        }

        return si;
    }

    internal static double NonNegativeDrop(Quantity drop, string name)
    {
        var si = Si.Pascal(drop);
        // NaN fails here too, while zero passes.
        if (!(si >= 0))
        {
            throw new ArgumentOutOfRangeException(name, si,
                $"{name} must be zero or positive, [Pa].");
        }

        return si;
    }

    internal static double PositiveTemperature(Quantity temperature, string name)
    {
        var si = Si.Kelvin(temperature);
        if (!(si > 0))
        {
            throw new ArgumentOutOfRangeException(name, si,
                $"{name} must be positive, [K].");
        }

        return si;
    }

    internal static double Efficiency(double efficiency, string name)
    {
        // Zero is excluded and one is allowed: 0.75 passes, while 0 and 1.2 throw.
        if (!double.IsFinite(efficiency) || efficiency <= 0 || efficiency > 1)
        {
            throw new ArgumentOutOfRangeException(name, efficiency,
                $"{name} must be in (0, 1].");
        }

        return efficiency;
    }

    internal static double CompressionRatio(double ratio, string name)
    {
        // Exactly 1 throws and 1.0001 passes.
        if (!double.IsFinite(ratio) || ratio <= 1)
        {
            throw new ArgumentOutOfRangeException(name, ratio,
                $"{name} must be greater than 1.");
        }

        return ratio;
    }

    internal static double ExpansionRatio(double ratio, string name)
    {
        // Both ends are excluded: 0 and 1 throw, and 0.5 passes.
        if (!double.IsFinite(ratio) || ratio <= 0 || ratio >= 1)
        {
            throw new ArgumentOutOfRangeException(name, ratio,
                $"{name} must be between 0 and 1.");
        }

        return ratio;
    }

    internal static double Conductance(Quantity conductance, string name)
    {
        var si = Si.WattPerKelvin(conductance);
        if (!(si > 0))
        {
            throw new ArgumentOutOfRangeException(name, si,
                $"{name} must be positive, [W/deltaK].");
        }

        return si;
    }

    internal static double NonZeroPower(Quantity power, string name)
    {
        var si = Si.Watt(power);
        // Either sign passes, and only exactly zero throws.
        if (si == 0)
        {
            throw new ArgumentOutOfRangeException(name, si,
                $"{name} must be non-zero, [W].");
        }

        return si;
    }

    internal static void Defined<TEnum>(TEnum value, string name) where TEnum : struct, Enum
    {
        // Any value that is not declared as a member of the enum throws.
        if (!Enum.IsDefined(value))
        {
            throw new ArgumentOutOfRangeException(name, value,
                $"{name} is not a defined value.");
        }
    }

    /// <summary>
    /// Returns the name as given, untrimmed. A whitespace-only name is rejected just as null is.
    /// </summary>
    internal static string UnitName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("A unit needs a name.", nameof(name));
        }

        return name;
    }
}
