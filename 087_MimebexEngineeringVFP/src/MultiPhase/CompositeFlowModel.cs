using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Components;
using Mimebex.Engineering.VFP.Models;

using Mimebex.Engineering.VFP.Providers;
namespace Mimebex.Engineering.VFP.MultiPhase;

/// <summary>
/// Combines a holdup correlation, a friction-gradient calculator and a traverse calculator into one
/// pipe model. The total gradient is always friction plus hydrostatic, in psi/ft.
/// </summary>
public class CompositeFlowModel : IMultiPhaseFlowModel
{
	private readonly Pipe _pipe;
	private readonly IVfpFluidProvider _fluid;
	private readonly ILiquidHoldupCalculator _holdupCalculator;
	private readonly IFrictionGradientCalculator _frictionGradientCalculator;
	private readonly IPressureTraverseCalculator _traverseCalculator;

	// The pipe geometry is fixed for the model's lifetime. The in-situ values are
	// just unit conversions of the SI measures, precomputed once so a gradient
	// evaluation does not re-convert them.
	private readonly double _diameterFeet;
	/// <summary>
	/// Example: a 0.5 ft diameter gives pi/4 * 0.25, about 0.196 ft², the area every superficial
	/// velocity is divided over.
	/// </summary>
	private readonly double _areaFt2;
	private readonly double _angleDegrees;
	/// <summary>
	/// The sine of the stored angle is computed once and scales the hydrostatic term. The same
	/// angle also goes to the correlations in degrees.
	/// </summary>
	private readonly double _sinAngle;
	private readonly double _roughnessDmnl;
	private readonly Length _pipeLength;
	// O(1) access to the fluid's precomputed values, when the provider and holdup correlation offer them.
	private readonly TraverseFluidProvider? _traverseFluid;
	/// <summary>
	/// Both fast-path fields are set together or both left null, so the values path can rely on one
	/// when it finds the other.
	/// </summary>
	private readonly IFluidValuesHoldup? _valuesHoldup;

	/// <summary>
	/// Converts the equilibrium provider's volume rates from cubic metres to cubic feet. For
	/// example, 1 m³ becomes about 35.31 ft³, so its velocities share units with the FVF-based
	/// path.
	/// </summary>
	private const double CubicFeetPerCubicMetre = 35.31466672148859;

	public CompositeFlowModel(
		Pipe pipe,
		IVfpFluidProvider fluid,
		ILiquidHoldupCalculator holdupCalculator,
		IFrictionGradientCalculator frictionGradientCalculator,
		IPressureTraverseCalculator traverseCalculator
	)
	{
		_pipe = pipe ?? throw new ArgumentNullException(nameof(pipe));
		_fluid = fluid ?? throw new ArgumentNullException(nameof(fluid));
		_holdupCalculator = holdupCalculator ?? throw new ArgumentNullException(nameof(holdupCalculator));
		_frictionGradientCalculator = frictionGradientCalculator ??
			throw new ArgumentNullException(nameof(frictionGradientCalculator));
		_traverseCalculator = traverseCalculator ?? throw new ArgumentNullException(nameof(traverseCalculator));

		// The diameter is validated before it is converted, so an out-of-range diameter throws
		// before any area is derived from it.
		LengthBounds.Diameter.Validate(pipe.InnerDiameter, "pipe.InnerDiameter");
		_diameterFeet = pipe.InnerDiameter.Feet;
		_areaFt2 = Math.PI / 4.0 * _diameterFeet * _diameterFeet;
		_angleDegrees = pipe.Angle.Degrees;
		_sinAngle = Math.Sin(Math.PI / 180.0 * _angleDegrees);
		_roughnessDmnl = pipe.Roughness.Dmnl;
		_pipeLength = pipe.Length;

		// The exact-type checks keep subclasses off the fast path. A derived fluid provider, or a
		// holdup type other than the one its values form is implemented by, is evaluated through a
		// full fluid state.
		if (fluid.GetType() == typeof(TraverseFluidProvider)
			&& holdupCalculator is IFluidValuesHoldup valuesHoldup
			&& holdupCalculator.GetType() == valuesHoldup.ImplementedBy)
		{
			_traverseFluid = (TraverseFluidProvider)fluid;
			_valuesHoldup = valuesHoldup;
		}
	}

