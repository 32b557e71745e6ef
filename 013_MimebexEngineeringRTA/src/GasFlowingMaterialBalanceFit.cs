using System.Collections.Generic;

namespace Mimebex.Engineering.RTA;

/// <summary>The gas flowing material balance on real pressure: the straight-line fit of the inverse normalized p/Z against the material-balance time and the contacted gas in place it gives.</summary>
public sealed class GasFlowingMaterialBalanceFit
{
    /// <summary>The slope of the inverse-normalized-p/Z-to-material-balance-time regression.</summary>
    public double Slope { get; }

    /// <summary>The intercept of the regression.</summary>
    public double Intercept { get; }

    /// <summary>p<sub>i</sub>/Z<sub>i</sub>, the initial pressure over the initial Z factor, in psi.</summary>
    public double InitialPz { get; }

    /// <summary>The contacted gas-in-place G = (p<sub>i</sub>/Z<sub>i</sub>)/m in Mscf.</summary>
    public double ContactedOgipMscf { get; }

    /// <summary>The per-sample nodes of the fit.</summary>
    public IReadOnlyList<GasFlowingMaterialBalancePoint> Points { get; }

    /// <summary>
    /// Only FlowingMaterialBalance builds these fits. The list passed in is stored as given, with
    /// no copy and no check.
    /// </summary>
    internal GasFlowingMaterialBalanceFit(
        double slope, double intercept, double initialPz,
        double contactedOgipMscf, IReadOnlyList<GasFlowingMaterialBalancePoint> points)
    {
        Slope = slope;
        Intercept = intercept;
        InitialPz = initialPz;
        ContactedOgipMscf = contactedOgipMscf;
        Points = points;
    }
}
