namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents salinity concentration of brine.
/// The base measurement is expressed as weight percent (0 to 100).
/// </summary>
public class Salinity : DimensionlessBase
{
    /// <summary>
    /// The default density of brine used for grams NaCl per liter conversions (1.0 g/cm³).
    /// </summary>
    public const double DefaultBrineDensity = 1.0;

    /// <summary>
    /// The salinity as a percent by weight (0 to 100).
    /// This is the native measurement for brine salinity.
    /// </summary>
    public double Percent => Value;

    /// <summary>
    /// The salinity expressed as grams NaCl per liter (g/L) using the default brine density (1.0 g/cm³).
    /// </summary>
    public double GNaClPerL => ToGNaClPerL();

    /// <summary>
    /// Converts the salinity to grams NaCl per liter (g/L) using a custom brine density.
    /// </summary>
    /// <param name="density">The density of the brine in g/cm³. Defaults to <see cref="DefaultBrineDensity"/> (1.0).</param>
    /// <returns>The salinity in grams NaCl per liter.</returns>
    public double ToGNaClPerL(double density = DefaultBrineDensity) =>
        Value * density * 10.0;

    /// <summary>
    /// Initializes a new instance of the <see cref="Salinity"/> class.
    /// This constructor is private and can only be called from static factory methods.
    /// </summary>
    /// <param name="value">The salinity percentage (0 to 100).</param>
    private Salinity(double value) : base(value)
    {
    }

    /// <summary>
    /// Creates a new <see cref="Salinity"/> instance from a percent weight percentage.
    /// </summary>
    /// <param name="value">The salinity percentage (0 to 100).</param>
    /// <returns>A new <see cref="Salinity"/> instance.</returns>
    public static Salinity FromPercent(double value) => new(value);

    /// <summary>
    /// Creates a new <see cref="Salinity"/> instance from grams per liter using the default brine density (1.0 g/cm³).
    /// </summary>
    /// <param name="value">The salinity in grams NaCl per liter.</param>
    /// <returns>A new <see cref="Salinity"/> instance.</returns>
        public static Salinity FromGNaClPerL(double value) =>
            FromGNaClPerL(value, DefaultBrineDensity);

        /// <summary>
        /// Creates a new <see cref="Salinity"/> instance from grams per liter using a custom density.
        /// </summary>
        /// <param name="value">The salinity in grams NaCl per liter.</param>
        /// <param name="density">The density of the brine in g/cm³.</param>
        /// <returns>A new <see cref="Salinity"/> instance.</returns>
        public static Salinity FromGNaClPerL(double value, double density) =>
        FromPercent(value / (density * 10.0));
}
