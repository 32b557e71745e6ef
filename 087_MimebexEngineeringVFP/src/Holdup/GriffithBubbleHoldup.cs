using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Holdup;

/// <summary>
/// Griffith correlation for bubble flow holdup
/// Reference: "Multi-phase flow in wells and pipelines: A practical guide to steady state simulation", p 150ff
/// Scope: Low gas-liquid ratio flow (bubble flow pattern in upward flow)
/// </summary>
public class GriffithBubbleHoldup : ILiquidHoldupCalculator
{
    /// <summary>
    /// All velocities in the holdup formula are divided by this constant, so they must be in ft/s.
    /// </summary>
    private const double BubbleRiseVelocity = 0.8; // ft/s

    public double Calculate(
        VfpFluidState state,
        FlowVelocities flow,
        Pipe pipe,
        Pressure pressure) => CalculateHoldup(flow.MixtureFtPerS, flow.GasFtPerS);

    public string GetFlowPattern(VfpFluidState state, FlowVelocities flow, Pipe pipe)
        => "Griffith:Bubble";

    /// <summary>
    /// Calculates holdup using the Griffith bubble flow correlation
    /// Reference: "Multi-phase flow in wells and pipelines: A practical guide to steady state simulation", p 150ff
    /// </summary>
    /// <param name="mixtureVelocity">Mixture velocity</param>
    /// <param name="gasVelocity">Superficial gas velocity</param>
    /// <returns>Liquid holdup fraction (dimensionless)</returns>
    public static double CalculateHoldup(
        Velocity mixtureVelocity,
        Velocity gasVelocity) => CalculateHoldup(mixtureVelocity.FtPerS, gasVelocity.FtPerS);

    public static double CalculateHoldup(
        double mixtureVelocityFtPerS,
        double gasVelocityFtPerS)
    {
        double mixtureVelocityMetersPerSecond = mixtureVelocityFtPerS;
        double gasVelocityMetersPerSecond = gasVelocityFtPerS;

        // This is the smaller root for the gas fraction, subtracted from 1. With zero gas the root
        // is 0 and holdup is 1. Example: Vm = 2 and vsg = 0.4 give √10.25 ≈ 3.20 and HL ≈ 0.851,
        // against a no-slip value of 0.8.
        return 1.0 - 0.5 * (1.0 + mixtureVelocityMetersPerSecond / BubbleRiseVelocity - Math.Sqrt(Math.Pow(1.0 + mixtureVelocityMetersPerSecond / BubbleRiseVelocity, 2.0) - 4.0 * gasVelocityMetersPerSecond / BubbleRiseVelocity));
    }

    /// <summary>
    /// Determines whether bubble flow is predominant for given flow characteristics and an <see cref="Length"/> diameter.
    /// </summary>
    /// <param name="mixtureVelocity">Mixture velocity.</param>
    /// <param name="gasInputFraction">Gas input fraction (0.0 to 1.0).</param>
    /// <param name="diameter">Pipe diameter.</param>
    /// <returns>True if bubble flow is predominant, false otherwise.</returns>
    public static bool IsBubbleFlow(Velocity mixtureVelocity, double gasInputFraction, Length diameter) => IsBubbleFlow(mixtureVelocity.FtPerS, gasInputFraction, diameter.Feet);

    public static bool IsBubbleFlow(FlowVelocities flow, Length diameter)
        => IsBubbleFlow(flow.MixtureFtPerS, flow.GasInputFraction, diameter.Feet);

    /// <summary>
    /// The comparison is strict, so a gas input fraction exactly on the boundary counts as not
    /// bubble flow.
    /// </summary>
    public static bool IsBubbleFlow(double mixtureVelocityFtPerS, double gasInputFraction, double diameterFeet) => CalculateBubbleFlowBoundary(mixtureVelocityFtPerS, diameterFeet) > gasInputFraction;

    /// <summary>
    /// Calculates the gas-input-fraction value separating bubble from slug flow for a given mixture velocity and pipe diameter.
    /// </summary>
    /// <param name="mixtureVelocity">Mixture velocity.</param>
    /// <param name="diameter">Pipe diameter.</param>
    /// <returns>Gas input fraction separating bubble from slug flow.</returns>
    public static double CalculateBubbleFlowBoundary(Velocity mixtureVelocity, Length diameter) => CalculateBubbleFlowBoundary(mixtureVelocity.FtPerS, diameter.Feet);

    public static double CalculateBubbleFlowBoundary(double mixtureVelocityFtPerS, double diameterFeet)
    {
        // The floor of 0.13 stops the boundary from going negative at high velocity. Example: Vm =
        // 0.5 ft/s and d = 0.5 ft give 1.071 − 0.111 = 0.960. Vm = 2 ft/s and d = 0.25 ft fall
        // below zero, so 0.13 is used.
        double bubbleFlowBoundaryThreshold = 1.071 - 0.2218 * Math.Pow(mixtureVelocityFtPerS, 2.0) / diameterFeet;

        return Math.Max(0.13, bubbleFlowBoundaryThreshold);
    }
}
