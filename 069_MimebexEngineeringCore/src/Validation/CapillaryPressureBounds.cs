/*
 * Holds fixed ScalarBounds for capillary-pressure inputs, each pairing a hard [Min, Max] range
 * with a narrower typical band. ScalarBounds.Validate throws outside the hard range, and
 * ScalarBounds.Check returns a warning for values inside it but outside the typical band. None
 * sets a parent, so each bound is checked on its own.
 */
namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Typical bounds for capillary pressure parameters, expressed in English
/// field units (psi, md, dyne/cm, dimensionless). Values outside the
/// absolute limits are reported as hard errors; values outside the
/// "Typical" bounds are reported as warnings.
/// </summary>
public static class CapillaryPressureBounds
{
    /// <summary>
    /// Used as an exclusive limit. Checks test value &lt; Min, so Min = 1e-15 rejects exactly 0 and
    /// accepts any larger positive value.
    /// </summary>
    private const double Epsilon = 1e-15;

    public static readonly ScalarBounds EntryPressure = new(
        "Entry Pressure",
        Unit: "psi",
        Min: Epsilon,
        Max: 10000.0,
        OperationalMin: 0.1,
        OperationalMax: 100.0);

    public static readonly ScalarBounds Lambda = new(
        "Pore Size Distribution Index",
        Unit: "dimensionless",
        Min: 0.2,
        Max: 20.0,
        OperationalMin: 0.5,
        OperationalMax: 6.0);

    /// <summary>
    /// OperationalMin equals Min here. Values below 0.001 are hard errors, and only values above
    /// 1.0 produce a typical-band warning.
    /// </summary>
    public static readonly ScalarBounds VgAlpha = new(
        "Van Genuchten Alpha",
        Unit: "1/psi",
        Min: 0.001,
        Max: 10.0,
        OperationalMin: 0.001,
        OperationalMax: 1.0);

    /// <summary>
    /// Min = 1 + Epsilon still lies just above 1.0 in double precision, so n = 1 fails Validate.
    /// </summary>
    public static readonly ScalarBounds VgN = new(
        "Van Genuchten n",
        Unit: "dimensionless",
        Min: 1.0 + Epsilon,
        Max: 20.0,
        OperationalMin: 1.5,
        OperationalMax: 4.5);

    /// <summary>
    /// Max = 1 - Epsilon lies just below 1.0, so m = 1 is a hard error.
    /// </summary>
    public static readonly ScalarBounds VgM = new(
        "Van Genuchten m",
        Unit: "dimensionless",
        Min: 0.1,
        Max: 1.0 - Epsilon,
        OperationalMin: 0.3,
        OperationalMax: 0.9);

    public static readonly ScalarBounds Permeability = new(
        "Permeability",
        Unit: "md",
        Min: Epsilon,
        Max: 100000.0,
        OperationalMin: 0.1,
        OperationalMax: 10000.0);

    public static readonly ScalarBounds InterfacialTension = new(
        "Interfacial Tension",
        Unit: "dyne/cm",
        Min: 0.001,
        Max: 100.0,
        OperationalMin: 2.0,
        OperationalMax: 70.0);

    /// <summary>
    /// Every cosine in [-1, 1] passes Validate. Check warns for negative values, for example -0.5,
    /// because they fall below the typical 0.
    /// </summary>
    public static readonly ScalarBounds CosTheta = new(
        "Contact Angle Cosine",
        Unit: "dimensionless",
        Min: -1.0,
        Max: 1.0,
        OperationalMin: 0.0,
        OperationalMax: 1.0);
}
