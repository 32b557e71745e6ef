/*
 * Turns catalog name strings into FracturedVerticalModel instances, checking that the optional
 * closed-rectangle geometry and FCD arguments suit the chosen entry before calling one of the
 * model's two constructors. Create dispatches on the name to three private builders; the
 * uniform-flux and infinite-conductivity entries share one builder and differ only in the kind
 * passed. NameOf maps a kind back to a name, and IsRegistered tests a name against the four
 * constants.
 */
using Mimebex.Engineering.PTA.Models;

namespace Mimebex.Engineering.PTA.FracturedVertical;

/// <summary>Stable model names for the fractured-vertical family.</summary>
public static class FracturedVerticalCatalog
{
    /// <summary>
    /// UniformFlux and UniformFluxClosedRectangle both build kind UniformFlux and differ only in
    /// whether geometry is supplied, so NameOf, which sees only the kind, never returns the
    /// closed-rectangle name.
    /// </summary>
    public const string UniformFlux = "UniformFluxVerticalFracture";
    public const string InfiniteConductivity = "InfiniteConductivityVerticalFracture";
    public const string FiniteConductivity = "FiniteConductivityVerticalFracture";
    public const string UniformFluxClosedRectangle = "UniformFluxVerticalFractureClosedRectangle";

    /// <summary>Create a fractured-vertical model by catalog name.</summary>
    public static FracturedVerticalModel Create(
        string name,
        Fluid fluid,
        Well well,
        Reservoir reservoir,
        double xf,
        Boundaries.ClosedRectangleGeometry? closedRectangle = null,
        double? fcd = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        // Matching uses the exact, case-sensitive constants; any other name throws
        // UnknownStrategyException tagged "wellModel".
        return name switch
        {
            UniformFlux => CreateInfinite(name, fluid, well, reservoir, FracturedVerticalKind.UniformFlux, xf, closedRectangle, fcd),
            InfiniteConductivity => CreateInfinite(name, fluid, well, reservoir, FracturedVerticalKind.InfiniteConductivity, xf, closedRectangle, fcd),
            FiniteConductivity => CreateFinite(fluid, well, reservoir, xf, closedRectangle, fcd),
            UniformFluxClosedRectangle => CreateBoxedUniformFlux(fluid, well, reservoir, xf, closedRectangle, fcd),
            _ => throw new UnknownStrategyException("wellModel", name),
        };
    }

    private static FracturedVerticalModel CreateInfinite(
        string name,
        Fluid fluid,
        Well well,
        Reservoir reservoir,
        FracturedVerticalKind kind,
        double xf,
        Boundaries.ClosedRectangleGeometry? closedRectangle,
        double? fcd)
    {
        // Geometry or FCD passed to an infinite-acting entry throws instead of being dropped.
        if (closedRectangle is not null)
            throw new ArgumentException(
                $"Well model '{name}' is infinite-reservoir; do not pass closed-rectangle geometry.",
                nameof(closedRectangle));
        if (fcd is not null)
            throw new ArgumentException(
                $"Well model '{name}' does not take FCD. Use '{FiniteConductivity}'.",
                nameof(fcd));
        // Takes the constructor overload without geometry; fcd is null here, which that
        // constructor requires for non-finite kinds.
        return new FracturedVerticalModel(fluid, well, reservoir, kind, xf);
    }

    private static FracturedVerticalModel CreateFinite(
        Fluid fluid,
        Well well,
        Reservoir reservoir,
        double xf,
        Boundaries.ClosedRectangleGeometry? closedRectangle,
        double? fcd)
    {
        // Finite conductivity rejects geometry and requires FCD; the model constructor then checks
        // the FCD range again through ValidateFcd.
        if (closedRectangle is not null)
            throw new ArgumentException(
                "Finite-conductivity VF in a closed rectangle is deferred.",
                nameof(closedRectangle));
        if (fcd is null)
            throw new ArgumentException(
                $"Finite-conductivity VF requires FCD = kf wf / (k xf).",
                nameof(fcd));
        return new FracturedVerticalModel(fluid, well, reservoir, FracturedVerticalKind.FiniteConductivity, xf, fcd);
    }

    private static FracturedVerticalModel CreateBoxedUniformFlux(
        Fluid fluid,
        Well well,
        Reservoir reservoir,
        double xf,
        Boundaries.ClosedRectangleGeometry? closedRectangle,
        double? fcd)
    {
        // The FCD check runs before the geometry null check, so a call missing geometry and also
        // passing FCD reports the FCD error.
        if (fcd is not null)
            throw new ArgumentException(
                "Uniform-flux VF in a closed rectangle does not take FCD.",
                nameof(fcd));
        // Picks the geometry overload, which also requires the geometry's r_w to match the well's
        // and the fracture to fit the rectangle.
        return new FracturedVerticalModel(
            fluid, well, reservoir, FracturedVerticalKind.UniformFlux, xf,
            closedRectangle ?? throw new ArgumentException(
                "Uniform-flux VF in a closed rectangle requires Xe, Ye, Xw, Yw.",
                nameof(closedRectangle)));
    }

    /// <summary>Stable catalog name for a built-in vertical-fracture kind.</summary>
    public static string NameOf(FracturedVerticalKind kind)
    {
        // ValidateKind throws for any value other than the three defined kinds, so the discard arm
        // only ever maps UniformFlux.
        FracturedVerticalParameters.ValidateKind(kind);
        return kind switch
        {
            FracturedVerticalKind.InfiniteConductivity => InfiniteConductivity,
            FracturedVerticalKind.FiniteConductivity => FiniteConductivity,
            _ => UniformFlux,
        };
    }

    /// <summary>Whether <paramref name="name"/> matches a built-in fractured-vertical catalog entry.</summary>
    public static bool IsRegistered(string name) =>
        name == UniformFlux
        || name == InfiniteConductivity
        || name == FiniteConductivity
        || name == UniformFluxClosedRectangle;
}
