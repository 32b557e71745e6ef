namespace Mimebex.Engineering.AL.ESP;

/// <summary>
/// Pressure-head conversions and depth helpers.
/// Pressures are in PSI and heads in feet.
/// </summary>
public static class Head
{
    /// <summary>Converts a pressure difference in PSI to feet of water column.</summary>
    public const double PsiToFeetWater = 2.31;

    /// <summary>
    /// Converts a pressure difference (PSI) to head (feet) for the given specific gravity:
    /// <c>H[ft] = dP[psi] * 2.31 / SG</c>.
    /// </summary>
    /// <returns>Head in feet.</returns>
    /// <param name="pressure">Pressure difference in pounds per square inch.</param>
    /// <param name="specificGravity">Fluid specific gravity (water = 1.0); must be greater than zero.</param>
    public static double FromPressure(double pressure, double specificGravity)
    {
        // A zero specific gravity would divide by zero below; negative values are rejected with
        // it.
        if (specificGravity <= 0)
        {
            throw new ArgumentException("Specific gravity must be greater than zero.", nameof(specificGravity));
        }
        // 100 psi at SG 0.85 gives 100 * 2.31 / 0.85 = 271.8 ft.
        return pressure * PsiToFeetWater / specificGravity;
    }

    /// <summary>Converts head (feet) to a pressure difference (PSI) for the given specific gravity.</summary>
    /// <returns>Pressure difference in pounds per square inch.</returns>
    /// <param name="head">Head in feet.</param>
    /// <param name="specificGravity">Fluid specific gravity (water = 1.0); must be greater than zero.</param>
    public static double ToPressure(double head, double specificGravity)
    {
        if (specificGravity <= 0)
        {
            throw new ArgumentException("Specific gravity must be greater than zero.", nameof(specificGravity));
        }
        // 1000 ft at SG 0.85 gives 1000 * 0.85 / 2.31 = 368.0 psi.
        return head * specificGravity / PsiToFeetWater;
    }

    /// <summary>
    /// Static head of a column of fluid: the vertical depth itself (constant across specific gravities,
    /// in consistent length units).
    /// </summary>
    /// <returns>Static head, equal to the vertical depth in the same length units.</returns>
    /// <param name="verticalDepth">Vertical depth in consistent length units.</param>
    /// <param name="specificGravity">Unused.</param>
    public static double StaticHead(double verticalDepth, double specificGravity) => verticalDepth;

    /// <summary>
    /// Total pressure at a vertical depth: surface pressure plus the depth converted to pressure.
    /// </summary>
    /// <returns>Pressure at the given depth, in pounds per square inch.</returns>
    /// <param name="surfacePressure">Surface pressure in pounds per square inch.</param>
    /// <param name="verticalDepth">Vertical depth below the surface, in feet.</param>
    /// <param name="specificGravity">Fluid specific gravity (water = 1.0); must be greater than zero.</param>
    public static double PressureAtDepth(double surfacePressure, double verticalDepth, double specificGravity)
    {
        // ToPressure throws for SG <= 0. A surface pressure of 100 psi at 5000 ft and SG 1.0 gives
        // 100 + 2164.5 = 2264.5 psi.
        return surfacePressure + ToPressure(verticalDepth, specificGravity);
    }
}
