using System;
using System.Diagnostics;

using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Holdup;

/// <summary>
/// Liquid holdup method by Aziz.
/// </summary>
public class AzizHoldup : ILiquidHoldupCalculator, IFluidValuesHoldup
{
	private const double Gravity = 32.174; // ft/s²

	public double Calculate(
		VfpFluidState state,
		FlowVelocities flow,
		Pipe pipe,
		Pressure pressure)
	{
		Properties props = new(
			LiquidDensityLbPerFt3: state.LiquidDensity.LbPerFt3,
			GasDensityLbPerFt3: state.GasDensity.LbPerFt3,
			LiquidViscosityCP: state.LiquidViscosity.CP,
			SurfaceTensionDynesPerCm: state.SurfaceTension.DynesPerCm,
			SurfaceTensionLbmPerS2: state.SurfaceTension.LbmPerS2);

		return Calculate(props, flow, pipe);
	}

	System.Type IFluidValuesHoldup.ImplementedBy => typeof(AzizHoldup);

	double IFluidValuesHoldup.Calculate(
		in FluidValues fluid,
		FlowVelocities flow,
		Pipe pipe,
		Pressure pressure)
	{
		// Derives the lbm/s² tension from dynes/cm so that both fields hold the same value. The
		// state overload reads both from the state.
		AzizHoldup.Properties props = new(
			LiquidDensityLbPerFt3: fluid.LiquidDensityLbPerFt3,
			GasDensityLbPerFt3: fluid.GasDensityLbPerFt3,
			LiquidViscosityCP: fluid.LiquidViscosityCP,
			SurfaceTensionDynesPerCm: fluid.SurfaceTensionDynesPerCm,
			SurfaceTensionLbmPerS2: FieldUnitConversions.SurfaceTensionLbmPerS2(fluid.SurfaceTensionDynesPerCm));

		return Calculate(props, flow, pipe);
	}

	private double Calculate(
		Properties fluid,
		FlowVelocities flow,
		Pipe pipe)
	{
		// Calculate dimensionless numbers for flow pattern determination
		double Nx = CalculateNx(
			flow.GasFtPerS,
			fluid.GasDensityLbPerFt3,
			fluid.LiquidDensityLbPerFt3,
			fluid.SurfaceTensionDynesPerCm);

		double Ny = CalculateNy(
			flow.LiquidFtPerS,
			fluid.LiquidDensityLbPerFt3,
			fluid.SurfaceTensionDynesPerCm);

		// Determine flow pattern
		AzizFlowPattern pattern = DetermineFlowPattern(Nx, Ny);

		// Calculate liquid holdup based on flow pattern
		double liquidHoldup = pattern switch
		{
			AzizFlowPattern.Bubble => CalculateBubbleFlowHoldup(flow, fluid),
			AzizFlowPattern.Slug => CalculateSlugFlowHoldup(flow, fluid, pipe),
			AzizFlowPattern.Transition => CalculateTransitionHoldup(flow, fluid, pipe, Nx, Ny),
			AzizFlowPattern.Mist => flow.LiquidInputFraction,
			_ => throw new UnreachableException($"Unknown flow pattern: {pattern}")
		};

		return liquidHoldup;
	}

	public string GetFlowPattern(VfpFluidState state, FlowVelocities flow, Pipe pipe)
	{
		// Repeats the classification in Calculate, so both must use the same inputs to report the
		// pattern that set the holdup.
		double nx = CalculateNx(
			flow.GasFtPerS,
			state.GasDensity.LbPerFt3,
			state.LiquidDensity.LbPerFt3,
			state.SurfaceTension.DynesPerCm);

		double ny = CalculateNy(
			flow.LiquidFtPerS,
			state.LiquidDensity.LbPerFt3,
			state.SurfaceTension.DynesPerCm);

		AzizFlowPattern pattern = DetermineFlowPattern(nx, ny);
		return $"Aziz:{pattern}";
	}

