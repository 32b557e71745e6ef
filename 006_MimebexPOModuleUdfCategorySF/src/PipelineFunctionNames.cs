/*
 * Supplies the worksheet-function names for gas and liquid pipeline calculations, every value
 * under the PO.SF.PL prefix, kept apart from the PO.SF.CH prefix used for choke names.
 */
namespace Mimebex.PO.Module.Udf.Category.SF;

/// <summary>
/// String constants for pipeline function names.
/// </summary>
public static class PipelineFunctionNames
{
    // ── Gas Pipeline Functions ──
    public const string GasWeymouthRate = "PO.SF.PL.Gas.Weymouth.Rate";
    public const string GasPanhandleARate = "PO.SF.PL.Gas.PanhandleA.Rate";
    public const string GasPanhandleBRate = "PO.SF.PL.Gas.PanhandleB.Rate";
    /// <summary>
    /// The Pout entries pair with the Rate entries above by correlation, one each for Weymouth,
    /// Panhandle A and Panhandle B.
    /// </summary>
    public const string GasWeymouthPout = "PO.SF.PL.Gas.Weymouth.Pout";
    public const string GasPanhandleAPout = "PO.SF.PL.Gas.PanhandleA.Pout";
    public const string GasPanhandleBPout = "PO.SF.PL.Gas.PanhandleB.Pout";
    public const string GasVelocity = "PO.SF.PL.Gas.Vel";
    public const string GasDensity = "PO.SF.PL.Gas.Rho";
    public const string GasReynolds = "PO.SF.PL.Gas.Re";

    // ── Liquid Pipeline Functions ──
    public const string LiquidDeltaP = "PO.SF.PL.Liq.dP";
    /// <summary>
    /// Unlike the gas group, the liquid values carry no correlation name.
    /// </summary>
    public const string LiquidRate = "PO.SF.PL.Liq.Rate";
    public const string LiquidOutletPressure = "PO.SF.PL.Liq.Pout";
    public const string LiquidInletPressure = "PO.SF.PL.Liq.Pin";
    public const string LiquidVelocity = "PO.SF.PL.Liq.Vel";
    public const string LiquidReynolds = "PO.SF.PL.Liq.Re";

    // ── Shared ──
    public const string FrictionFactor = "PO.SF.PL.Ff";
}
