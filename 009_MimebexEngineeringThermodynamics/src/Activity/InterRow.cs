/*
 * Carries one parsed pair row from the table: the two component names as written, their resolved
 * names, and the type and numeric columns for three coefficient sets. NeqSimInterTable builds each
 * row and keys it by the resolved names. The resolver then reads only the fields that match the
 * requested column set.
 */
namespace Mimebex.Engineering.Thermodynamics.Activity
{
    /// <summary>
    /// One INTER.csv pair row: the source names, their resolved component names, and every
    /// activity coefficient set the source carries for the pair.
    /// </summary>
    internal readonly struct InterRow
    {
        /// <summary>
        /// Values are stored as given. The parser has already turned empty numeric cells into zero,
        /// so a zero here cannot be told apart from a blank cell.
        /// </summary>
        public InterRow(string comp1, string comp2, string canonical1, string canonical2, string hvType,
            double hvAlpha, double hvGij, double hvGji, double hvGijT, double hvGjiT, string wsType,
            double nrtlAlpha, double nrtlGij, double nrtlGji, double wsGijT, double wsGjiT, double wsKij)
        {
            Comp1 = comp1;
            Comp2 = comp2;
            Canonical1 = canonical1;
            Canonical2 = canonical2;
            HvType = hvType;
            HvAlpha = hvAlpha;
            HvGij = hvGij;
            HvGji = hvGji;
            HvGijT = hvGijT;
            HvGjiT = hvGjiT;
            WsType = wsType;
            NrtlAlpha = nrtlAlpha;
            NrtlGij = nrtlGij;
            NrtlGji = nrtlGji;
            WsGijT = wsGijT;
            WsGjiT = wsGjiT;
            WsKij = wsKij;
        }

        public string Comp1 { get; }
        public string Comp2 { get; }
        public string Canonical1 { get; }
        public string Canonical2 { get; }
        public string HvType { get; }
        public double HvAlpha { get; }
        public double HvGij { get; }
        public double HvGji { get; }
        public double HvGijT { get; }
        public double HvGjiT { get; }
        public string WsType { get; }
        public double NrtlAlpha { get; }
        public double NrtlGij { get; }
        public double NrtlGji { get; }
        public double WsGijT { get; }
        public double WsGjiT { get; }
        public double WsKij { get; }
    }
}
