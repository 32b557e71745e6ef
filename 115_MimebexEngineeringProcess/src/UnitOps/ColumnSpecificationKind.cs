namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// The design specifications a column solver can hold.
/// </summary>
public enum ColumnSpecificationKind
{
    /// <summary>Liquid returned to the top stage, as a multiple of distillate. Distillate controlled.</summary>
    RefluxRatio = 0,

    /// <summary>Vapour returned to the bottom stage, as a multiple of bottoms. Bottoms controlled.</summary>
    BoilupRatio,

    /// <summary>Distillate flow in mol/s. Distillate controlled.</summary>
    DistillateRate,

    /// <summary>Bottoms flow in mol/s. Bottoms controlled.</summary>
    BottomsRate,
}
