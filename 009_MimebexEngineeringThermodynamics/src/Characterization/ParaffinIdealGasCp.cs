using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Characterization;

/// <summary>
/// Ideal-gas heat capacity for characterized pseudo-components: a component without polynomial
/// coefficients of its own is given a set anchored on the normal paraffins nearest its molar mass.
/// </summary>
public static class ParaffinIdealGasCp
{
    /// <summary>
    /// The component with coefficients linearly interpolated on molar mass between the two normal
    /// paraffins bracketing it; below n-hexane or above n-eicosane the first or last pair is extended.
    /// The temperature limits are cleared. Components that already carry coefficients come back untouched.
    /// </summary>
    public static Component Apply(Component component)
    {
        if (component.HasCpCoefficients)
            return component;

        // The negated comparison also rejects NaN.
        if (!(component.Mw > 0.0) || !double.IsFinite(component.Mw))
        {
            throw new ArgumentOutOfRangeException(nameof(component), component.Mw,
                $"{component.Name} needs a positive molar mass for its ideal-gas Cp.");
        }

        // The search stops at the last index. A component above n-eicosane therefore blends the
        // C19–C20 pair with a weight above 1, and one below n-hexane uses C6–C7 with a negative
        // weight.
        int upper = 1;
        while (upper < Paraffins.Length - 1 && Paraffins[upper].Mw < component.Mw)
            upper++;

        Component lower = Paraffins[upper - 1];
        Component above = Paraffins[upper];
        // The weight is 0 at the lower paraffin and 1 at the upper. It is 0.5 for a molar mass
        // halfway between them.
        double weight = (component.Mw - lower.Mw) / (above.Mw - lower.Mw);

        double Blend(double a, double b) => (1.0 - weight) * a + weight * b;

        // The paraffins must carry all five coefficients, or the Value reads throw. The limits are
        // cleared because the blended polynomial has no validated temperature range.
        return component with
        {
            CpA = Blend(lower.CpA!.Value, above.CpA!.Value),
            CpB = Blend(lower.CpB!.Value, above.CpB!.Value),
            CpC = Blend(lower.CpC!.Value, above.CpC!.Value),
            CpD = Blend(lower.CpD!.Value, above.CpD!.Value),
            CpE = Blend(lower.CpE!.Value, above.CpE!.Value),
            CpTmin = null,
            CpTmax = null
        };
    }

    // Normal paraffins C6 through C20, ascending by molar mass.
    private static readonly Component[] Paraffins = ComponentDatabase.Get("n-hexane", "n-heptane", "n-octane",
        "n-nonane", "n-decane", "n-undecane", "n-dodecane", "n-tridecane", "n-tetradecane", "n-pentadecane",
        "n-hexadecane", "n-heptadecane", "n-octadecane", "n-nonadecane", "n-eicosane");
}