	/// <summary>
	///     Provides the pressure gradient in the <see cref="Pipe"/> for the specified conditions, with component parts.
	/// </summary>
	/// <param name="Ql">Liquid production rate for this segment.</param>
	/// <param name="Qg">Gas production rate for this segment.</param>
	/// <param name="P">Pressure at which to calculate the pressure gradient.</param>
	/// <returns>Friction gradient, Hydrostatic gradient and Total, pressure gradient in the pipe in psi/ft.</returns>
	/// <exception cref="ArgumentOutOfRangeException"></exception>
	public GradientComponents PressureGradientComponents(FlowRate Ql, FlowRate Qg, Pressure P)
		=> Components(Ql, Qg, P, null);

	/// <summary>
	///     Provides the pressure gradient in the <see cref="Pipe"/> for the specified conditions, with component parts.
	/// </summary>
	/// <param name="Ql">Liquid production rate for this segment.</param>
	/// <param name="Qg">Gas production rate for this segment.</param>
	/// <param name="P">Pressure at which to calculate the pressure gradient.</param>
	/// <param name="T">
	///     Temperature at which to evaluate the fluid - the pipe's temperature profile
	///     at this point along its length. Pass <c>null</c> for a constant-temperature profile.
	/// </param>
	/// <returns>Friction gradient, Hydrostatic gradient and Total, pressure gradient in the pipe in psi/ft.</returns>
	/// <exception cref="ArgumentOutOfRangeException"></exception>
	public GradientComponents PressureGradientComponents(FlowRate Ql, FlowRate Qg, Pressure P, Temperature? T)
		=> Components(Ql, Qg, P, T);

	/// <summary>
	///     Provides the pressure gradient in the <see cref="Pipe"/> for the specified conditions.
	/// </summary>
	/// <param name="Ql">Liquid production rate for this segment.</param>
	/// <param name="Qg">Gas production rate for this segment.</param>
	/// <param name="P">Pressure at which to calculate the pressure gradient.</param>
	/// <returns>Pressure gradient in the pipe in psi/ft.</returns>
	/// <exception cref="ArgumentOutOfRangeException"></exception>
	public PressureGradient PressureGradient(FlowRate Ql, FlowRate Qg, Pressure P)
		=> Core.Measures.PressureGradient.FromPsiPerFt(Components(Ql, Qg, P, null).Total);

	/// <summary>
	///     Provides the pressure gradient in the <see cref="Pipe"/> for the specified conditions.
	/// </summary>
	/// <param name="Ql">Liquid production rate for this segment.</param>
	/// <param name="Qg">Gas production rate for this segment.</param>
	/// <param name="P">Pressure at which to calculate the pressure gradient.</param>
	/// <param name="T">
	///     Temperature at which to evaluate the fluid - the pipe's temperature profile
	///     at this point along its length. Pass <c>null</c> for a constant-temperature profile.
	/// </param>
	/// <returns>Pressure gradient in the pipe in psi/ft.</returns>
	/// <exception cref="ArgumentOutOfRangeException"></exception>
	public PressureGradient PressureGradient(FlowRate Ql, FlowRate Qg, Pressure P, Temperature? T)
		=> Core.Measures.PressureGradient.FromPsiPerFt(Components(Ql, Qg, P, T).Total);

	/// <summary>The friction, hydrostatic and total gradients, with the total guarded.</summary>
	private GradientComponents Components(FlowRate Ql, FlowRate Qg, Pressure P, Temperature? T)
	{
		(double friction, double hydrostatic) = EvaluateComponents(Ql, Qg, P, T);
		// The total is summed here rather than taken from a correlation, so the three returned
		// parts always agree.
		double total = friction + hydrostatic;
		// Every public gradient and component call is guarded: a non-finite part or a total
		// outside the Multi-Phase bound throws.
		ValidateGradient(friction, hydrostatic, total);
		return new(friction, hydrostatic, total);
	}

