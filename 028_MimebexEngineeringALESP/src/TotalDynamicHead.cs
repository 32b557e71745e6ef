/*
 * Computes total dynamic head from depth, wellhead and intake pressures and friction, turning each
 * pressure into head of the given fluid. Calculate is the core; CalculateDetailed derives the
 * intake pressure from inflow and submergence first, and GetComponents returns the same sum
 * together with its parts.
 */
namespace Mimebex.Engineering.AL.ESP;

/// <summary>
/// TDH = TVD + WHP/(0.433 · SG) − PIP/(0.433 · SG) + friction
/// </summary>
public static class TotalDynamicHead
{
    public static double Calculate(
        double pumpTvd,
        double wellheadPressure,
        double pumpIntakePressure,
        double frictionHead,
        double specificGravity)
    {
        // Checked first so no pressure is converted with a zero or negative gravity.
        if (specificGravity <= 0.0)
        {
            throw new ArgumentException("Specific gravity must be greater than zero.", nameof(specificGravity));
        }

        var wellheadHead = Head.FromPressure(wellheadPressure, specificGravity);
        var intakeHead = Head.FromPressure(pumpIntakePressure, specificGravity);
        // The intake head is subtracted, so a high intake pressure can drive the result below
        // zero; DesignCheck reads that as a well that needs no stages.
        return pumpTvd + wellheadHead - intakeHead + frictionHead;
    }

    public static double CalculateDetailed(
        double pumpTvd,
        double wellheadPressure,
        double reservoirPressure,
        double productivityIndex,
        double flowRate,
        double submergence,
        double frictionHead,
        double specificGravity)
    {
        if (specificGravity <= 0.0)
        {
            throw new ArgumentException("Specific gravity must be greater than zero.", nameof(specificGravity));
        }

        if (productivityIndex <= 0.0)
        {
            throw new ArgumentException("Productivity index must be greater than zero.", nameof(productivityIndex));
        }

        // Straight-line inflow, as in SystemAnalysis; the productivity check above keeps this
        // division away from zero and negative values.
        var flowingBhp = reservoirPressure - (flowRate / productivityIndex);
        var submergencePressure = Head.ToPressure(submergence, specificGravity);
        // Submergence head is turned back to pressure and taken off the flowing pressure to reach
        // the intake.
        var pip = flowingBhp - submergencePressure;

        return Calculate(pumpTvd, wellheadPressure, pip, frictionHead, specificGravity);
    }

    /// <summary>
    /// Net lift — the pump depth less the dynamic fluid level:
    /// <code>NetLift = D_pump − D_dyn</code>
    /// </summary>
    public static double NetLift(double pumpTvd, double dynamicFluidLevel)
    {
        // No checks; a fluid level deeper than the pump gives a negative lift.
        return pumpTvd - dynamicFluidLevel;
    }

    /// <summary>
    /// Repeats the sum in Calculate term by term, so both return the same total for the same inputs
    /// and must change together.
    /// </summary>
    public static TdhComponents GetComponents(
        double pumpTvd,
        double wellheadPressure,
        double pumpIntakePressure,
        double frictionHead,
        double specificGravity)
    {
        if (specificGravity <= 0.0)
        {
            throw new ArgumentException("Specific gravity must be greater than zero.", nameof(specificGravity));
        }

        var wellheadHead = Head.FromPressure(wellheadPressure, specificGravity);
        var intakeHead = Head.FromPressure(pumpIntakePressure, specificGravity);
        var tdh = pumpTvd + wellheadHead - intakeHead + frictionHead;

        return new TdhComponents
        {
            VerticalLift = pumpTvd,
            WellheadPressureHead = wellheadHead,
            PumpIntakePressureHead = intakeHead,
            FrictionHead = frictionHead,
            TotalDynamicHead = tdh
        };
    }
}
