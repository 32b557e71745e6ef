/*
 * Computes the Beggs and Brill liquid holdup fraction for a pipe segment. Both interface entry
 * points reduce their inputs to liquid density, surface tension, phase velocities and pipe
 * geometry, then call the static Calculate. Calculate classifies the flow regime from the Froude
 * number and the L1–L4 boundaries, and evaluates that regime's correlation with an inclination
 * factor. It then multiplies the result by a fixed uphill or downhill factor. DetermineFlowPattern
 * repeats the same classification only to produce a label. The class holds no state apart from the
 * gravity constant.
 */
using System;
using System.Diagnostics;

using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Holdup;

/// <summary>
/// Liquid holdup method by Beggs and Brill
/// </summary>
public class BeggsAndBrillHoldup : ILiquidHoldupCalculator, IFluidValuesHoldup
{
	/// <summary>
	/// Gravitational acceleration in ft/s², used in the Froude number Nfr = vm² / (d·g).
	/// </summary>
	private const double GravityFtPerS2 = 32.174;

	public double Calculate(
		VfpFluidState state,
		FlowVelocities flow,
		Pipe pipe,
		Pressure pressure)
	{
		return Calculate(state.LiquidDensity.LbPerFt3, state.SurfaceTension.DynesPerCm, flow, pipe);
	}

	System.Type IFluidValuesHoldup.ImplementedBy => typeof(BeggsAndBrillHoldup);

	double IFluidValuesHoldup.Calculate(
		in FluidValues fluid,
		FlowVelocities flow,
		Pipe pipe,
		Pressure pressure)
	{
		return Calculate(fluid.LiquidDensityLbPerFt3, fluid.SurfaceTensionDynesPerCm, flow, pipe);
	}

	/// <summary>
	/// The uphill result is floored at the no-slip liquid input fraction after the angle factor is
	/// applied. For example, a holdup of 0.2 at λ = 0.3 becomes 0.185 and is then raised to 0.3;
	/// horizontal and downhill results have no such floor.
	/// </summary>
	private static double Calculate(
		double liquidDensityLbPerFt3,
		double surfaceTensionDynesPerCm,
		FlowVelocities flow,
		Pipe pipe)
	{
		double hl = CalculateHoldup(
			flow.MixtureFtPerS,
			flow.LiquidFtPerS,
			flow.LiquidInputFraction,
			liquidDensityLbPerFt3,
			surfaceTensionDynesPerCm,
			pipe.InnerDiameter.Feet,
			pipe.Angle.Degrees);

		double corrected = ApplyAngleCorrection(hl, pipe.Angle.Degrees);
		return pipe.Angle.Degrees > 0.0 ? Math.Max(corrected, flow.LiquidInputFraction) : corrected;
	}

	public string GetFlowPattern(VfpFluidState state, FlowVelocities flow, Pipe pipe)
	{
		// Only the mixture velocity, input fraction and diameter matter here, so the fluid state
		// is not read. The label has the form "BeggsAndBrill:Intermittent".
		BeggsAndBrillFlowPattern pattern = DetermineFlowPattern(flow.MixtureFtPerS, flow.LiquidInputFraction, pipe.InnerDiameter.Feet);
		return $"BeggsAndBrill:{pattern}";
	}

	public static BeggsAndBrillFlowPattern DetermineFlowPattern(Velocity mixtureVelocity, double liquidInputFraction, Length diameter)
	{
		return DetermineFlowPattern(mixtureVelocity.FtPerS, liquidInputFraction, diameter.Feet);
	}

	public static BeggsAndBrillFlowPattern DetermineFlowPattern(double mixtureVelocityFtPerS, double liquidInputFraction, double diameterFeet)
	{
		// Worked example: vm = 10 ft/s, d = 0.5 ft and λ = 0.2 give Nfr ≈ 6.22, L1 ≈ 194, L2 ≈
		// 0.049 and L3 ≈ 1.03. Since L3 < Nfr ≤ L1 with 0.01 ≤ λ < 0.4, the regime is
		// Intermittent.
		double Nfr = (mixtureVelocityFtPerS * mixtureVelocityFtPerS) / (diameterFeet * GravityFtPerS2);
		// At λ = 0, L1 is 0 and the negative powers give infinity, so any non-negative Nfr falls
		// into Distributed.
		double L1 = 316.0 * Math.Pow(liquidInputFraction, 0.302);
		double L2 = 0.0009252 * Math.Pow(liquidInputFraction, -2.4684);
		double L3 = 0.1 * Math.Pow(liquidInputFraction, -1.4516);
		double L4 = 0.5 * Math.Pow(liquidInputFraction, -6.738);

		bool isSegregated =
			(liquidInputFraction < 0.01 && Nfr < L1) ||
			(liquidInputFraction >= 0.01 && Nfr < L2);

		bool isTransition =
			liquidInputFraction >= 0.01 && L2 <= Nfr && Nfr <= L3;

		bool isIntermittent =
			(0.01 <= liquidInputFraction && liquidInputFraction < 0.4 && L3 < Nfr && Nfr <= L1) ||
			(liquidInputFraction >= 0.4 && L3 < Nfr && Nfr <= L4);

		bool isDistributed =
			(liquidInputFraction < 0.4 && Nfr >= L1) ||
			(liquidInputFraction >= 0.4 && Nfr > L4);

		if (isSegregated)
		{
			return BeggsAndBrillFlowPattern.Segregated;
		}

		if (isTransition)
		{
			return BeggsAndBrillFlowPattern.Transition;
		}

		if (isIntermittent)
		{
			return BeggsAndBrillFlowPattern.Intermittent;
		}

		if (isDistributed)
		{
			return BeggsAndBrillFlowPattern.Distributed;
		}

		// This is reached when no flag is true, for instance when an input is NaN, because every
		// comparison is then false.
		throw new UnreachableException("The Beggs and Brill flow regime classification left a point unclassified.");
	}

