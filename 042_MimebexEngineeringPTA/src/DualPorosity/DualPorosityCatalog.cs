using Mimebex.Engineering.PTA.Models;

namespace Mimebex.Engineering.PTA.DualPorosity;

/// <summary>
/// Named construction of a dual-porosity model and the forms it offers, so that a reservoir model chosen by name can be
/// composed without the application knowing the concrete type.
/// </summary>
public static class DualPorosityCatalog
{
    /// <summary>The registered name of the pseudosteady-state kind.</summary>
    public const string PseudosteadyState = "DualPorosityPseudosteadyState";

    /// <summary>The registered name of the transient kind.</summary>
    public const string Transient = "DualPorosityTransient";

    /// <summary>The registered name of the slab-block matrix geometry.</summary>
    public const string Slabs = "Slabs";

    /// <summary>The registered name of the spherical block matrix geometry.</summary>
    public const string Spheres = "Spheres";

    /// <summary>Builds a dual-porosity model for a registered reservoir model name, with its diffusion parameters.</summary>
    /// <param name="name">One of <see cref="PseudosteadyState"/> or <see cref="Transient"/>.</param>
    /// <param name="fluid">The produced fluid.</param>
    /// <param name="well">The vertical well.</param>
    /// <param name="reservoir">The reservoir.</param>
    /// <param name="omega">The fracture storativity ratio, 0 to 1.</param>
    /// <param name="lambda">The interporosity flow coefficient.</param>
    /// <param name="geometry">The matrix block geometry. Defaults to slabs.</param>
    /// <exception cref="UnknownStrategyException"><paramref name="name"/> is not a registered reservoir model name.</exception>
    public static DualPorosityModel Create(string name, Fluid fluid, Well well, Reservoir reservoir, double omega,
        double lambda, DualPorosityMatrixGeometry geometry = DualPorosityMatrixGeometry.Slabs)
    {
        // A null, empty or whitespace name fails here with an argument exception, not with
        // UnknownStrategyException.
        ArgumentException.ThrowIfNullOrWhiteSpace(name);

        // The switch compares names exactly and case-sensitively, so "dualporositytransient" is
        // not registered.
        DualPorosityKind kind = name switch
        {
            PseudosteadyState => DualPorosityKind.PseudosteadyState,
            Transient => DualPorosityKind.Transient,
            _ => throw new UnknownStrategyException("reservoirModel", name),
        };

        // Only the name is checked here. Omega, lambda and geometry are passed on as given.
        return new DualPorosityModel(fluid, well, reservoir, omega, lambda, kind, geometry);
    }

    /// <summary>The registered name of a kind.</summary>
    public static string NameOf(DualPorosityKind kind)
    {
        // Without this check, any kind other than Transient, including a value outside the enum,
        // would be given the pseudosteady-state name.
        DualPorosityParameters.ValidateKind(kind);
        return kind == DualPorosityKind.Transient ? Transient : PseudosteadyState;
    }

    /// <summary><see langword="true"/> when the name is a registered dual-porosity reservoir model.</summary>
    public static bool IsRegistered(string name) => name == PseudosteadyState || name == Transient;

    /// <summary>
    /// The geometry a registered name denotes; an empty or whitespace name reads as <see cref="DualPorosityMatrixGeometry.Slabs"/>.
    /// </summary>
    /// <exception cref="UnknownStrategyException"><paramref name="name"/> is not one of <see cref="Slabs"/> or <see cref="Spheres"/>.</exception>
    public static DualPorosityMatrixGeometry ParseGeometry(string name)
    {
        // Matching is ordinal, so "slabs" in lower case is rejected. A blank name gives slabs, the
        // same default Create uses.
        if (string.IsNullOrWhiteSpace(name) || string.Equals(name, Slabs, StringComparison.Ordinal))
            return DualPorosityMatrixGeometry.Slabs;
        if (string.Equals(name, Spheres, StringComparison.Ordinal))
            return DualPorosityMatrixGeometry.Spheres;

        throw new UnknownStrategyException("geometry", name);
    }

    /// <summary>The registered name of a geometry.</summary>
    public static string GeometryName(DualPorosityMatrixGeometry geometry)
    {
        // Without this check, any value other than Spheres, including one outside the enum, would
        // be named Slabs.
        DualPorosityParameters.ValidateGeometryValue(geometry);
        return geometry == DualPorosityMatrixGeometry.Spheres ? Spheres : Slabs;
    }
}
