/*
 * Supplies one unchanging VFP fluid state. The constructor checks the surface tension and packs
 * all eight inputs into a single state, which every pressure query then returns.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Providers;

/// <summary>A fixed fluid state independent of pressure and temperature.</summary>
public class DirectFluidProvider : IVfpFluidProvider
{
    private readonly VfpFluidState _state;

    public DirectFluidProvider(
        Density gasDensity, Viscosity gasViscosity,
        Density liquidDensity, Viscosity liquidViscosity,
        InterfacialTension surfaceTension,
        VolumeFactor oilFVF, VolumeFactor gasFVF, SolutionRelation solutionGOR)
    {
        InterfacialTensionBounds.Any.Validate(surfaceTension, nameof(surfaceTension));
        _state = new VfpFluidState(
            gasDensity, gasViscosity, liquidDensity, liquidViscosity,
            surfaceTension, oilFVF, gasFVF, solutionGOR);
    }

    /// <summary>
    /// The pressure is ignored, and each call returns the instance built in the constructor, so
    /// properties never vary with depth.
    /// </summary>
    public VfpFluidState GetState(Pressure p) => _state;
}
