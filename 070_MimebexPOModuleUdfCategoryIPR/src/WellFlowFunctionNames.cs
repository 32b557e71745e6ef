/*
 * Holds the dotted names passed as UnicodeName to the ExcelUDF attributes of the IPR wrapper
 * classes, grouped by category in comments.
 */
namespace Mimebex.PO.Module.Udf.Category.IPR
{
    /// <summary>
    /// Members are const because attribute arguments must be compile-time constants. Const values
    /// are also copied into any assembly that references them at build time, so changing a value
    /// requires those assemblies to be rebuilt.
    /// </summary>
    public static class WellFlowFunctionNames
    {
        // Pseudo-steady-state category
        public const string IprPssGasRate = "PO.IPR.GW.PSS.Rate";
        public const string IprPssGasRateNonDarcy = "PO.IPR.GW.PSS.Rate.NonDarcy";
        /// <summary>
        /// Differs from WellTimeToPssOil only in having a GW segment where that one has VW; every
        /// value in this class is distinct.
        /// </summary>
        public const string WellTimeToPssGas = "PO.IPR.GW.PSS.Time";
        public const string WellNonDarcyCoef = "PO.IPR.GW.D";
        /// <summary>
        /// The ByVogel, ByFetkovich and ByKlins suffixes distinguish method variants from the plain
        /// Rate name of the same flow regime.
        /// </summary>
        public const string IprVogelPssRate = "PO.IPR.VW.PSS.Rate.ByVogel";
        public const string IprPssRate = "PO.IPR.VW.PSS.Rate";
        public const string IprFetkovichPssRate = "PO.IPR.VW.PSS.Rate.ByFetkovich";
        public const string IprFetkovichPssAof = "PO.IPR.VW.PSS.AOF.ByFetkovich";
        public const string IprKlinsPssRate = "PO.IPR.VW.PSS.Rate.ByKlins";
        public const string IprKlinsExponent = "PO.IPR.VW.Klins.d";
        public const string WellTimeToPssOil = "PO.IPR.VW.PSS.Time";
        public const string IprPssPi = "PO.IPR.VW.PSS.PI";

        // Transient-flow category
        public const string IprVogelTfRate = "PO.IPR.VW.TF.Rate.ByVogel";
        public const string IprTfRate = "PO.IPR.VW.TF.Rate";
        public const string IprTfPi = "PO.IPR.VW.TF.PI";

        // Steady-state category
        public const string IprVogelSsRate = "PO.IPR.VW.SS.Rate.ByVogel";
        public const string IprSsRate = "PO.IPR.VW.SS.Rate";
        public const string IprSsPi = "PO.IPR.VW.SS.PI";

        // Horizontal-well inflow companion functions
        public const string IprBorisovPi = "PO.IPR.HW.SS.PI.ByBorisov";
        public const string IprGrjPi = "PO.IPR.HW.SS.PI.ByGRJ";
        public const string IprJoshiPi = "PO.IPR.HW.SS.PI.ByJoshi";
        public const string IprRenardDupuyPi = "PO.IPR.HW.SS.PI.ByRenardDupuy";
        public const string IprEconomidesPi = "PO.IPR.HW.SS.PI.ByEconomides";
        public const string IprEconomidesCenteredPi = "PO.IPR.HW.SS.PI.ByEconomides.Centered";
        public const string IprBabuOdehPi = "PO.IPR.HW.PSS.PI.ByBabuOdeh";
        public const string IprBabuOdeh2Pi = "PO.IPR.HW.PSS.PI.ByBabuOdeh.Centered";

        /// <summary>
        /// PO.IPR.Re and PO.IPR.Rwa carry neither a well-type segment nor a flow-regime segment.
        /// </summary>
        public const string WellDrainRadius = "PO.IPR.Re";
        public const string WellDrainAreaHorRect = "PO.IPR.HW.DrainArea.Rect";
        public const string WellDrainAreaHorEllipse = "PO.IPR.HW.DrainArea.Ellipse";
        public const string WellEffRadius = "PO.IPR.Rwa";
        public const string IprEconomidesShapeFactor = "PO.IPR.HW.SS.Ch.ByEconomides";
    }
}
