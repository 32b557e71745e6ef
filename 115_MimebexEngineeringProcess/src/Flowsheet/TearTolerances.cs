using System;

namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// The per-quantity scales a recycle edge measures its error against; the
/// error is the largest scaled difference between one pass and the next.
/// </summary>
public sealed record TearTolerances
{
    /// <summary>The molar-flow scale, in <see cref="UnitsOfMeasure.UnitOfMeasure.MolePerSecond"/>.</summary>
    public double Flow { get; }

    /// <summary>The temperature scale, in kelvin.</summary>
    public double Temperature { get; }

    /// <summary>The pressure scale, in pascal.</summary>
    public double Pressure { get; }

    /// <summary>The molar-enthalpy scale, in joule per mole.</summary>
    public double Enthalpy { get; }

    /// <summary>The default scales: 1e-6 mol/s, 1e-4 K, 1e-2 Pa and 1e-2 J/mol.</summary>
    public static TearTolerances Default { get; } =
        new(1e-6, 1e-4, 1e-2, 1e-2);

    /// <summary>The fixed scale floors.</summary>
    public const double FlowFloor = 1e-12;
    public const double PressureFloor = 1e-4;
    public const double EnthalpyFloor = 1e-8;

    /// <param name="flow">The molar-flow scale, mol/s.</param>
    /// <param name="temperature">The temperature scale, K.</param>
    /// <param name="pressure">The pressure scale, Pa.</param>
    public TearTolerances(double flow, double temperature, double pressure)
        : this(flow, temperature, pressure, 1e-2)
    {
    }

    /// <param name="flow">The molar-flow scale, mol/s.</param>
    /// <param name="temperature">The temperature scale, K.</param>
    /// <param name="pressure">The pressure scale, Pa.</param>
    /// <param name="enthalpy">The molar-enthalpy scale, J/mol.</param>
    public TearTolerances(
        double flow, double temperature, double pressure, double enthalpy)
    {
        // Writing the test as !(x > 0) makes NaN fail too, since every comparison with NaN is
        // false; IsFinite rejects infinities. Any bad argument is reported under the flow
        // parameter's name.
        if (!(flow > 0) || !(temperature > 0) || !(pressure > 0)
            || !(enthalpy > 0)
            || !double.IsFinite(flow) || !double.IsFinite(temperature)
            || !double.IsFinite(pressure) || !double.IsFinite(enthalpy))
        {
            throw new ArgumentOutOfRangeException(
                nameof(flow), "Tear tolerances must be finite and positive.");
        }

        // With the defaults, a 3e-6 mol/s flow change scales to 3 and a 5e-5 K temperature change
        // scales to 0.5, so the edge's error is 3.
        Flow = flow;
        Temperature = temperature;
        Pressure = pressure;
        Enthalpy = enthalpy;
    }

}
