namespace Mimebex.Engineering.Thermodynamics.Experiments;

/// <summary>Where the optimum of a separator-pressure search lies on its bracket.</summary>
public enum SeparatorOptimumShape
{
    /// <summary>A clear optimum inside the bracket.</summary>
    Interior,

    /// <summary>The optimum is the low end of the bracket.</summary>
    AtLowerBound,

    /// <summary>The optimum is the high end of the bracket.</summary>
    AtUpperBound,

    /// <summary>No sample clearly beats another; the objective is flat over the bracket.</summary>
    Flat,
}
