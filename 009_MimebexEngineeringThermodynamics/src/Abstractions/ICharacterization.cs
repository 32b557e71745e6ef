using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Abstractions;

/// <summary>
/// A petroleum-fraction characterization: the critical properties and acentric factor of a
/// pseudo-component from its molar mass (g/mol) and specific gravity.
/// </summary>
public interface ICharacterization
{
    string Name { get; }

    /// <summary>The normal boiling point, in K.</summary>
    double BoilingPoint(double Mw, double sg);

    Component Characterize(string name, double Mw, double sg);
}
