/*
 * Provides sample layouts for special core analysis: Corey water and oil relative permeability and
 * the Leverett J-function.
 */
using System.Collections.Generic;

namespace Mimebex.PO.Snippets.Catalog
{
    internal static class ScalSnippets
    {
        /// <summary>
        /// The two Corey layouts share Sw 0.5, Swi 0.2 and Sorw 0.25. The sample saturation
        /// therefore lies between Swi and 1 - 0.25 = 0.75, so both results can be compared at the
        /// same point. Each Corey formula sits in row 6 and passes B1 to B5 in row order. The
        /// J-function's contact angle of 30 is entered in degrees, as its [dega] unit states, not
        /// in radians. Its formula likewise reads B1 to B5 from row 6.
        /// </summary>
        internal static IReadOnlyList<SnippetDocument> All { get; } = new[]
        {
            new SnippetDocument(
                id: "po.fn.scal.corey.krw",
                layout: new[]
                {
                    new[] { "Sw", "0.5", "Water saturation" },
                    new[] { "Swi", "0.2", "Irreducible water saturation" },
                    new[] { "Sorw", "0.25", "Residual oil saturation to water" },
                    new[] { "Krw_Sorw", "0.3", "Water relative permeability end point" },
                    new[] { "Nw", "3", "Corey water exponent" },
                    new[] { "PO.SCAL.Corey.Krw", "=PO.SCAL.Corey.Krw(B1,B2,B3,B4,B5)", "Water relative permeability" }
                }),

            new SnippetDocument(
                id: "po.fn.scal.corey.krow",
                layout: new[]
                {
                    new[] { "Sw", "0.5", "Water saturation" },
                    new[] { "Swi", "0.2", "Irreducible water saturation" },
                    new[] { "Sorw", "0.25", "Residual oil saturation to water" },
                    new[] { "Krow_Swi", "0.9", "Oil relative permeability end point" },
                    new[] { "No", "2", "Corey oil exponent" },
                    new[] { "PO.SCAL.Corey.Krow", "=PO.SCAL.Corey.Krow(B1,B2,B3,B4,B5)", "Oil relative permeability" }
                }),

            new SnippetDocument(
                id: "po.fn.scal.leverett.j",
                layout: new[]
                {
                    new[] { "Pc", "5", "Capillary pressure [psi]" },
                    new[] { "K", "100", "Permeability [mD]" },
                    new[] { "porosity", "0.2", "Porosity" },
                    new[] { "IFT", "30", "Oil-water interfacial tension [dyne/cm]" },
                    new[] { "theta", "30", "Contact angle [dega]" },
                    new[] { "PO.SCAL.Leverett.J", "=PO.SCAL.Leverett.J(B1,B2,B3,B4,B5)", "Leverett J-function" }
                })
        };
    }
}