	public static double CalculateHoldup(
		Velocity mixtureVelocity,
		Velocity liquidVelocity,
		double liquidInputFraction,
		Density liquidDensity,
		InterfacialTension surfaceTension,
		Length diameter,
		Angle angle)
	{
		return CalculateHoldup(
			mixtureVelocity.FtPerS,
			liquidVelocity.FtPerS,
			liquidInputFraction,
			liquidDensity.LbPerFt3,
			surfaceTension.DynesPerCm,
			diameter.Feet,
			angle.Degrees);
	}

	public static double CalculateHoldup(
		double mixtureVelocityFtPerS,
		double liquidVelocityFtPerS,
		double liquidInputFraction,
		double liquidDensityLbPerFt3,
		double surfaceTensionDynesPerCm,
		double diameterFeet,
		double angleDegrees)
	{
		// Nvl is the liquid velocity number, 1.938·vSL·(ρL/σ)^0.25, with density in lb/ft³ and
		// surface tension in dynes/cm.
		double Nvl = 1.938 * liquidVelocityFtPerS * Math.Pow(liquidDensityLbPerFt3 / surfaceTensionDynesPerCm, 0.25);
		double Nfr = (mixtureVelocityFtPerS * mixtureVelocityFtPerS) / (diameterFeet * GravityFtPerS2);

		double L1 = 316.0 * Math.Pow(liquidInputFraction, 0.302);
		double L2 = 0.0009252 * Math.Pow(liquidInputFraction, -2.4684);
		double L3 = 0.1 * Math.Pow(liquidInputFraction, -1.4516);
		double L4 = 0.5 * Math.Pow(liquidInputFraction, -6.738);

		bool isSegregated =
			(liquidInputFraction < 0.01 && Nfr < L1) ||
			(liquidInputFraction >= 0.01 && Nfr < L2);

		bool isTransition =
			liquidInputFraction >= 0.01 && L2 <= Nfr && Nfr <= L3;

		bool isIntermittent =
			(0.01 <= liquidInputFraction && liquidInputFraction < 0.4 && L3 < Nfr && Nfr <= L1) ||
			(liquidInputFraction >= 0.4 && L3 < Nfr && Nfr <= L4);

		bool isDistributed =
			(liquidInputFraction < 0.4 && Nfr >= L1) ||
			(liquidInputFraction >= 0.4 && Nfr > L4);

		// Only a positive angle counts as uphill; zero and negative angles take the downhill
		// coefficient sets.
		bool isUphill = angleDegrees > 0.0;

		// The flags are checked in a different order than in DetermineFlowPattern. Where more than
		// one flag is true, the correlation follows this order even if the label says otherwise.
		if (isIntermittent)
		{
			return CalculateIntermittentHoldup(liquidInputFraction, angleDegrees, Nvl, Nfr, isUphill);
		}
		if (isSegregated)
		{
			return CalculateSegregatedHoldup(liquidInputFraction, angleDegrees, Nvl, Nfr, isUphill);
		}
		if (isDistributed)
		{
			return CalculateDistributedHoldup(liquidInputFraction, angleDegrees, Nvl, Nfr, isUphill);
		}
		if (isTransition)
		{
			return CalculateTransitionHoldup(liquidInputFraction, angleDegrees, Nvl, Nfr, L2, L3, isUphill);
		}

		throw new UnreachableException(
			$"Flow regime could not be determined for liquid input fraction {liquidInputFraction}. " +
			"This indicates an unexpected gap in the Beggs and Brill flow regime classification logic.");
	}

	public static double ApplyAngleCorrection(double holdup, Angle angle)
	{
		return ApplyAngleCorrection(holdup, angle.Degrees);
	}

	public static double ApplyAngleCorrection(double holdup, double angleDegrees)
	{
		if (angleDegrees > 0.0)
		{
			return holdup * 0.924;
		}
		else if (angleDegrees < 0.0)
		{
			return holdup * 0.685;
		}

		return holdup;
	}

