using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Abstractions;

/// <summary>A plus-fraction splitting strategy: the plus fraction as single-carbon-number pseudo-components.</summary>
public interface ISplitting
{
    string Name { get; }

    Mixture Split(int maxCarbon);
}
