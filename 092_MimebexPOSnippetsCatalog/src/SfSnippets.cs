/*
 * Gives sample layouts for surface facilities: liquid rate through a wellhead choke by Gilbert and
 * gas rate along a pipeline by Weymouth.
 */
using System.Collections.Generic;

namespace Mimebex.PO.Snippets.Catalog
{
    internal static class SfSnippets
    {
        /// <summary>
        /// Both use label, value and description rows with the formula in the row after the inputs.
        /// Gilbert reads B1 to B3 from row 4, and Weymouth reads B1 to B8 from row 9. The Weymouth
        /// sample runs from an inlet of 1000 psi to an outlet of 800 psi, a 200 psi drop. The choke
        /// diameter of 0.5 in equals 32/64 in.
        /// </summary>
        internal static IReadOnlyList<SnippetDocument> All { get; } = new[]
        {
            new SnippetDocument(
                id: "po.fn.sf.ch.gilbert.rate",
                layout: new[]
                {
                    new[] { "Pwh", "250", "Wellhead pressure [psi]" },
                    new[] { "d_choke", "0.5", "Choke diameter, 32/64 in [in]" },
                    new[] { "GLR", "500", "Gas-liquid ratio [SCF/STB]" },
                    new[] { "PO.SF.CH.Gilbert.Rate", "=PO.SF.CH.Gilbert.Rate(B1,B2,B3)", "Liquid rate through the choke by Gilbert [bbl/d]" }
                }),

            new SnippetDocument(
                id: "po.fn.sf.pl.gas.weymouth.rate",
                layout: new[]
                {
                    new[] { "P_in", "1000", "Inlet pressure [psi]" },
                    new[] { "P_out", "800", "Outlet pressure [psi]" },
                    new[] { "pipe_ID", "11.938", "Inner diameter, 12 in standard [in]" },
                    new[] { "pipe_length", "20", "Pipeline length [mi]" },
                    new[] { "SG_gas", "0.65", "Gas specific gravity" },
                    new[] { "T", "60", "Average temperature [degF]" },
                    new[] { "Z", "0.9", "Gas compressibility factor" },
                    new[] { "E", "0.92", "Pipeline efficiency" },
                    new[] { "PO.SF.PL.Gas.Weymouth.Rate", "=PO.SF.PL.Gas.Weymouth.Rate(B1,B2,B3,B4,B5,B6,B7,B8)", "Gas flow rate by Weymouth [mmscf/d]" }
                })
        };
    }
}
