namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>What a unit's boundary leaves open: mass in minus mass out, [kg/s], and energy in minus
/// energy out, [W]. Both are zero for a closed balance.</summary>
internal readonly record struct BalanceReport(double Mass, double Energy);

/// <summary>
/// The global mass and energy balance over a unit's boundary.
/// </summary>
internal static class Balance
{
    /// <summary>
    /// Mass: Σ feed mass flows − Σ product mass flows. Energy: Σ F·h over the feeds plus the energy
    /// streams taken in, less Σ F·h over the products and the energy streams given out. For a feed of
    /// 10 mol/s at −1000 J/mol, a 5000 W heat input and a product of 10 mol/s at −500 J/mol, the energy
    /// is −10000 + 5000 + 5000 = 0 W.
    /// </summary>
    internal static BalanceReport Check(
        IReadOnlyList<MaterialStream> feeds,
        IReadOnlyList<MaterialStream> products,
        IReadOnlyList<EnergyStream> energyIn,
        IReadOnlyList<EnergyStream> energyOut)
    {
        double mass = 0.0, energy = 0.0;
        foreach (var feed in feeds)
        {
            mass += feed.MassFlow;
            energy += feed.TotalMolarFlow * feed.Enthalpy;
        }

        foreach (var product in products)
        {
            mass -= product.MassFlow;
            energy -= product.TotalMolarFlow * product.Enthalpy;
        }

        foreach (var stream in energyIn) energy += stream.Power;
        foreach (var stream in energyOut) energy -= stream.Power;

        return new BalanceReport(mass, energy);
    }
}
