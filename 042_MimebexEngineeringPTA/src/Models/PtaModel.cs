using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA.Boundaries;
using Mimebex.Engineering.PTA.MathFunctions;

namespace Mimebex.Engineering.PTA.Models;

/// <summary>
/// Vertical well in an infinite homogeneous reservoir with wellbore storage and skin, optionally
/// bounded: pwD = PwdR(tD, CD, S) + PwDb(tD) of the boundary.
/// </summary>
public class PtaModel : PtaModelBase
{
    public PtaModel(Fluid fluid, Well well, Reservoir reservoir, BoundaryBase? boundary = null)
        : base(fluid, well, reservoir)
    {
        // No boundary is the infinite-acting case.
        Boundary = boundary ?? new NoBoundary();
    }

    public BoundaryBase Boundary { get; }

    /// <summary>Constant-rate drop (psi) after <paramref name="time"/> hours at <paramref name="q"/> STB/d.</summary>
    public override double PressureDrop(double time, double q)
    {
        ValidateProperties();
        TimeBounds.Hours.Validate(time, nameof(time));
        if (time == 0 || q == 0) return 0;

        double td = Td(time);
        double pwd = InfiniteHomogeneousReservoir.PwdR(td, Cd(), Well.SkinFactor) + Boundary.PwDb(td);
        return GuardDeltaP(FromDimensionlessPressureDrop(pwd, q), q);
    }

    /// <summary>
    /// Drop (psi) under a rate history: each entry is (start time h, rate STB/d), in force until the
    /// next one, and the well is shut in before the first. The rate steps are superposed, so each
    /// step q_i − q_(i−1) acts from its start; steps not yet started at <paramref name="time"/>
    /// add nothing.
    /// </summary>
    public double PressureDrop(double time, Tuple<double, double>[] history)
    {
        ArgumentNullException.ThrowIfNull(history);
        double dp = 0;
        double previousRate = 0;
        foreach (var (start, rate) in history)
        {
            if (start >= time) break;
            double step = rate - previousRate;
            if (step != 0)
                dp += PressureDrop(time - start, step);
            previousRate = rate;
        }

        return dp;
    }
}
