/*
 * Gives sample layouts that turn field-unit test data into dimensionless time and dimensionless
 * pressure.
 */
using System.Collections.Generic;

namespace Mimebex.PO.Snippets.Catalog
{
    internal static class PtaSnippets
    {
        /// <summary>
        /// Both layouts use one label, value and description per row, with the formula in the row
        /// after the last input. tD reads B1 to B6 from row 7, and PD reads B1 to B7 from row 8.
        /// The PD sample sets the flowing pressure of 2600 below the initial pressure of 3000, a
        /// 400 psi drawdown. Its K 50, Ul 1.2 and B 1.25 are the same values the inflow samples
        /// use.
        /// </summary>
        internal static IReadOnlyList<SnippetDocument> All { get; } = new[]
        {
            new SnippetDocument(
                id: "po.fn.pta.todim.td",
                layout: new[]
                {
                    new[] { "t", "10", "Elapsed time [h]" },
                    new[] { "K", "50", "Permeability [mD]" },
                    new[] { "porosity", "0.2", "Porosity" },
                    new[] { "Ul", "1.2", "Viscosity [cP]" },
                    new[] { "Ct", "0.000015", "Total compressibility [1/psi]" },
                    new[] { "Rw", "0.354", "Wellbore radius [ft]" },
                    new[] { "PO.PTA.ToDim.tD", "=PO.PTA.ToDim.tD(B1,B2,B3,B4,B5,B6)", "Dimensionless time" }
                }),

            new SnippetDocument(
                id: "po.fn.pta.todim.pd",
                layout: new[]
                {
                    new[] { "P", "2600", "Flowing pressure [psi]" },
                    new[] { "Pi", "3000", "Initial reservoir pressure [psi]" },
                    new[] { "q", "500", "Surface rate [bbl/d]" },
                    new[] { "K", "50", "Permeability [mD]" },
                    new[] { "h", "30", "Net pay thickness [ft]" },
                    new[] { "B", "1.25", "Formation volume factor [bbl/STB]" },
                    new[] { "Ul", "1.2", "Viscosity [cP]" },
                    new[] { "PO.PTA.ToDim.PD", "=PO.PTA.ToDim.PD(B1,B2,B3,B4,B5,B6,B7)", "Dimensionless pressure" }
                })
        };
    }
}
