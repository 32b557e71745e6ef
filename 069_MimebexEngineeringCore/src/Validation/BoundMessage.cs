using System.Globalization;

namespace Mimebex.Engineering.Core.Validation;

/// <summary>Shared message fragments for bound validation exceptions.</summary>
internal static class BoundMessage
{
    /// <summary>Invariant formatting of an offending value.</summary>
    public static string Format(double value) => value.ToString("G6", CultureInfo.InvariantCulture);

    /// <summary>Human-readable form of a unit token.</summary>
    public static string Unit(string unit) => unit switch
    {
        "dAPI" => "°API",
        "air=1" => "specific gravity (air = 1)",
        "water=1" => "specific gravity (water = 1)",
        _ => unit,
    };

    /// <summary>Message for a value that is NaN or infinite.</summary>
    public static string NonFinite(string name, double value) =>
        $"{name} must be a finite value. Got: {Format(value)}";

    /// <summary>Message for a value outside its bounds.</summary>
    public static string Outside(string name, double min, double max, string unit, double value) =>
        $"{name} must be between {min} and {max} {Unit(unit)}. Got: {Format(value)}";
}