	/// <summary>
	///     The in-situ fluid state and phase velocities at a pressure, with volatile oil and gas
	///     taken from an equilibrium provider's evaluation at that pressure, so the state's densities and
	///     the velocities' volume rates describe one consistent mixture.
	/// </summary>
	private (VfpFluidState State, FlowVelocities Flow) StateAndFlow(
		Pressure P,
		Temperature? T,
		FlowRate Ql,
		FlowRate Qg)
	{
		// An equilibrium provider supplies its own phase volume rates at this pressure. These are
		// used instead of rebuilding the rates from FVF and GOR, so density and velocity come from
		// the same split.
		if (_fluid is EquilibriumFluidProvider equilibrium)
		{
			EquilibriumFluidEvaluation evaluation = equilibrium.EvaluationForRates(P, T, Ql.BblPerD, Qg.MmscfPerD);
			return (
					evaluation.State,
					FlowVelocities.FromPhaseRates(
						evaluation.LiquidVolumeRate * CubicFeetPerCubicMetre,
						evaluation.GasVolumeRate * CubicFeetPerCubicMetre,
						_areaFt2
					)
				);
		}

		// A null temperature uses the pressure-only state, the constant-temperature profile.
		VfpFluidState state = T is null ? _fluid.GetState(P) : _fluid.GetState(P, T);
		return (
				state, 
				FlowVelocities.FromInSitu(
					qlBblPerD: Ql.BblPerD,
					qgMmscfPerD: Qg.MmscfPerD,
					areaFt2: _areaFt2,
					boBblPerStb: state.OilFVF.BblPerStb,
					bgRcfPerScf: state.GasFVF.RcfPerScf,
					rsScfPerStb: state.SolutionGOR.ScfPerStb
				)
			);
	}

	/// <summary>Rejects a non-finite gradient and bounds-checks the Multi-Phase total.</summary>
	private static void ValidateGradient(double friction, double hydrostatic, double total)
	{
		bool finite = double.IsFinite(friction) && double.IsFinite(hydrostatic) && double.IsFinite(total);
		if (!finite)
		{
			// "their sum is" covers two finite terms whose sum overflows, for example two values
			// near double.MaxValue.
			string why = !double.IsFinite(friction) && !double.IsFinite(hydrostatic)
				? "both the friction and hydrostatic terms are"
				: !double.IsFinite(friction)
					? "the friction term is"
					: !double.IsFinite(hydrostatic)
						? "the hydrostatic term is"
						: "their sum is";
			throw new ArgumentOutOfRangeException(
				nameof(total),
				total,
				"Multi-Phase Pressure Gradient must be a finite value: " + why
				+ " not finite. Got:"
			);
		}

		// The bound is checked only after finiteness, so the bounds check never sees NaN or
		// infinity.
		PressureGradient gradient = Core.Measures.PressureGradient.FromPsiPerFt(total);
		PressureGradientBounds.MultiPhase.Validate(gradient, nameof(total));
	}

	/// <summary>The same state, with its surface tension raised to the pipe correlations' floor.</summary>
	private static VfpFluidState CorrelationState(VfpFluidState state)
	{
		InterfacialTension raised = CorrelationTension.ForGroups(state.SurfaceTension);
		// ForGroups returns the same instance when no raise is needed. In that case the state is
		// reused rather than copied.
		return ReferenceEquals(raised, state.SurfaceTension) ? state : state with { SurfaceTension = raised };
	}

