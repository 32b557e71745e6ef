using System;
using System.Collections.Generic;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// A stage of the converged profile.
/// </summary>
public sealed record ColumnStage
{
    public ColumnStage(
        int number,
        double temperature,
        double pressure,
        double liquidMolarFlow,
        double vaporMolarFlow,
        IReadOnlyList<double> liquidMoleFractions,
        IReadOnlyList<double> vaporMoleFractions)
    {
        // Numbering is one-based, with 1 at the top stage.
        if (number < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(number), number, "A stage number starts at 1.");
        }

        Number = number;
        Temperature = temperature;
        Pressure = pressure;
        LiquidMolarFlow = liquidMolarFlow;
        VaporMolarFlow = vaporMolarFlow;
        // Both lists are copied and each value is checked, so later changes by the caller do not
        // reach the stage. A null list throws.
        LiquidMoleFractions = Copy(liquidMoleFractions, nameof(liquidMoleFractions));
        VaporMoleFractions = Copy(vaporMoleFractions, nameof(vaporMoleFractions));
    }

    /// <summary>
    /// Top stage is 1.
    /// </summary>
    public int Number
    {
        get;
    }

    /// <summary>
    /// Temperature, [K].
    /// </summary>
    public double Temperature
    {
        get;
    }

    /// <summary>
    /// Pressure, [Pa].
    /// </summary>
    public double Pressure
    {
        get;
    }

    /// <summary>
    /// Liquid molar flow.
    /// </summary>
    public double LiquidMolarFlow
    {
        get;
    }

    /// <summary>
    /// Vapour molar flow.
    /// </summary>
    public double VaporMolarFlow
    {
        get;
    }

    /// <summary>
    /// Liquid flash composition.
    /// </summary>
    public IReadOnlyList<double> LiquidMoleFractions
    {
        get;
    }

    /// <summary>
    /// Vapour flash composition.
    /// </summary>
    public IReadOnlyList<double> VaporMoleFractions
    {
        get;
    }

    private static IReadOnlyList<double> Copy(IReadOnlyList<double> values, string name)
    {
        ArgumentNullException.ThrowIfNull(values);
        // An empty list is accepted and gives an empty composition.
        var copy = new double[values.Count];
        for (int i = 0; i < copy.Length; i++)
        {
            double value = values[i];
            // NaN compares false to every relation, so it is tested for explicitly.
            if (!double.IsFinite(value) || value < 0)
            {
                throw new ArgumentOutOfRangeException(name, value, "A mole fraction must be finite and non-negative.");
            }

            copy[i] = value;
        }

        // The wrapper exposes the private array read-only, and nothing else holds a reference to
        // that array.
        return Array.AsReadOnly(copy);
    }
}
