/*
 * Provides sample worksheet layouts for inflow performance: vertical well productivity index,
 * composite Vogel rate, Joshi horizontal well index and non-Darcy gas rate. Each SnippetDocument
 * lists input rows of label, example value and description. A final row follows whose formula
 * passes the inputs' B cells in order. The Vogel layout's J row is described as coming from
 * PO.IPR.VW.PSS.PI, so its 0.93 stands for the result of that other layout.
 */
using System.Collections.Generic;
using System.Linq;

namespace Mimebex.PO.Snippets.Catalog
{
    internal static class IprSnippets
    {
        /// <summary>
        /// Arguments are positional. The non-Darcy layout has eleven inputs in rows 1 to 11, and
        /// its formula in row 12 names B1 through B11. A row inserted above the formula therefore
        /// shifts every reference after it. In the Vogel sample, the flowing pressure of 1500 is
        /// below the bubble point of 2114, while the average pressure of 3000 is above it. The
        /// drainage radius of 1490 and the wellbore radius of 0.354 recur across these layouts as
        /// shared example geometry.
        /// </summary>
        internal static IReadOnlyList<SnippetDocument> All { get; } = new[]
        {
            new SnippetDocument(
                id: "po.fn.ipr.vw.pss.pi",
                layout: new[]
                {
                    new[] { "K", "50", "Permeability [mD]" },
                    new[] { "h", "30", "Reservoir thickness [ft]" },
                    new[] { "Bl", "1.25", "Liquid formation volume factor [bbl/STB]" },
                    new[] { "Ul", "1.2", "Liquid viscosity [cP]" },
                    new[] { "Re", "1490", "Drainage radius, 160 acres [ft]" },
                    new[] { "Rw", "0.354", "Wellbore radius, 8.5 in hole [ft]" },
                    new[] { "S", "0", "Skin factor" },
                    new[] { "PO.IPR.VW.PSS.PI", "=PO.IPR.VW.PSS.PI(B1,B2,B3,B4,B5,B6,B7)", "Pseudosteady-state productivity index [bbl/(psi.d)]" }
                }),

            new SnippetDocument(
                id: "po.fn.ipr.vw.pss.rate.byvogel",
                layout: new[]
                {
                    new[] { "J", "0.93", "Productivity index above the bubble point, from PO.IPR.VW.PSS.PI [bbl/(psi.d)]" },
                    new[] { "P_average", "3000", "Average reservoir pressure [psi]" },
                    new[] { "Pwf", "1500", "Bottom-hole flowing pressure [psi]" },
                    new[] { "Pb", "2114", "Bubble point pressure [psi]" },
                    new[] { "PO.IPR.VW.PSS.Rate.ByVogel", "=PO.IPR.VW.PSS.Rate.ByVogel(B1,B2,B3,B4)", "Oil rate by the composite Vogel IPR [bbl/d]" }
                }),

            new SnippetDocument(
                id: "po.fn.ipr.hw.ss.pi.byjoshi",
                layout: new[]
                {
                    new[] { "L", "2000", "Horizontal length [ft]" },
                    new[] { "Rw", "0.354", "Wellbore radius [ft]" },
                    new[] { "Re", "1490", "Drainage radius of the horizontal well [ft]" },
                    new[] { "h", "30", "Reservoir thickness [ft]" },
                    new[] { "Kz", "5", "Vertical permeability [mD]" },
                    new[] { "Kxy", "50", "Horizontal permeability [mD]" },
                    new[] { "Bl", "1.25", "Liquid formation volume factor [bbl/STB]" },
                    new[] { "Ul", "1.2", "Liquid viscosity [cP]" },
                    new[] { "PO.IPR.HW.SS.PI.ByJoshi", "=PO.IPR.HW.SS.PI.ByJoshi(B1,B2,B3,B4,B5,B6,B7,B8)", "Steady-state productivity index by Joshi [STB/(psi.d)]" }
                }),

            new SnippetDocument(
                id: "po.fn.ipr.gw.pss.rate.nondarcy",
                layout: new[]
                {
                    new[] { "K", "5", "Permeability [mD]" },
                    new[] { "h", "40", "Reservoir thickness [ft]" },
                    new[] { "P_average", "3500", "Average reservoir pressure [psi]" },
                    new[] { "Pwf", "2000", "Bottom-hole flowing pressure [psi]" },
                    new[] { "Z", "0.89", "Gas compressibility factor" },
                    new[] { "Ug", "0.02", "Gas viscosity [cP]" },
                    new[] { "Re", "1490", "Drainage radius [ft]" },
                    new[] { "Rw", "0.354", "Wellbore radius [ft]" },
                    new[] { "S", "0", "Skin factor" },
                    new[] { "T_degR", "659.67", "Reservoir temperature, 200 degF [degR]" },
                    new[] { "D", "0.0001", "Non-Darcy coefficient [D/mscf]" },
                    new[] { "PO.IPR.GW.PSS.Rate.NonDarcy", "=PO.IPR.GW.PSS.Rate.NonDarcy(B1,B2,B3,B4,B5,B6,B7,B8,B9,B10,B11)", "Stabilized gas rate with non-Darcy flow [mscf/d]" }
                })
        };
    }
}