	/// <summary>
	///     Evaluates the friction and hydrostatic components of the gradient.
	/// </summary>
	/// <remarks>
	///     When the fluid is a <see cref="TraverseFluidProvider"/> and the holdup correlation
	///     accepts its precomputed values, the fluid properties at a pressure come from those
	///     values instead of a full fluid state.
	/// </remarks>
	private (double friction, double hydrostatic) EvaluateComponents(
		FlowRate Ql,
		FlowRate Qg,
		Pressure P,
		Temperature? T)
	{
		TraverseFluidProvider? traverse = _traverseFluid;

		// TryGas can decline a pressure. That pressure then falls back to the full-state path, so
		// one traverse may mix both paths.
		if (
			traverse is not null
			&& traverse.TryGas(P, T, out TraverseGas gas)
		)
		{
			return EvaluateFromValues(traverse, gas, Ql, Qg, P);
		}

		(VfpFluidState state, FlowVelocities flow) = StateAndFlow(P, T, Ql, Qg);

		// The correlations' tension groups divide by the surface tension, so the tension
		// feeds the correlations no lower than their 0.001 dyn/cm floor.
		VfpFluidState correlationState = CorrelationState(state);

		// Holdup is computed from the raised-tension state, the same state that supplies the
		// densities and viscosities below.
		double liquidHoldup = _holdupCalculator.Calculate(
			state: correlationState,
			flow: flow,
			pipe: _pipe,
			pressure: P
		);

		double liquidDensity = correlationState.LiquidDensity.LbPerFt3;
		double gasDensity = correlationState.GasDensity.LbPerFt3;

		var conditions = new FlowConditions(
			LiquidVelocityFtPerS: flow.LiquidFtPerS,
			GasVelocityFtPerS: flow.GasFtPerS,
			MixtureVelocityFtPerS: flow.MixtureFtPerS,
			LiquidInputFraction: flow.LiquidInputFraction,
			LiquidHoldup: liquidHoldup,
			LiquidDensityLbPerFt3: liquidDensity,
			GasDensityLbPerFt3: gasDensity,
			LiquidViscosityCP: correlationState.LiquidViscosity.CP,
			GasViscosityCP: correlationState.GasViscosity.CP,
			SurfaceTensionDynesPerCm: correlationState.SurfaceTension.DynesPerCm,
			DiameterFeet: _diameterFeet,
			AngleDegrees: _angleDegrees,
			RoughnessDmnl: _roughnessDmnl
		);

		double friction = _frictionGradientCalculator.Calculate(conditions).PsiPerFt;
		// The hydrostatic term uses the in-situ density from the conditions, which depends on the
		// holdup just computed.
		double hydrostatic = PotentialEnergyGradientComponent.CalculatePsiPerFt(conditions.InSituDensityLbPerFt3, _sinAngle);
		return (friction, hydrostatic);
	}

	/// <summary>
	///     The component evaluation when the fluid comes from a
	///     <see cref="TraverseFluidProvider"/>: every fluid value is its precomputed
	///     property, with the gases supplied directly, and the holdup taken from the
	///     correlation's values form.
	/// </summary>
	private (double friction, double hydrostatic) EvaluateFromValues(
		TraverseFluidProvider traverse,
		TraverseGas gas,
		FlowRate Ql,
		FlowRate Qg,
		Pressure P)
	{
		// This path always rebuilds velocities from FVF and GOR; it has no equilibrium branch,
		// because the provider here is exactly a TraverseFluidProvider.
		var flow = FlowVelocities.FromInSitu(
			qlBblPerD: Ql.BblPerD,
			qgMmscfPerD: Qg.MmscfPerD,
			areaFt2: _areaFt2,
			boBblPerStb: traverse.OilVolumeFactorBblPerStb,
			bgRcfPerScf: gas.VolumeFactorRcfPerScf,
			rsScfPerStb: traverse.SolutionGorScfPerStb
		);

		var values = new FluidValues(
			traverse.LiquidDensityLbPerFt3,
			gas.DensityLbPerFt3,
			traverse.LiquidViscosityCP,
			gas.ViscosityCP,
			traverse.GroupTensionDynesPerCm
		);

		// Never null here: this method is reached only when the traverse provider is set, and the
		// constructor sets both fields together.
		double liquidHoldup = _valuesHoldup!.Calculate(in values, flow, _pipe, P);

		var conditions = new FlowConditions(
			LiquidVelocityFtPerS: flow.LiquidFtPerS,
			GasVelocityFtPerS: flow.GasFtPerS,
			MixtureVelocityFtPerS: flow.MixtureFtPerS,
			LiquidInputFraction: flow.LiquidInputFraction,
			LiquidHoldup: liquidHoldup,
			LiquidDensityLbPerFt3: values.LiquidDensityLbPerFt3,
			GasDensityLbPerFt3: values.GasDensityLbPerFt3,
			LiquidViscosityCP: values.LiquidViscosityCP,
			GasViscosityCP: values.GasViscosityCP,
			SurfaceTensionDynesPerCm: values.SurfaceTensionDynesPerCm,
			DiameterFeet: _diameterFeet,
			AngleDegrees: _angleDegrees,
			RoughnessDmnl: _roughnessDmnl
		);

		double friction = _frictionGradientCalculator.Calculate(conditions).PsiPerFt;
		double hydrostatic = PotentialEnergyGradientComponent.CalculatePsiPerFt(conditions.InSituDensityLbPerFt3, _sinAngle);
		return (friction, hydrostatic);
	}

