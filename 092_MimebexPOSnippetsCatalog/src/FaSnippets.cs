/*
 * Holds sample worksheet layouts for three flow-assurance calculations: hydrate inhibition,
 * erosional velocity and CO2 corrosion. Each is a SnippetDocument made of an id and rows of label,
 * example value and description.
 */
using System.Collections.Generic;

namespace Mimebex.PO.Snippets.Catalog
{
    internal static class FaSnippets
    {
        /// <summary>
        /// Each layout has two input rows and then a formula row. The formula's B1 and B2 point at
        /// the value in rows 1 and 2, so reordering or inserting input rows means rewriting the
        /// formula. The static initializer builds the array once, and every caller shares it.
        /// </summary>
        internal static IReadOnlyList<SnippetDocument> All { get; } = new[]
        {
            new SnippetDocument(
                id: "po.fn.fa.hydrate.qinj.meoh",
                layout: new[]
                {
                    new[] { "Qw", "50", "Water production rate [bbl/d]" },
                    new[] { "W", "25", "Required methanol concentration in the water phase [wt %]" },
                    new[] { "PO.FA.Hydrate.Qinj.MeOH", "=PO.FA.Hydrate.Qinj.MeOH(B1,B2)", "Methanol injection rate [gal/day]" }
                }),

            new SnippetDocument(
                id: "po.fn.fa.erosion.ve",
                layout: new[]
                {
                    new[] { "Rho_m", "10", "Gas-liquid mixture density [lb/ft3]" },
                    new[] { "C", "100", "Empirical C factor, continuous service" },
                    new[] { "PO.FA.Erosion.Ve", "=PO.FA.Erosion.Ve(B1,B2)", "Erosional velocity limit by API RP 14E [ft/s]" }
                }),

            new SnippetDocument(
                id: "po.fn.fa.corrosion.cr.co2",
                layout: new[]
                {
                    new[] { "T", "140", "Temperature [degF]" },
                    new[] { "pCO2", "15", "CO2 partial pressure [psi]" },
                    new[] { "PO.FA.Corrosion.CR.CO2", "=PO.FA.Corrosion.CR.CO2(B1,B2)", "CO2 corrosion rate by de Waard-Milliams [mm/yr]" }
                })
        };
    }
}
