namespace Mimebex.Engineering.Thermodynamics.Experiments;

/// <summary>How the undersaturated (above-saturation) band of a black-oil table was produced.</summary>
public enum BlackOilUndersaturatedBasis
{
    /// <summary>The table asks for no pressure above saturation, so none was needed.</summary>
    NotRequiredNoHigherPressures,

    /// <summary>The rows above saturation come from the model at the saturated composition.</summary>
    ModelDerivedPreSaturationColumns,

    /// <summary>No step lies at or below the bubble point, so no gas is liberated and the solution GOR is 0.</summary>
    NoLiberation,
}