	/// <summary>
	/// Calculates the gas-liquid interaction dimensionless number (Nx).
	/// </summary>
	public static double CalculateNx(double vSg, double rhoG, double rhoL, double sigma)
	{
		// At rhoG = 0.0764, rhoL = 62.4 and sigma = 72 both factors are 1, so Nx equals vSg.
		double Exponent1 = Math.Pow(rhoG / 0.0764, 1.0 / 3.0);
		double Exponent2 = Math.Pow(72.0 / sigma * (rhoL / 62.4), 0.25);

		return vSg * Exponent1 * Exponent2;
	}

	/// <summary>
	/// Calculates the liquid phase dimensionless number (Ny).
	/// </summary>
	public static double CalculateNy(double vSL, double rhoL, double sigma)
	{
		// The same factor as in Nx, so Ny equals vSL at those reference values. A sigma of zero
		// makes it infinite.
		double Exponent = Math.Pow(72.0 / sigma * (rhoL / 62.4), 0.25);
		return vSL * Exponent;
	}

	/// <summary>
	/// Determines the flow pattern from dimensionless numbers.
	/// </summary>
	public static AzizFlowPattern DetermineFlowPattern(double Nx, double Ny)
	{
		double N1 = CalculateN1(Ny);
		double N2 = CalculateN2(Ny);
		double N3 = CalculateN3(Ny);

		// Bubble is tested first, whatever Ny is. From Ny = 4 up there is no transition band: the
		// pattern is slug below Nx = 26.5 and mist otherwise.
		if (Nx < N1)
		{
			return AzizFlowPattern.Bubble;
		}

		if (Ny < 4.0)
		{
			if (Nx < N2)
			{
				return AzizFlowPattern.Slug;
			}

			if (Nx < N3)
			{
				return AzizFlowPattern.Transition;
			}

			return AzizFlowPattern.Mist;
		}

		if (Nx < 26.5)
		{
			return AzizFlowPattern.Slug;
		}

		return AzizFlowPattern.Mist;
	}

	/// <summary>
	/// Calculates N1 boundary (Bubble to Slug/Transition).
	/// </summary>
	public static double CalculateN1(double Ny)
	{
		return 0.51 * Math.Pow(100.0 * Ny, 0.172);
	}

	/// <summary>
	/// Calculates N2 boundary (Slug to Transition).
	/// </summary>
	public static double CalculateN2(double Ny)
	{
		return 8.6 + 3.8 * Ny;
	}

	/// <summary>
	/// Calculates N3 boundary (Transition to Mist).
	/// </summary>
	public static double CalculateN3(double Ny)
	{
		return 70.0 * Math.Pow(100.0 * Ny, -0.152);
	}

	/// <summary>
	/// Gets all flow pattern boundaries for a given Ny value.
	/// </summary>
	public static (double N1, double N2, double N3) GetFlowPatternBoundaries(double Ny)
	{
		return (
			CalculateN1(Ny),
			CalculateN2(Ny),
			CalculateN3(Ny)
		);
	}

	/// <summary>
	/// Uses the tension in lbm/s² so that the fourth root comes out in ft/s. The dynes/cm value
	/// would give the wrong units.
	/// </summary>
	private double CalculateBubbleFlowHoldup(
		FlowVelocities flow,
		Properties fluid)
	{
		// Drift-flux model for bubble flow
		// Bubble rise velocity
		double Vbs = 1.41 * Math.Pow(
			fluid.SurfaceTensionLbmPerS2 * Gravity * (fluid.LiquidDensityLbPerFt3 - fluid.GasDensityLbPerFt3) / (fluid.LiquidDensityLbPerFt3 * fluid.LiquidDensityLbPerFt3),
			0.25);

		// Holdup from drift-flux model
		return CalculateHoldupFromDriftFlux(flow, Vbs);
	}

	private double CalculateSlugFlowHoldup(
		FlowVelocities flow,
		Properties fluid,
		Pipe pipe)
	{
		// Wallis drift-flux model for slug flow
		double d = pipe.InnerDiameter.Feet;

		// Bubble rise velocity (Wallis equation)
		double Co = CalculateWallisCoefficient(
			d,
			fluid.LiquidDensityLbPerFt3,
			fluid.GasDensityLbPerFt3,
			fluid.LiquidViscosityCP,
			fluid.SurfaceTensionLbmPerS2);

		// Co scales sqrt(g·d·Δρ/ρL), so a Co of zero leaves no drift term.
		double Vbs = Co * Math.Sqrt(
			Gravity * d * (fluid.LiquidDensityLbPerFt3 - fluid.GasDensityLbPerFt3) / fluid.LiquidDensityLbPerFt3);

		return CalculateHoldupFromDriftFlux(flow, Vbs);
	}

