using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Friction;
using Mimebex.Engineering.VFP.Holdup;
using Mimebex.Engineering.VFP.Models;
using Mimebex.Engineering.VFP.MultiPhase;
using Mimebex.Engineering.VFP.Traverse;

namespace Mimebex.Engineering.VFP.Builders;

/// <summary>
/// Builder for creating custom multi-phase flow models.
/// </summary>
/// <remarks>
/// Provides a fluent interface for composing flow models from interchangeable components,
/// allowing for custom correlation combinations.
/// </remarks>
public class FlowModelBuilder
{
    /// <summary>
    /// All components start null, and Build rejects any that are still unset, so every one must be
    /// supplied before building.
    /// </summary>
    private Pipe? _pipe;
    private IVfpFluidProvider? _fluid;
    private ILiquidHoldupCalculator? _holdupCalculator;
    /// <summary>
    /// Both friction setters write this field, so whichever was called last decides the friction
    /// term.
    /// </summary>
    private IFrictionGradientCalculator? _frictionGradientCalculator;
    private IPressureTraverseCalculator? _traverseCalculator;

    /// <summary>
    /// Sets the pipe geometry.
    /// </summary>
    /// <param name="pipe">The pipe geometry.</param>
    /// <returns>This builder for chaining.</returns>
    public FlowModelBuilder WithPipe(Pipe pipe)
    {
        // Null is rejected here rather than at Build, so the exception names the offending
        // argument.
        _pipe = pipe ?? throw new ArgumentNullException(nameof(pipe));
        return this;
    }

    /// <summary>
    /// Sets the fluid provider.
    /// </summary>
    /// <param name="fluid">The fluid provider.</param>
    /// <returns>This builder for chaining.</returns>
    public FlowModelBuilder WithFluid(IVfpFluidProvider fluid)
    {
        _fluid = fluid ?? throw new ArgumentNullException(nameof(fluid));
        return this;
    }

    /// <summary>
    /// Sets the holdup calculator.
    /// </summary>
    /// <param name="holdupCalculator">The holdup calculator.</param>
    /// <returns>This builder for chaining.</returns>
    public FlowModelBuilder WithHoldupCalculator(ILiquidHoldupCalculator holdupCalculator)
    {
        _holdupCalculator = holdupCalculator ?? throw new ArgumentNullException(nameof(holdupCalculator));
        return this;
    }

    /// <summary>
    /// Sets the friction calculator.
    /// </summary>
    /// <param name="frictionCalculator">The friction calculator.</param>
    /// <returns>This builder for chaining.</returns>
    public FlowModelBuilder WithFrictionCalculator(IFrictionFactorCalculator frictionCalculator)
    {
        // The null check runs before wrapping, so a rejected call leaves any earlier friction
        // setting in place.
        ArgumentNullException.ThrowIfNull(frictionCalculator);
        // The friction factor reaches the model only through the Fanning gradient wrapper, and
        // this replaces any gradient calculator set earlier.
        _frictionGradientCalculator = new FanningFrictionGradientCalculator(frictionCalculator);
        return this;
    }

    /// <summary>
    /// Sets the friction gradient calculator directly.
    /// </summary>
    /// <param name="frictionGradientCalculator">The friction gradient calculator.</param>
    /// <returns>This builder for chaining.</returns>
    public FlowModelBuilder WithFrictionGradientCalculator(IFrictionGradientCalculator frictionGradientCalculator)
    {
        // A gradient calculator set here is used as given, with no Fanning wrapper, and it
        // overrides an earlier WithFrictionCalculator call.
        _frictionGradientCalculator = frictionGradientCalculator
            ?? throw new ArgumentNullException(nameof(frictionGradientCalculator));
        return this;
    }

    /// <summary>
    /// Sets the traverse calculator.
    /// </summary>
    /// <param name="traverseCalculator">The traverse calculator.</param>
    /// <returns>This builder for chaining.</returns>
    public FlowModelBuilder WithTraverseCalculator(IPressureTraverseCalculator traverseCalculator)
    {
        _traverseCalculator = traverseCalculator ?? throw new ArgumentNullException(nameof(traverseCalculator));
        return this;
    }

    /// <summary>
    /// Builds the composite multi-phase flow model.
    /// </summary>
    /// <returns>The constructed flow model.</returns>
    /// <exception cref="InvalidOperationException">
    /// Thrown when required components are not set.
    /// </exception>
    public IMultiPhaseFlowModel Build()
    {
        // Checks run in field order and stop at the first gap, so a builder missing several
        // components reports only one per call.
        if (_pipe == null)
            throw new InvalidOperationException("Pipe must be set. Call WithPipe() before Build().");
        if (_fluid == null)
            throw new InvalidOperationException("Fluid must be set. Call WithFluid() before Build().");
        if (_holdupCalculator == null)
            throw new InvalidOperationException("Holdup calculator must be set. Call WithHoldupCalculator() before Build().");
        if (_frictionGradientCalculator == null)
            throw new InvalidOperationException("Friction calculator must be set. Call WithFrictionCalculator() or WithFrictionGradientCalculator() before Build().");
        if (_traverseCalculator == null)
            throw new InvalidOperationException("Traverse calculator must be set. Call WithTraverseCalculator() before Build().");

        // Builder state is not cleared, so a later Build call passes these same component
        // instances into another model.
        return new CompositeFlowModel(
            _pipe,
            _fluid,
            _holdupCalculator,
            _frictionGradientCalculator,
            _traverseCalculator);
    }

