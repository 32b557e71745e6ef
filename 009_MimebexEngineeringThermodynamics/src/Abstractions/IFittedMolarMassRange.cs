namespace Mimebex.Engineering.Thermodynamics.Abstractions;

/// <summary>The molar-mass range, in g/mol, over which a correlation was fitted, and its source.</summary>
public interface IFittedMolarMassRange
{
    double FittedMinimumMolarMass { get; }

    double FittedMaximumMolarMass { get; }

    string FittedRangeSource { get; }
}
