/*
 * Gives one sample layout for dimensionless fracture conductivity. Its four input rows are
 * followed by a formula row that passes B1 to B4 in row order, so the rows must keep the
 * function's argument order.
 */
using System.Collections.Generic;

namespace Mimebex.PO.Snippets.Catalog
{
    internal static class FracSnippets
    {
        internal static IReadOnlyList<SnippetDocument> All { get; } = new[]
        {
            new SnippetDocument(
                id: "po.fn.frac.well.cfd",
                layout: new[]
                {
                    new[] { "Kf", "40000", "Propped fracture permeability under closure stress [mD]" },
                    new[] { "W", "0.02", "Propped fracture width, about 1/4 in [ft]" },
                    new[] { "K", "0.1", "Reservoir permeability [mD]" },
                    new[] { "Xf", "300", "Fracture half-length [ft]" },
                    new[] { "PO.FRAC.Well.Cfd", "=PO.FRAC.Well.Cfd(B1,B2,B3,B4)", "Dimensionless fracture conductivity" }
                })
        };
    }
}