    /// <summary>
    /// Creates a flow model using Beggs and Brill correlations.
    /// </summary>
    /// <param name="pipe">The pipe geometry.</param>
    /// <param name="fluid">The fluid provider.</param>
    /// <returns>A Beggs and Brill flow model.</returns>
    public static IMultiPhaseFlowModel BeggsAndBrill(Pipe pipe, IVfpFluidProvider fluid)
    {
        // Each preset makes new component instances and uses the marching traverse; a null pipe or
        // fluid throws ArgumentNullException from the setter before Build runs.
        return new FlowModelBuilder()
            .WithPipe(pipe)
            .WithFluid(fluid)
            .WithHoldupCalculator(new BeggsAndBrillHoldup())
            .WithFrictionCalculator(new BeggsAndBrillFrictionCalculator())
            .WithTraverseCalculator(new MarchingTraverseCalculator())
            .Build();
    }

    /// <summary>
    /// Creates a flow model using Hagedorn and Brown correlations.
    /// </summary>
    /// <remarks>
    /// The Hagedorn and Brown friction gradient is wrapped in the Griffith
    /// bubble-flow friction gradient calculator.
    /// </remarks>
    /// <param name="pipe">The pipe geometry.</param>
    /// <param name="fluid">The fluid provider.</param>
    /// <returns>A Hagedorn and Brown flow model.</returns>
    public static IMultiPhaseFlowModel HagedornAndBrown(Pipe pipe, IVfpFluidProvider fluid)
    {
        // The Griffith calculator is supplied as a gradient calculator, so no Fanning
        // friction-factor wrapper is applied.
        return new FlowModelBuilder()
            .WithPipe(pipe)
            .WithFluid(fluid)
            .WithHoldupCalculator(new HagedornBrownHoldup())
            .WithFrictionGradientCalculator(new GriffithBubbleFrictionGradientCalculator(
                new HagedornBrownFrictionGradientCalculator()))
            .WithTraverseCalculator(new MarchingTraverseCalculator())
            .Build();
    }

    /// <summary>
    /// Creates a flow model using Gray correlations.
    /// </summary>
    /// <param name="pipe">The pipe geometry.</param>
    /// <param name="fluid">The fluid provider.</param>
    /// <returns>A Gray flow model.</returns>
    public static IMultiPhaseFlowModel Gray(Pipe pipe, IVfpFluidProvider fluid)
    {
        // As with Beggs and Brill, the friction factor is turned into a gradient by the Fanning
        // wrapper.
        return new FlowModelBuilder()
            .WithPipe(pipe)
            .WithFluid(fluid)
            .WithHoldupCalculator(new GrayHoldup())
            .WithFrictionCalculator(new GrayFrictionCalculator())
            .WithTraverseCalculator(new MarchingTraverseCalculator())
            .Build();
    }

    /// <summary>
    /// Creates a flow model using Duns and Ros correlations.
    /// </summary>
    /// <param name="pipe">The pipe geometry.</param>
    /// <param name="fluid">The fluid provider.</param>
    /// <returns>A Duns and Ros flow model.</returns>
    public static IMultiPhaseFlowModel DunsAndRos(Pipe pipe, IVfpFluidProvider fluid)
    {
        return new FlowModelBuilder()
            .WithPipe(pipe)
            .WithFluid(fluid)
            .WithHoldupCalculator(new DunsAndRosHoldup())
            .WithFrictionCalculator(new DunsAndRosFrictionCalculator())
            .WithTraverseCalculator(new MarchingTraverseCalculator())
            .Build();
    }

