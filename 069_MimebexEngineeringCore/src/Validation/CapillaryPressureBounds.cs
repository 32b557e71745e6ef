namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Typical bounds for capillary pressure parameters, expressed in English
/// field units (psi, md, dyne/cm, dimensionless). Values outside the
/// absolute limits are reported as hard errors; values outside the
/// "Typical" bounds are reported as warnings.
/// </summary>
public static class CapillaryPressureBounds
{
    private const double Epsilon = 1e-15;

    public static readonly ScalarBounds EntryPressure = new(
        "Entry Pressure",
        unit: "psi",
        min: Epsilon,
        max: 10000.0,
        typicalMin: 0.1,
        typicalMax: 100.0);

    public static readonly ScalarBounds Lambda = new(
        "Pore Size Distribution Index",
        unit: "dimensionless",
        min: 0.2,
        max: 20.0,
        typicalMin: 0.5,
        typicalMax: 6.0);

    public static readonly ScalarBounds VgAlpha = new(
        "Van Genuchten Alpha",
        unit: "1/psi",
        min: 0.001,
        max: 10.0,
        typicalMin: 0.001,
        typicalMax: 1.0);

    public static readonly ScalarBounds VgN = new(
        "Van Genuchten n",
        unit: "dimensionless",
        min: 1.0 + Epsilon,
        max: 20.0,
        typicalMin: 1.5,
        typicalMax: 4.5);

    public static readonly ScalarBounds VgM = new(
        "Van Genuchten m",
        unit: "dimensionless",
        min: 0.1,
        max: 1.0 - Epsilon,
        typicalMin: 0.3,
        typicalMax: 0.9);

    public static readonly ScalarBounds Permeability = new(
        "Permeability",
        unit: "md",
        min: Epsilon,
        max: 100000.0,
        typicalMin: 0.1,
        typicalMax: 10000.0);

    public static readonly ScalarBounds InterfacialTension = new(
        "Interfacial Tension",
        unit: "dyne/cm",
        min: 0.001,
        max: 100.0,
        typicalMin: 2.0,
        typicalMax: 70.0);

    public static readonly ScalarBounds CosTheta = new(
        "Contact Angle Cosine",
        unit: "dimensionless",
        min: -1.0,
        max: 1.0,
        typicalMin: 0.0,
        typicalMax: 1.0);
}
