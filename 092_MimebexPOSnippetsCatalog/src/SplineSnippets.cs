/*
 * Gives one sample layout that reads a Bo table at a chosen pressure by natural cubic spline.
 */
using System;
using System.Collections.Generic;

namespace Mimebex.PO.Snippets.Catalog
{
    internal static class SplineSnippets
    {
        /// <summary>
        /// Row 1 holds headings, rows 2 to 5 hold the four knots, and row 6 is empty. Row 7 holds
        /// the query 1250, which falls between the knots at 1000 and 1500. The formula's A2:A5,
        /// B2:B5 and B7 depend on exactly this placement.
        /// </summary>
        internal static IReadOnlyList<SnippetDocument> All { get; } = new[]
        {
            new SnippetDocument(
                id: "po.fn.spline.cubic.interp",
                layout: new[]
                {
                    new[] { "P [psi]", "Bo [bbl/STB]" },
                    new[] { "500", "1.105" },
                    new[] { "1000", "1.148" },
                    new[] { "1500", "1.193" },
                    new[] { "2000", "1.240" },
                    Array.Empty<string>(),
                    new[] { "t", "1250", "Pressure to read the table at [psi]" },
                    new[] { "PO.Spline.Cubic.Interp", "=PO.Spline.Cubic.Interp(A2:A5,B2:B5,B7)", "Bo at that pressure, natural cubic spline [bbl/STB]" }
                })
        };
    }
}
