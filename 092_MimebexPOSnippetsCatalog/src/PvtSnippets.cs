/*
 * Holds sample layouts for oil, gas and water property correlations, each made of label, value and
 * description rows that end with the function's formula row. Some layouts chain functions inside
 * the sheet. In those, an intermediate row's B cell is itself a formula, and the final formula
 * reads that cell instead of a typed value.
 */
using System.Collections.Generic;
using System.Linq;

namespace Mimebex.PO.Snippets.Catalog
{
    /// <summary>
    /// Every document's rows are positional: a formula names cells such as B4, so moving a row
    /// changes which value a later formula reads.
    /// </summary>
    internal static class PvtSnippets
    {
        /// <summary>
        /// In the z-factor layout, rows 4 and 5 compute Ppc and Tpc from the gravity in B1. Row 6
        /// divides pressure B2 by B4, and row 7 converts B3 from degF to degR before dividing by
        /// B5. With T at 200 degF, Tpr is 659.67 over Tpc, the same 659.67 degR the gas viscosity
        /// layout enters directly; that layout's Z of 0.905 is described as coming from the
        /// z-factor function. The live oil viscosity formula passes B4 (Rs) first and B3 (dead oil
        /// viscosity computed from B1 and B2) second, the reverse of row order.
        /// </summary>
        internal static IReadOnlyList<SnippetDocument> All { get; } = new[]
        {
            new SnippetDocument(
                id: "po.fn.pvt.pb.bystanding",
                layout: new[]
                {
                    new[] { "SG_gas", "0.75", "Gas specific gravity" },
                    new[] { "API", "35", "Oil gravity [dAPI]" },
                    new[] { "Rs", "500", "Solution gas-oil ratio [SCF/STB]" },
                    new[] { "T", "180", "Temperature [degF]" },
                    new[] { "PO.PVT.Pb.ByStanding", "=PO.PVT.Pb.ByStanding(B1,B2,B3,B4)", "Bubble point pressure by Standing (1947), [psi]" }
                }),

            new SnippetDocument(
                id: "po.fn.pvt.rs.bystanding",
                layout: new[]
                {
                    new[] { "SG_gas", "0.75", "Gas specific gravity" },
                    new[] { "API", "35", "Oil gravity [dAPI]" },
                    new[] { "P", "1500", "Pressure, below the bubble point [psi]" },
                    new[] { "T_degF", "180", "Temperature [degF]" },
                    new[] { "PO.PVT.Rs.ByStanding", "=PO.PVT.Rs.ByStanding(B1,B2,B3,B4)", "Solution gas-oil ratio by Standing, P <= Pb [SCF/STB]" }
                }),

            new SnippetDocument(
                id: "po.fn.pvt.bo.sat.bystanding",
                layout: new[]
                {
                    new[] { "SG_gas", "0.75", "Gas specific gravity" },
                    new[] { "API", "35", "Oil gravity [dAPI]" },
                    new[] { "Rs", "500", "Solution gas-oil ratio, at the bubble point [SCF/STB]" },
                    new[] { "T_degF", "180", "Temperature [degF]" },
                    new[] { "PO.PVT.Bo.Sat.ByStanding", "=PO.PVT.Bo.Sat.ByStanding(B1,B2,B3,B4)", "Oil formation volume factor by Standing, P <= Pb [bbl/STB]" }
                }),

            new SnippetDocument(
                id: "po.fn.pvt.uo.sat.bybeggsrobinson",
                layout: new[]
                {
                    new[] { "API", "35", "Oil gravity [dAPI]" },
                    new[] { "T_degF", "180", "Temperature [degF]" },
                    new[] { "Uo_dead", "=PO.PVT.Uo.Dead.ByBeal(B1,B2)", "Dead oil viscosity by Beal [cP]" },
                    new[] { "Rs", "500", "Solution gas-oil ratio [SCF/STB]" },
                    new[] { "PO.PVT.Uo.Sat.ByBeggsRobinson", "=PO.PVT.Uo.Sat.ByBeggsRobinson(B4,B3)", "Live oil viscosity by Beggs and Robinson, P <= Pb [cP]" }
                }),

            new SnippetDocument(
                id: "po.fn.pvt.ppc.bysutton",
                layout: new[]
                {
                    new[] { "SG_gas", "0.65", "Gas specific gravity" },
                    new[] { "PO.PVT.Ppc.BySutton", "=PO.PVT.Ppc.BySutton(B1)", "Pseudo-critical pressure by Sutton [psi]" }
                }),

            new SnippetDocument(
                id: "po.fn.pvt.tpc.bysutton",
                layout: new[]
                {
                    new[] { "SG_gas", "0.65", "Gas specific gravity" },
                    new[] { "PO.PVT.Tpc.BySutton", "=PO.PVT.Tpc.BySutton(B1)", "Pseudo-critical temperature by Sutton [degR]" }
                }),

            new SnippetDocument(
                id: "po.fn.pvt.z.bydak",
                layout: new[]
                {
                    new[] { "SG_gas", "0.65", "Gas specific gravity" },
                    new[] { "P", "3000", "Pressure [psi]" },
                    new[] { "T_degF", "200", "Temperature [degF]" },
                    new[] { "Ppc", "=PO.PVT.Ppc.BySutton(B1)", "Pseudo-critical pressure by Sutton [psi]" },
                    new[] { "Tpc", "=PO.PVT.Tpc.BySutton(B1)", "Pseudo-critical temperature by Sutton [degR]" },
                    new[] { "Ppr", "=B2/B4", "Pseudo-reduced pressure" },
                    new[] { "Tpr", "=(B3+459.67)/B5", "Pseudo-reduced temperature" },
                    new[] { "PO.PVT.Z.ByDAK", "=PO.PVT.Z.ByDAK(B6,B7)", "Gas compressibility factor by Dranchuk and Abou-Kassem" }
                }),

            new SnippetDocument(
                id: "po.fn.pvt.ug.bylge",
                layout: new[]
                {
                    new[] { "Z", "0.905", "Gas compressibility factor, from PO.PVT.Z.ByDAK" },
                    new[] { "SG_gas", "0.65", "Gas specific gravity" },
                    new[] { "P", "3000", "Pressure [psi]" },
                    new[] { "T_degR", "659.67", "Temperature, 200 degF [degR]" },
                    new[] { "PO.PVT.Ug.ByLGE", "=PO.PVT.Ug.ByLGE(B1,B2,B3,B4)", "Gas viscosity by Lee, Gonzalez and Eakin [cP]" }
                }),

            new SnippetDocument(
                id: "po.fn.pvt.bw.bymccain",
                layout: new[]
                {
                    new[] { "P", "3000", "Pressure [psi]" },
                    new[] { "T_degF", "200", "Temperature [degF]" },
                    new[] { "PO.PVT.Bw.ByMcCain", "=PO.PVT.Bw.ByMcCain(B1,B2)", "Water formation volume factor by McCain [bbl/STB]" }
                })
        };
    }
}
