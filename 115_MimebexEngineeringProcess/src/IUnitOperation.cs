namespace Mimebex.Engineering.Process;

/// <summary>
/// A unit operation's name and ports, independent of when it runs. The compiled
/// flowsheet reads these before anything is solved.
/// </summary>
public interface IUnitOperation
    {
    /// <summary>A name unique within its flowsheet.</summary>
    string Name { get; }

    /// <summary>The ports streams come in on.</summary>
    IReadOnlyList<Port> Inlets { get; }

    /// <summary>The ports results are written to.</summary>
    IReadOnlyList<Port> Outlets { get; }

    /// <summary>
    /// Solves the unit from its inlet streams. Implementations may retain inlet references in the
    /// returned result; neither callers nor units may alter an input stream afterward.
    /// </summary>
    UnitResult Run(UnitInputs inlets, UnitContext context);
    }
