using Mimebex.Engineering.Thermodynamics.Flash;
using static Mimebex.Engineering.Process.UnitOps.SpecRules;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>How a flash drum or three-phase separator is specified.</summary>
/// <remarks>
/// <para>
/// The pressure is given either absolutely (<see cref="VesselPressure"/>) or as a drop from the feed
/// pressure (<see cref="PressureDrop"/>), and the drop form is how process calculations usually state it
/// ("3 psi across the separator").
/// </para>
/// </remarks>
public sealed record SeparatorSpec
{
    /// <summary>
    /// Private so a spec comes only from the factories. Each factory sets exactly one of the vessel
    /// pressure and the drop, and Resolve relies on that when it reads PressureDrop whenever
    /// VesselPressure is null.
    /// </summary>
    private SeparatorSpec(double? vesselPressure, double? pressureDrop, double duty,
        SeparatorPhases phases) =>
        (VesselPressure, PressureDrop, Duty, Phases) = (vesselPressure, pressureDrop, duty, phases);

    /// <summary>The absolute pressure of the vessel, when that is how the drum is specified.</summary>
    public double? VesselPressure { get; }

    /// <summary>The pressure drop across the drum, when that is how the drum is specified.</summary>
    public double? PressureDrop { get; }

    /// <summary>The heat added to the drum, in watts.</summary>
    public double Duty { get; }

    /// <summary>How many liquid phases the drum settles.</summary>
    public SeparatorPhases Phases { get; }

    /// <summary>A drum at a named pressure.</summary>
    /// <param name="pressure">The operating pressure of the vessel.</param>
    /// <param name="phases">Whether the drum separates two or three phases.</param>
    public static SeparatorSpec AtPressure(Quantity pressure, SeparatorPhases phases) =>
        AtPressure(pressure, phases, Quantity.Watt(0));

    /// <inheritdoc cref="AtPressure(Quantity, SeparatorPhases)"/>
    /// <param name="duty">The heat added to the drum. Most settling drums run adiabatically.</param>
    public static SeparatorSpec AtPressure(Quantity pressure, SeparatorPhases phases, Quantity duty)
    {
        Defined(phases, nameof(phases));
        // The drop stays null in this form, so Resolve takes the vessel pressure as given and
        // never reads the feed.
        return new SeparatorSpec(PositivePressure(pressure, nameof(pressure)), null,
            Si.Watt(duty), phases);
    }

    /// <summary>A drum operated a named pressure below its feed.</summary>
    /// <param name="drop">The pressure drop across the drum: the feed pressure less the vessel pressure.</param>
    /// <param name="phases">Whether the drum separates two or three phases.</param>
    public static SeparatorSpec AtPressureDrop(Quantity drop, SeparatorPhases phases) =>
        AtPressureDrop(drop, phases, Quantity.Watt(0));

    /// <inheritdoc cref="AtPressureDrop(Quantity, SeparatorPhases)"/>
    /// <param name="duty">The heat added to the drum. Most settling drums run adiabatically.</param>
    public static SeparatorSpec AtPressureDrop(Quantity drop, SeparatorPhases phases, Quantity duty)
    {
        Defined(phases, nameof(phases));
        // The vessel pressure stays null in this form, so Resolve subtracts this drop from the
        // feed pressure.
        return new SeparatorSpec(null, NonNegativeDrop(drop, nameof(drop)),
            Si.Watt(duty), phases);
    }

    /// <summary>The vessel pressure this spec sets against a boundary feed at <paramref name="minimumInletPressure"/>.</summary>
    /// <remarks>
    /// A drum with a <see cref="PressureDrop"/> reads the feed pressure, which is not known until the feed
    /// is, so the drum resolves at its boundary once the feed is attached and the drum is run.
    /// </remarks>
    /// <exception cref="UnitOperationException">No vessel pressure results, or it is not positive.</exception>
    internal double Resolve(double minimumInletPressure, string unitName)
    {
        // Example: a feed at 500,000 Pa with a 20,684 Pa drop gives 479,316 Pa. A drop at or above
        // the feed pressure gives zero or less, which is rejected below.
        double pressure = VesselPressure ?? (minimumInletPressure - PressureDrop!.Value);
        // Negated so that a NaN pressure is rejected too, not only zero or negative ones.
        if (!(pressure > 0))
        {
            throw new UnitOperationException(unitName, "feed",
                $"{unitName} vessel pressure is {pressure:G6} Pa. A separator pressure must be positive.");
        }
        return pressure;
    }
}