	private static double CalculateIntermittentHoldup(double liquidInputFraction, double angleDegrees, double Nvl, double NFR, bool isUphill)
	{
		double a, b, c, d;
		if (isUphill)
		{
			a = 2.96;
			b = 0.305;
			c = -0.4473;
			d = 0.0978;
		}
		else
		{
			a = 4.7;
			b = -0.3692;
			c = 0.1244;
			d = -0.5056;
		}

		// The first three numbers are the horizontal holdup coefficients for this regime, and a–d
		// are the inclination coefficients. The downhill set 4.7, −0.3692, 0.1244, −0.5056 is
		// shared by all three regimes.
		return CalculateHoldupWithCoefficients(liquidInputFraction, angleDegrees, Nvl, NFR, 0.845, 0.5351, 0.0173, a, b, c, d);
	}

	private static double CalculateSegregatedHoldup(double liquidInputFraction, double angleDegrees, double Nvl, double NFR, bool isUphill)
	{
		double a, b, c, d;
		if (isUphill)
		{
			a = 0.011;
			b = -3.768;
			c = 3.539;
			d = -1.614;
		}
		else
		{
			a = 4.7;
			b = -0.3692;
			c = 0.1244;
			d = -0.5056;
		}

		return CalculateHoldupWithCoefficients(liquidInputFraction, angleDegrees, Nvl, NFR, 0.98, 0.4846, 0.0868, a, b, c, d);
	}

	private static double CalculateDistributedHoldup(double liquidInputFraction, double angleDegrees, double Nvl, double NFR, bool isUphill)
	{
		double a, b, c, d;
		if (isUphill)
		{
			// These values make the log term ln(1) = 0, so the inclination factor is 1 and uphill
			// distributed holdup equals its horizontal value.
			a = 1.0;
			b = 0.0;
			c = 0.0;
			d = 0.0;
		}
		else
		{
			a = 4.7;
			b = -0.3692;
			c = 0.1244;
			d = -0.5056;
		}

		return CalculateHoldupWithCoefficients(liquidInputFraction, angleDegrees, Nvl, NFR, 1.065, 0.5824, 0.0609, a, b, c, d);
	}

	private static double CalculateTransitionHoldup(double liquidInputFraction, double angleDegrees, double Nvl, double NFR, double L2, double L3, bool isUphill)
	{
		// A weights segregated holdup and B weights intermittent holdup. At Nfr = L2, A = 1; at
		// Nfr = L3, A = 0. A is not clamped, so points outside that band extrapolate.
		double A = (L3 - NFR) / (L3 - L2);
		double B = (1.0 - A);

		double segregatedHoldup;
		double intermittentHoldup;

		if (isUphill)
		{
			segregatedHoldup = CalculateHoldupWithCoefficients(liquidInputFraction, angleDegrees, Nvl, NFR, 0.98, 0.4846, 0.0868, 0.011, -3.768, 3.539, -1.614);
			intermittentHoldup = CalculateHoldupWithCoefficients(liquidInputFraction, angleDegrees, Nvl, NFR, 0.845, 0.5351, 0.0173, 2.96, 0.305, -0.4473, 0.0978);
		}
		else
		{
			segregatedHoldup = CalculateHoldupWithCoefficients(liquidInputFraction, angleDegrees, Nvl, NFR, 0.98, 0.4846, 0.0868, 4.7, -0.3692, 0.1244, -0.5056);
			intermittentHoldup = CalculateHoldupWithCoefficients(liquidInputFraction, angleDegrees, Nvl, NFR, 0.845, 0.5351, 0.0173, 4.7, -0.3692, 0.1244, -0.5056);
		}

		return (A * segregatedHoldup) + (B * intermittentHoldup);
	}

	private static double CalculateHoldupWithCoefficients(double liquidInputFraction, double angleDegrees, double Nvl, double NFR, double a, double b, double c, double d, double e, double f, double g)
	{
		// This is the inclination coefficient (1−λ)·ln(d·λ^e·Nvl^f·Nfr^g). It is floored at 0, so
		// a negative or −∞ log leaves the horizontal holdup unchanged.
		double y = (1.0 - liquidInputFraction) * Math.Log(d * Math.Pow(liquidInputFraction, e) * Math.Pow(Nvl, f) * Math.Pow(NFR, g));
		y = Math.Max(0.0, y);

		const double degToRad = Math.PI / 180.0;
		// The angle is scaled by 1.8 before the sine. At 90°, sin 162° ≈ 0.309 and ψ ≈ 1 +
		// 0.299·y; at 0°, ψ = 1.
		double tAngle = degToRad * 1.8 * angleDegrees;
		double psi = 1.0 + y * (Math.Sin(tAngle) - 0.333 * Math.Pow(Math.Sin(tAngle), 3.0));

		// The horizontal holdup a·λ^b / Nfr^c is floored at λ, multiplied by ψ, and clamped to [0,
		// 1].
		return Math.Clamp(Math.Max(a * Math.Pow(liquidInputFraction, b) / Math.Pow(NFR, c), liquidInputFraction) * psi, 0.0, 1.0);
	}
}