    /// <summary>
    /// Creates a flow model using Orkiszewski correlations.
    /// </summary>
    /// <remarks>
    /// The Orkiszewski slug friction gradient is wrapped in the Griffith
    /// bubble-flow friction gradient calculator.
    /// </remarks>
    /// <param name="pipe">The pipe geometry.</param>
    /// <param name="fluid">The fluid provider.</param>
    /// <param name="isWaterContinuous">True if liquid is water continuous.</param>
    /// <returns>An Orkiszewski flow model.</returns>
    public static IMultiPhaseFlowModel Orkiszewski(Pipe pipe, IVfpFluidProvider fluid, bool isWaterContinuous = false)
    {
        // The same isWaterContinuous value goes to both the holdup and the friction factor
        // calculators, so the two cannot disagree on the liquid basis. The factor is wrapped
        // twice: by the slug gradient calculator and then by the Griffith calculator.
        return new FlowModelBuilder()
            .WithPipe(pipe)
            .WithFluid(fluid)
            .WithHoldupCalculator(new OrkiszewskiHoldup(isWaterContinuous))
            .WithFrictionGradientCalculator(new GriffithBubbleFrictionGradientCalculator(
                new OrkiszewskiSlugFrictionGradientCalculator(
                    new OrkiszewskiFrictionCalculator(isWaterContinuous))))
            .WithTraverseCalculator(new MarchingTraverseCalculator())
            .Build();
    }

    /// <summary>
    /// Creates a flow model using Mukherjee and Brill correlations.
    /// </summary>
    /// <param name="pipe">The pipe geometry.</param>
    /// <param name="fluid">The fluid provider.</param>
    /// <returns>A Mukherjee and Brill flow model.</returns>
    public static IMultiPhaseFlowModel MukherjeeBrill(Pipe pipe, IVfpFluidProvider fluid)
    {
        // A gradient calculator is supplied directly, so the Fanning wrapper is bypassed.
        return new FlowModelBuilder()
            .WithPipe(pipe)
            .WithFluid(fluid)
            .WithHoldupCalculator(new MukherjeeBrillHoldup())
            .WithFrictionGradientCalculator(new MukherjeeBrillFrictionGradientCalculator())
            .WithTraverseCalculator(new MarchingTraverseCalculator())
            .Build();
    }

    /// <summary>
    /// Creates a flow model using Poettmann-Carpenter correlations.
    /// </summary>
    /// <param name="pipe">The pipe geometry.</param>
    /// <param name="fluid">The fluid provider.</param>
    /// <returns>A Poettmann-Carpenter flow model.</returns>
    public static IMultiPhaseFlowModel PoettmannCarpenter(Pipe pipe, IVfpFluidProvider fluid)
    {
        return new FlowModelBuilder()
            .WithPipe(pipe)
            .WithFluid(fluid)
            .WithHoldupCalculator(new PoettmannCarpenterHoldup())
            .WithFrictionCalculator(new PoettmannCarpenterFrictionCalculator())
            .WithTraverseCalculator(new MarchingTraverseCalculator())
            .Build();
    }

    /// <summary>
    /// Creates a flow model using Aziz, Govier and Fogarasi correlations.
    /// </summary>
    /// <param name="pipe">The pipe geometry.</param>
    /// <param name="fluid">The fluid provider.</param>
    /// <returns>An Aziz, Govier and Fogarasi flow model.</returns>
    public static IMultiPhaseFlowModel Aziz(Pipe pipe, IVfpFluidProvider fluid)
    {
        return new FlowModelBuilder()
            .WithPipe(pipe)
            .WithFluid(fluid)
            .WithHoldupCalculator(new AzizHoldup())
            .WithFrictionCalculator(new AzizFrictionCalculator())
            .WithTraverseCalculator(new MarchingTraverseCalculator())
            .Build();
    }

    /// <summary>
    /// Creates a flow model using Hasan-Kabir correlations.
    /// </summary>
    /// <param name="pipe">The pipe geometry.</param>
    /// <param name="fluid">The fluid provider.</param>
    /// <returns>A Hasan-Kabir flow model.</returns>
    public static IMultiPhaseFlowModel HasanKabir(Pipe pipe, IVfpFluidProvider fluid)
    {
        // The Friction namespace qualifier picks that namespace's type by name; this gradient is
        // also used without the Fanning wrapper.
        return new FlowModelBuilder()
            .WithPipe(pipe)
            .WithFluid(fluid)
            .WithHoldupCalculator(new HasanKabirHoldup())
            .WithFrictionGradientCalculator(new Friction.HasanKabirFrictionGradientCalculator())
            .WithTraverseCalculator(new MarchingTraverseCalculator())
            .Build();
    }

    /// <summary>
    /// Creates a flow model using Ansari correlations.
    /// </summary>
    /// <param name="pipe">The pipe geometry.</param>
    /// <param name="fluid">The fluid provider.</param>
    /// <returns>An Ansari flow model.</returns>
    public static IMultiPhaseFlowModel Ansari(Pipe pipe, IVfpFluidProvider fluid)
    {
        // The namespace qualifier picks the type from Friction; the gradient is used as given,
        // with no Fanning wrapper.
        return new FlowModelBuilder()
            .WithPipe(pipe)
            .WithFluid(fluid)
            .WithHoldupCalculator(new AnsariHoldup())
            .WithFrictionGradientCalculator(new Friction.AnsariFrictionGradientCalculator())
            .WithTraverseCalculator(new MarchingTraverseCalculator())
            .Build();
    }
}
