namespace Mimebex.Engineering.IPR;

using static System.Math;
using Mimebex.Engineering.Core.Exceptions;
using Mimebex.Engineering.Core.Validation;

public static class ProductionCommon
{
    /// <summary>
    /// Square feet per acre.
    /// </summary>
    const double _auToSquareFeetFactor = 43560;

    /// <summary>
    /// Calculates the drainage radius from a given drainage area
    /// circular shape model of the drainage area
    /// </summary>
    /// <param name="A">acres</param>
    /// <returns>ft</returns>
    public static double DrainageRadius(double A)
    {
        ProductionBounds.DrainageArea.Validate(A, nameof(A));
        // Radius of a circle of equal area. Example: A = 40 acres gives sqrt(1,742,400/π) ≈ 744.7
        // ft.
        return Sqrt(A * _auToSquareFeetFactor / PI);
    }

    /// <summary>
    /// <para>Drainage area estimation for a horizontal well</para>
    /// <para>STL method 1</para>
    /// </summary>
    public static double DrainageAreaForHorizontalWellMethod1(double L, double b)
    {
        ProductionBounds.Length.Validate(L, nameof(L));
        ProductionBounds.Length.Validate(b, nameof(b));
        // A rectangle 2b·L plus two half-circles of radius b, converted from ft² to acres.
        // Example: L=2000, b=500 gives 2,785,398 ft² ≈ 63.9 acres.
        return (2 * b * L + PI * b * b) / _auToSquareFeetFactor;
    }

    /// <summary>
    /// <para>Drainage area estimation for a horizontal well</para>
    /// <para>STL method 2</para>
    /// </summary>
    public static double DrainageAreaForHorizontalWellMethod2(double L, double b)
    {
        ProductionBounds.Length.Validate(L, nameof(L));
        ProductionBounds.Length.Validate(b, nameof(b));
        var re = L / 2 + b;
        // Ellipse with semi-axes L/2 + b and b. Example: L=2000, b=500 gives π·1500·500 ≈ 54.1
        // acres.
        return PI * re * b / _auToSquareFeetFactor;
    }

    public static double DrainageTerm(
        double Re,
        double Rw,
        double S,
        bool pseudosteadyState = false)
    {
        ProductionBounds.DrainageRadius.Validate(Re, nameof(Re));
        ReservoirLengthBounds.WellboreRadiusPositive.Validate(Rw, nameof(Rw));
        ProductionBounds.SkinFactor.Validate(S, nameof(S));

        // A strongly negative S can drive this term to zero or below, which the next call rejects.
        var term = Log(Re / Rw) + S - (pseudosteadyState ? 0.75 : 0);

        return RequirePositiveInflowTerm(
            term,
            nameof(S),
            S,
            "ln(Re/Rw)" + (pseudosteadyState ? " - 0.75" : "") + " + S",
            $"Re = {Re} ft, Rw = {Rw} ft, S = {S}");
    }

    /// <summary>
    /// Guards the inflow denominator: it must be strictly positive and finite,
    /// since the rate and productivity formulas are singular when the term
    /// reaches zero. A reservoir that has fractured all the way to its
    /// drainage boundary (xf -&gt; re) has no radial-flow region left to model.
    /// </summary>
    /// <param name="term">The evaluated denominator.</param>
    /// <param name="paramName">Name of the skin-factor parameter being checked.</param>
    /// <param name="paramValue">Value of the skin-factor parameter.</param>
    /// <param name="expression">Human-readable form of the term, for the message.</param>
    /// <param name="context">Extra context (geometry, skin) for the message.</param>
    public static double RequirePositiveInflowTerm(
        double term,
        string paramName,
        double paramValue,
        string expression,
        string context)
    {
        // NaN compares false to everything, so it needs its own test. Infinity is not rejected
        // here.
        if (term <= 0 || double.IsNaN(term))
        {
            throw new ArgumentOutOfRangeException(
                paramName,
                paramValue,
                $"The stimulated region has reached the drainage boundary, so there is no " +
                $"radial flow to describe: {expression} = {term} must be > 0. {context}.");
        }
        return term;
    }

    public static double EffectiveWellboreRadius(double Rw, double S)
    {
        ReservoirLengthBounds.WellboreRadius.Validate(Rw, nameof(Rw));
        ProductionBounds.SkinFactor.Validate(S, nameof(S));
        // Negative skin enlarges the radius. Example: Rw=0.3 ft, S=−2 gives about 2.22 ft.
        var result = Rw * Exp(-S);
        ProductionBounds.Length.Validate(result, nameof(result));
        return result;
    }
}