	/// <summary>The total gradient without the Multi-Phase bound, for the traverse.</summary>
	private PressureGradient UnguardedGradient(FlowRate Ql, FlowRate Qg, Pressure P)
		=> Unguarded(Ql, Qg, P, null);

	/// <summary>
	///     The total gradient at the pipe's temperature function at a point - the state at
	///     the pressure <b>and</b> that temperature - likewise without the bound.
	/// </summary>
	private PressureGradient UnguardedGradientAt(FlowRate Ql, FlowRate Qg, Pressure P, Temperature T)
		=> Unguarded(Ql, Qg, P, T);

	/// <summary>
	/// Neither the finiteness check nor the Multi-Phase bound is applied. The traverse calculators
	/// receive raw gradients and handle out-of-range values themselves.
	/// </summary>
	private PressureGradient Unguarded(FlowRate Ql, FlowRate Qg, Pressure P, Temperature? T)
	{
		(double friction, double hydrostatic) = EvaluateComponents(Ql, Qg, P, T);
		return Core.Measures.PressureGradient.FromPsiPerFt(friction + hydrostatic);
	}

	/// <inheritdoc/>
	public Pressure OutletPressure(Pressure inletPressure, FlowRate Ql, FlowRate Qg)
		=> _pipe is ThermoPipe thermoPipe
			? _traverseCalculator.OutletPressure(
				UnguardedGradientAt,
				_pipeLength,
				inletPressure,
				Ql,
				Qg,
				thermoPipe.InletTemperature,
				thermoPipe.OutletTemperature
			)
			: _traverseCalculator.OutletPressure(UnguardedGradient, _pipeLength, inletPressure, Ql, Qg);

	/// <inheritdoc/>
	public Pressure InletPressure(Pressure outletPressure, FlowRate Ql, FlowRate Qg)
		=> _pipe is ThermoPipe thermoPipe
			? _traverseCalculator.InletPressure(
				UnguardedGradientAt,
				_pipeLength,
				outletPressure,
				Ql,
				Qg,
				thermoPipe.InletTemperature,
				thermoPipe.OutletTemperature
			)
			: _traverseCalculator.InletPressure(UnguardedGradient, _pipeLength, outletPressure, Ql, Qg);

	/// <inheritdoc/>
	public string FlowPattern(FlowRate Ql, FlowRate Qg, Pressure P)
		=> Pattern(Ql, Qg, P, null);

	/// <inheritdoc/>
	public string FlowPattern(FlowRate Ql, FlowRate Qg, Pressure P, Temperature? T)
		=> Pattern(Ql, Qg, P, T);

	/// <summary>
	/// Flow pattern always takes the full-state path with raised tension, even when gradients use
	/// precomputed values.
	/// </summary>
	private string Pattern(FlowRate Ql, FlowRate Qg, Pressure P, Temperature? T)
	{
		(VfpFluidState state, FlowVelocities flow) = StateAndFlow(P, T, Ql, Qg);
		VfpFluidState correlationState = CorrelationState(state);
		return _holdupCalculator.GetFlowPattern(correlationState, flow, _pipe);
	}

	/// <summary>
	/// As built by Components, Total always equals Friction + Hydrostatic.
	/// </summary>
	public readonly record struct GradientComponents
	(
		double Friction,
		double Hydrostatic,
		double Total
	);
}
