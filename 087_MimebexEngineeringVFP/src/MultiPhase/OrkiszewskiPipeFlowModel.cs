using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Components;
using Mimebex.Engineering.VFP.Friction;
using Mimebex.Engineering.VFP.Holdup;
using Mimebex.Engineering.VFP.Models;
using Mimebex.Engineering.VFP.Traverse;

namespace Mimebex.Engineering.VFP.MultiPhase;

/// <summary>
///     Defaults to oil-continuous: <b>water emulsion</b> <i>W/O</i> inversion.
///     Pass <c>isWaterContinuous: true</c> for water-continuous: oil emulsion <i>O/W</i> inversion.
/// </summary>
public class OrkiszewskiPipeFlowModel : CompositeFlowModel
{
	/// <summary>
	/// Same as passing isWaterContinuous: false. In both constructors, holdup and friction receive
	/// the same flag; keep them matched, or holdup and friction would assume opposite continuous
	/// phases.
	/// </summary>
	public OrkiszewskiPipeFlowModel(
		Pipe pipe,
		IVfpFluidProvider fluid
	) : base
	(
		pipe,
		fluid,
		new OrkiszewskiHoldup(isWaterContinuous: false),
		new GriffithBubbleFrictionGradientCalculator(
			new OrkiszewskiSlugFrictionGradientCalculator(new OrkiszewskiFrictionCalculator(isWaterContinuous: false))),
		new MarchingTraverseCalculator()
	)
	{
	}

	/// <summary>
	///     Pass <c>isWaterContinuous: true</c> for water-continuous: oil emulsion <i>O/W</i> inversion.
	///     Pass <c>isWaterContinuous: false</c> for oil-continuous: water emulsion <i>W/O</i> inversion.
	/// </summary>
	public OrkiszewskiPipeFlowModel(
		Pipe pipe,
		IVfpFluidProvider fluid,
		bool isWaterContinuous
	) : base
	(
		pipe,
		fluid,
		new OrkiszewskiHoldup(isWaterContinuous),
		new GriffithBubbleFrictionGradientCalculator(
			new OrkiszewskiSlugFrictionGradientCalculator(new OrkiszewskiFrictionCalculator(isWaterContinuous))),
		new MarchingTraverseCalculator()
	)
	{
	}
}
