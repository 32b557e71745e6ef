using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Water compressibility calculators for pressures (psi).
/// </summary>
public static class WaterCompressibility
{
    /// <summary>
    /// Undersaturated water compressibility by Osif correlation.
    /// </summary>
    /// <param name="P">Pressure [psi].</param>
    /// <param name="T">Temperature [°F].</param>
    /// <param name="Cs">Salinity [GNaCl/L].</param>
    /// <returns>
    /// Undersaturated water isothermal compressibility [1/psi].
    /// </returns>
    public static Compressibility UnderSaturatedByOsif(Pressure P, Temperature T, Salinity Cs)
    {
        // Arrange

        PressureBounds.Reservoir.Validate(P, nameof(P));
        // Temperature enters the Osif denominator with a negative coefficient, so a higher T
        // shrinks the denominator and raises c.
        TemperatureBounds.Reservoir.Validate(T, nameof(T));
        SalinityBounds.Any.Validate(Cs, nameof(Cs));

        // Act

        // From Chapter 19 Reservoir Fluid Properties:
        // Undersaturated Water Compressibility by Osif [eq 19.53]
        var c = 1.0 / (7.033 * P.Psi + 541.5 * Cs.GNaClPerL - 537.0 * T.DegF + 403300.0);

        // Assert

        CompressibilityBounds.Water.Validate(c, "Cw");

        return Compressibility.From1PerPsi(c);
    }

    /// <summary>
    /// Saturated water compressibility estimated by McCain from
    /// undersaturated water compressibility, FVF, and Rs.
    /// </summary>
    /// <param name="P">Pressure [psi].</param>
    /// <param name="T">Temperature [°F].</param>
    /// <param name="Cs">Salinity [GNaCl/L].</param>
    /// <param name="SGgas">Gas specific gravity.</param>
    /// <returns>
    /// Saturated water isothermal compressibility [1/psi].
    /// </returns>
    public static Compressibility SaturatedByMcCain(Pressure P, Temperature T, Salinity Cs, GasSpecificGravity SGgas)
    {
        // Arrange

        GravityBounds.Gas.Validate(SGgas.Dmnl, "SGgas.Dmnl");

        // Act

        // From Chapter 19 Reservoir Fluid Properties:
        // Saturated Water Compressibility by McCain [eq 19.54]

        var bw = WaterVolumeFactor.ByMcCain(P, T);
        // The Z-factor is used only to get Bg. Bg turns the gas released per unit of Rs change
        // into reservoir volume for the second term of cw.
        var z = GasZFactor.ByDranchukAbouKassem(SGgas, P, T);
        var Bg = GasVolumeFactor.Bg(P, T, z);
        var rs_pw_by_mccain = SolutionGasWaterRelation.PureWaterByMcCain(P, T);
        var rs_rw_by_mccain = SolutionGasWaterRelation.ReservoirWaterByMcCain(rs_pw_by_mccain, Cs, T);

        // Powers of temperature in °F are computed once and shared by both coefficients of the Rs
        // pressure slope.
        var a = T.DegF;
        var a2 = a * a;
        var a3 = a2 * a;
        var a4 = a3 * a;

        var c1 = 0.0101021 - 0.0000744241 * a + 3.05553e-7 * a2 - 2.94883e-10 * a3;
        var c2 = -0.0000001 * (9.02505 - 0.130237 * a + 0.000853425 * a2 - 2.34122e-6 * a3 + 2.37049e-9 * a4);

        // c1 + 2·c2·P is the derivative of c1·P + c2·P². Scaling it by Rs_rw/Rs_pw carries the
        // pure-water slope over to brine. A zero pure-water Rs makes this division infinite or
        // NaN.
        var drs_dp_rw = ((c1 + 2.0 * c2 * P.Psi) * rs_rw_by_mccain.ScfPerStb) / rs_pw_by_mccain.ScfPerStb;
        var NaCl = 0.178107607; // Procedure 20.3.G

        // Saturated cw is the Osif undersaturated value plus (Bg/Bw)·dRs/dP. The Osif call also
        // applies the reservoir bounds to P, T and Cs.
        var cw = UnderSaturatedByOsif(P, T, Cs).PerPsi() + (Bg.RcfPerScf / bw.BblPerStb) * drs_dp_rw * NaCl;

        // Assert

        CompressibilityBounds.Water.Validate(cw, nameof(cw));

        return Compressibility.From1PerPsi(cw);
    }
}
