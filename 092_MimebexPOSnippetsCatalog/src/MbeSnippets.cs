/*
 * Supplies sample layouts for material balance. One estimates gas in place by p/z from five scalar
 * inputs; the other fits oil in place by regression over a small table.
 */
using System;
using System.Collections.Generic;

namespace Mimebex.PO.Snippets.Catalog
{
    internal static class MbeSnippets
    {
        /// <summary>
        /// The regression layout is a table rather than label rows. Row 1 holds headings, rows 2 to
        /// 7 hold six F and Et pairs, Array.Empty leaves row 8 blank, and row 9's formula reads
        /// A2:A7 and B2:B7. Adding a data pair means widening both ranges and moving the blank and
        /// formula rows down.
        /// </summary>
        internal static IReadOnlyList<SnippetDocument> All { get; } = new[]
        {
            new SnippetDocument(
                id: "po.fn.mbe.gas.ogip",
                layout: new[]
                {
                    new[] { "P", "2500", "Current reservoir pressure [psi]" },
                    new[] { "z", "0.86", "Current gas compressibility factor" },
                    new[] { "Pi", "4000", "Initial reservoir pressure [psi]" },
                    new[] { "zi", "0.9", "Initial gas compressibility factor" },
                    new[] { "Gp", "15000000000", "Cumulative gas production [scf]" },
                    new[] { "PO.MBE.Gas.OGIP", "=PO.MBE.Gas.OGIP(B1,B2,B3,B4,B5)", "Original gas in place by p/z [scf]" }
                }),

            new SnippetDocument(
                id: "po.fn.mbe.oil.ooip.reg",
                layout: new[]
                {
                    new[] { "F [bbl]", "Et [bbl/STB]" },
                    new[] { "87900", "0.0035" },
                    new[] { "179200", "0.0072" },
                    new[] { "276100", "0.0110" },
                    new[] { "376400", "0.0151" },
                    new[] { "474800", "0.0189" },
                    new[] { "573900", "0.0230" },
                    Array.Empty<string>(),
                    new[] { "PO.MBE.Oil.OOIP.Reg", "=PO.MBE.Oil.OOIP.Reg(A2:A7,B2:B7)", "Original oil in place, least squares through the origin [STB]" }
                })
        };
    }
}
