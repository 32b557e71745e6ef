/*
 * Maps a well-model name string to a configured HorizontalWellModel, and maps a well kind back to
 * a name. Create checks the name, then dispatches on the two registered constants. Each private
 * builder checks whether closed-rectangle geometry must be absent or present before calling the
 * matching HorizontalWellModel constructor. NameOf and IsRegistered use the same two constants, so
 * all three members agree on one pair of names.
 */
using System;

namespace Mimebex.Engineering.PTA.HorizontalWell
{


    public static class HorizontalWellCatalog
    {
        public const string InfiniteReservoir = "InfiniteReservoirHorizontalWell";
        public const string FiniteReservoir = "FiniteReservoirHorizontalWell";

        public static HorizontalWellModel Create(
            string name,
            Models.Fluid fluid,
            Models.Well well,
            Models.Reservoir reservoir,
            double lw,
            double zw,
            Boundaries.ClosedRectangleGeometry? closedRectangle = null)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(name);

            // Matching is exact and case-sensitive. Any other non-blank name throws
            // UnknownStrategyException with the key "wellModel"; null, empty or whitespace names
            // have already thrown above.
            return name switch
            {
                InfiniteReservoir => CreateInfinite(fluid, well, reservoir, lw, zw, closedRectangle),
                FiniteReservoir => CreateFinite(fluid, well, reservoir, lw, zw, closedRectangle),
                _ => throw new UnknownStrategyException("wellModel", name),
            };
        }

        private static HorizontalWellModel CreateInfinite(
            Models.Fluid fluid,
            Models.Well well,
            Models.Reservoir reservoir,
            double lw,
            double zw,
            Boundaries.ClosedRectangleGeometry? closedRectangle)
        {
            // An infinite-reservoir model takes no boundary data, so passing any rectangle is
            // rejected rather than ignored.
            if (closedRectangle != null)
            {
                throw new ArgumentException(
                    "Well model 'InfiniteReservoirHorizontalWell' is infinite-reservoir; do not pass closed-rectangle geometry.",
                    nameof(closedRectangle));
            }

            return new HorizontalWellModel(fluid, well, reservoir, lw, zw);
        }

        private static HorizontalWellModel CreateFinite(
            Models.Fluid fluid,
            Models.Well well,
            Models.Reservoir reservoir,
            double lw,
            double zw,
            Boundaries.ClosedRectangleGeometry? closedRectangle)
        {
            // A null geometry throws here, before the constructor runs, so a finite model is never
            // built without boundary data.
            return new HorizontalWellModel(
                fluid, 
                well,
                reservoir, 
                lw, 
                zw,
                closedRectangle ?? throw new ArgumentException(
                    "Finite-reservoir horizontal well requires Xe, Ye, Xw, Yw.", 
                    nameof(closedRectangle)));
        }

        public static string NameOf(HorizontalWellKind kind)
        {
            HorizontalWellParameters.ValidateKind(kind);
            // After validation, any kind other than FiniteReservoir maps to the infinite-reservoir
            // name.
            return kind == HorizontalWellKind.FiniteReservoir ? FiniteReservoir : InfiniteReservoir;
        }

        public static bool IsRegistered(string name) =>
            name == InfiniteReservoir || name == FiniteReservoir;

    }
}
