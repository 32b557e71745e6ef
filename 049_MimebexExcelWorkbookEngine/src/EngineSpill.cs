namespace Mimebex.Excel.WorkbookEngine;

/// <summary>One dynamic array formula in effect on a sheet, and the cells it spills into.</summary>
public sealed record EngineSpill
{
    /// <summary>The cell the array formula sits in — its anchor, top-left of the spilled area.</summary>
    public string Anchor { get; init; }

    /// <summary>The spilled cell block, in A1 form.</summary>
    public string Area { get; init; }

    /// <summary>The array formula itself, in English, A1 notation.</summary>
    public string Formula { get; init; }

    /// <summary>Builds a spill.</summary>
    public EngineSpill(string Anchor, string Area, string Formula)
    {
        // The parameters shadow the properties, and "this." is what makes these writes reach the
        // record rather than the parameters.
        this.Anchor = Anchor;
        this.Area = Area;
        this.Formula = Formula;
    }

    /// <summary>Splits the spill into its parts.</summary>
    public void Deconstruct(out string Anchor, out string Area, out string Formula)
    {
        // Same order as the constructor, so positional deconstruction mirrors construction.
        Anchor = this.Anchor;
        Area = this.Area;
        Formula = this.Formula;
    }
}
