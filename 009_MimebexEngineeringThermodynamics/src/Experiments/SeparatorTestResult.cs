namespace Mimebex.Engineering.Thermodynamics.Experiments;

public readonly record struct SeparatorTestResult(
    SeparatorStageResult[] Stages,
    double TotalGOR,
    double Bo,
    double StockTankOilMw)
{
    // Moles of stock-tank oil per mole of feed.
    public double StockTankOilMoles
    {
        get
        {
            if (Stages == null || Stages.Length == 0)
                return 0.0;
            // The product of (1 − GOR) over the stages reproduces the oil moles carried through
            // Calculate, e.g. 0.6 · 0.9 = 0.54.
            double n = 1.0;
            foreach (var stage in Stages)
                n *= (1.0 - stage.GOR);
            return n;
        }
    }

    // Stock-tank oil volume per mole of feed, from the last stage's liquid molar volume.
    public double StockTankOilVolume
    {
        get
        {
            if (Stages == null || Stages.Length == 0)
                return 0.0;
            double n = StockTankOilMoles;
            // Uses the liquid molar volume at the last stage's own T and P, not at standard
            // reference conditions.
            return n * Stages[Stages.Length - 1].Equilibrium.Liquid.MolarVolume;
        }
    }
}
