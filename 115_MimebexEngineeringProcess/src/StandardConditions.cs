using System;

namespace Mimebex.Engineering.Process;

/// <summary>
/// Reference state for standard volumetric conditions.
/// </summary>
/// <remarks>
/// <para>
/// Gas and stock-tank volumetric flows in this library are quoted at these conditions
/// unless a specific standard is supplied. <see cref="Default"/> is 15 °C and 1.01325 bar.
/// <see cref="Oilfield"/> is 60 °F and 1 atm, the conventional basis for quoting stock tank
/// oil. The two differ in temperature by about 0.56 K, so a flow quoted at one basis cannot
/// be compared against a limit expressed at the other.
/// </para>
/// <para>
/// Conditions may be given in any unit a <see cref="Quantity"/> accepts, and are held in
/// kelvin and pascals.
/// </para>
/// </remarks>
public sealed record StandardConditions
{
    /// <summary>
    /// The reference conditions of 15 °C and 1.01325 bar.
    /// </summary>
    public static StandardConditions Default { get; } =
        new(Quantity.Celsius(15.0), Quantity.Bar(1.01325));

    /// <summary>
    /// The conventional oilfield basis of 60 °F and 1 atm.
    /// </summary>
    public static StandardConditions Oilfield { get; } =
        new(Quantity.Fahrenheit(60.0), Quantity.Psi(14.696));

    /// <summary>
    /// Creates reference conditions.
    /// </summary>
    /// <param name="temperature">The reference temperature.</param>
    /// <param name="pressure">The reference pressure.</param>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="temperature"/> or <paramref name="pressure"/> is not positive.
    /// </exception>
    public StandardConditions(Quantity temperature, Quantity pressure)
    {
        // The checks below run on the converted kelvin and pascal values, so a temperature given
        // in Celsius or Fahrenheit is judged by its kelvin value, not by the sign it was given
        // with.
        var kelvin = Si.Kelvin(temperature);
        var pascal = Si.Pascal(pressure);

        // A standard state below absolute zero or at zero pressure makes no standard
        // volume. Reject it where it is given rather than through the arithmetic it
        // would otherwise produce.
        if (!(kelvin > 0.0))
        {
            throw new ArgumentOutOfRangeException(
                nameof(temperature),
                kelvin,
                "Standard temperature must be finite and positive, [K].");
        }

        // The negated comparison also rejects NaN, because every comparison with NaN is false.
        // Zero and negative pressures fail the same test.
        if (!(pascal > 0.0))
        {
            throw new ArgumentOutOfRangeException(
                nameof(pressure),
                pascal,
                "Standard pressure must be finite and positive, [Pa].");
        }

        // Both values are assigned only after both checks pass, so an instance always holds a
        // positive kelvin temperature and a positive pascal pressure.
        Temperature = kelvin;
        Pressure = pascal;
    }

    /// <summary>
    /// Gets the reference temperature, in kelvin.
    /// </summary>
    public double Temperature { get; }

    /// <summary>
    /// Gets the reference pressure, in pascals.
    /// </summary>
    public double Pressure { get; }
}