	private double CalculateTransitionHoldup(
		FlowVelocities flow,
		Properties fluid,
		Pipe pipe,
		double Nx,
		double Ny)
	{
		// Transition between slug and mist flow
		// Linear interpolation between slug and mist holdup
		double N2 = CalculateN2(Ny);
		double N3 = CalculateN3(Ny);

		// Weighting factor based on position in transition region
		double weight = (N3 - Nx) / (N3 - N2);
		// The weight is 1 at Nx = N2 (pure slug) and 0 at Nx = N3 (pure mist). With Ny = 1, N2 =
		// 12.4 and N3 ≈ 34.8, so Nx = 23.6 gives a weight of about 0.5.
		weight = Math.Max(0.0, Math.Min(1.0, weight));

		// Calculate slug holdup
		double slugHoldup = CalculateSlugFlowHoldup(flow, fluid, pipe);

		// Mist flow holdup (approaches input fraction)
		double mistHoldup = flow.LiquidInputFraction;

		// Interpolate
		return weight * slugHoldup + (1.0 - weight) * mistHoldup;
	}

	private double CalculateHoldupFromDriftFlux(FlowVelocities flow, double Vbs)
	{
		// Drift-flux equation for holdup
		// Total mixture velocity
		double Vm = flow.MixtureFtPerS;

		// Gas velocity
		double Vg = flow.GasFtPerS;

		// Distribution parameter (C0)
		double C0 = 1.2;

		double denominator = C0 * Vm + Vbs;

		// A non-positive denominator is taken as all liquid rather than divided through.
		if (denominator <= 0)
		{
			return 1.0;
		}

		double holdup = 1.0 - (Vg / denominator);
		// Holdup stays between the liquid input fraction and 1. With vm = 10 ft/s, vSg = 6 ft/s
		// and Vbs = 1 ft/s it is 1 - 6/13 ≈ 0.54.
		return Math.Max(flow.LiquidInputFraction, Math.Min(1.0, holdup));
	}

	/// <summary>
	/// Calculates Wallis coefficient (Co) for bubble rise velocity.
	/// </summary>
	private static double CalculateWallisCoefficient(
		double d,
		double rhoL,
		double rhoG,
		double muL,
		double sigma)
	{
		// Eotvos number (Bond number)
		double Eo = Gravity * d * d * (rhoL - rhoG) / sigma;

		// Liquid viscosity converted from cP to lbm/(ft·s)
		double Mo = muL / 1488.0;

		// Galileo number
		double Ga = Math.Sqrt(
			d * d * d * Gravity * rhoL * (rhoL - rhoG)) / Mo;

		// Coefficient determination based on Galileo number
		double a;
		// The three branches join almost continuously. 69·250^-0.35 is about 9.99 and 69·18^-0.35
		// about 25.1, so moving a threshold opens a step in a.
		if (Ga >= 250)
		{
			a = 10.0;
		}
		else if (Ga > 18)
		{
			a = 69.0 * Math.Pow(Ga, -0.35);
		}
		else
		{
			a = 25.0;
		}

		// Calculate Co using Wallis correlation
		double part1 = 1.0 - Math.Exp(-0.029 * Ga);
		double part2 = 1.0 - Math.Exp((3.37 - Eo) / a);

		double Co = 0.345 * part1 * part2;
		// Co cannot exceed 0.345 because both factors are below 1. When Eo is under 3.37, part2
		// goes negative, and the floor then sets Co, and so Vbs, to zero.
		return Math.Max(0.0, Math.Min(0.345, Co)); // Typical range constraints
	}

	/// <summary>
	/// Represents the fluid properties required for Aziz holdup calculations.
	/// </summary>
	private readonly record struct Properties(
		double LiquidDensityLbPerFt3,
		double GasDensityLbPerFt3,
		double LiquidViscosityCP,
		double SurfaceTensionDynesPerCm,
		double SurfaceTensionLbmPerS2);
}
