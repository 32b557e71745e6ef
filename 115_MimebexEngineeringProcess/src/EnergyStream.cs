using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Process;

/// <summary>An energy flow — heat or work — and its one magnitude.</summary>
/// <remarks>
/// Held in SI: the magnitude is extracted in watts from a <see cref="Quantity"/>, and
/// <see cref="Power"/> hands W back out for downstream physics.
/// </remarks>
public sealed record EnergyStream
{
    private EnergyStream(EnergyKind kind, double power)
    {
        // Rejects casts outside the enum, such as (EnergyKind)2.
        if (!Enum.IsDefined(kind))
            throw new ArgumentOutOfRangeException(nameof(kind), kind, "Heat or work.");
        // NaN and infinities fail IsFinite. A negative zero passes, since -0.0 < 0 is false.
        if (!double.IsFinite(power) || power < 0d)
            throw new ArgumentOutOfRangeException(nameof(power), power,
                "An energy stream carries a non-negative magnitude, [W].");

        Kind = kind;
        Power = power;
    }

    public EnergyKind Kind { get; }

    /// <summary>The non-negative magnitude, [W].</summary>
    public double Power { get; }

    /// <summary>Heat at <paramref name="duty"/>, [W] magnitude.</summary>
    public static EnergyStream Heat(Quantity duty)
        => new(EnergyKind.Heat, Magnitude(duty, nameof(duty)));

    /// <summary>Shaft work at <paramref name="shaftPower"/>, [W] magnitude.</summary>
    public static EnergyStream Work(Quantity shaftPower)
        => new(EnergyKind.Work, Magnitude(shaftPower, nameof(shaftPower)));

    /// <summary>Builds a stream from a kind and signed watts.</summary>
    /// <remarks>
    /// The magnitude is the unsigned |Q̇|; |x| also drops the sign of a negative zero.
    /// </remarks>
    internal static EnergyStream OfMagnitude(EnergyKind kind, double signed)
        => kind == EnergyKind.Heat
            ? Heat(Quantity.Watt(Math.Abs(signed)))
            : Work(Quantity.Watt(Math.Abs(signed)));

    /// <summary>
    /// Repeats the constructor's check so the exception names the caller's parameter, duty or
    /// shaftPower, rather than power.
    /// </summary>
    private static double Magnitude(Quantity quantity, string name)
    {
        // The stream keeps only watts; the source unit of the Quantity is not retained.
        var magnitude = Si.Watt(quantity);
        if (!double.IsFinite(magnitude) || magnitude < 0d)
            throw new ArgumentOutOfRangeException(name, magnitude,
                "An energy stream carries a non-negative magnitude, [W].");

        return magnitude;
    }
}
