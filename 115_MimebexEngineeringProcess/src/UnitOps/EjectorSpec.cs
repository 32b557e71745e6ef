/*
 * Holds the validated settings an Ejector reads: the mixing pressure in pascals and four
 * efficiencies, each of which must lie in (0, 1]. The constructor takes raw doubles, while Create
 * takes the mixing pressure as a Quantity and supplies default efficiencies.
 */
namespace Mimebex.Engineering.Process.UnitOps;

public sealed record EjectorSpec
{
    /// <remarks>Efficiencies run 0–1; mixing is 1 — the momentum treatment loses nothing there.</remarks>
    public EjectorSpec(double mixingPressure,
        double nozzleEfficiency, double suctionEfficiency,
        double mixingEfficiency, double diffuserEfficiency)
    {
        // The mixing pressure is checked first, so it is the one reported when several arguments
        // are invalid.
        if (mixingPressure <= 0 || !double.IsFinite(mixingPressure))
            throw new ArgumentOutOfRangeException(nameof(mixingPressure), mixingPressure,
                "Mixing pressure must be positive, [Pa].");
        NozzleEfficiency = Efficiency(nozzleEfficiency, nameof(nozzleEfficiency));
        SuctionEfficiency = Efficiency(suctionEfficiency, nameof(suctionEfficiency));
        MixingEfficiency = Efficiency(mixingEfficiency, nameof(mixingEfficiency));
        DiffuserEfficiency = Efficiency(diffuserEfficiency, nameof(diffuserEfficiency));
        MixingPressure = mixingPressure;
    }

    public double MixingPressure { get; }
    public double NozzleEfficiency { get; }
    public double SuctionEfficiency { get; }
    public double MixingEfficiency { get; }
    public double DiffuserEfficiency { get; }

    /// <summary>
    /// By default the mixing efficiency is 1, meaning momentum is fully kept, while the nozzles
    /// lose a tenth and the diffuser a fifth.
    /// </summary>
    public static EjectorSpec Create(
        Quantity mixingPressure,   // [Pressure]
        double nozzleEfficiency = 0.9,
        double suctionEfficiency = 0.9,
        double mixingEfficiency = 1.0,
        double diffuserEfficiency = 0.8)
    {
        // SpecRules turns the Quantity into a positive pressure before the constructor validates
        // it again.
        double p = SpecRules.PositivePressure(mixingPressure, nameof(mixingPressure));
        return new(p, nozzleEfficiency, suctionEfficiency, mixingEfficiency, diffuserEfficiency);
    }

    static double Efficiency(double value, string name)
    {
        // The negated form also rejects NaN and infinite values, and zero is excluded.
        if (value <= 0 || value > 1 || !double.IsFinite(value))
            throw new ArgumentOutOfRangeException(name, value, name + " must be in (0, 1].");
        return value;
    }
}
