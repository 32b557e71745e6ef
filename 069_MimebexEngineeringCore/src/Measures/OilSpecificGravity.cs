using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents oil specific gravity (γo) — liquid mixture density relative to water.
/// Dimensionless. Related: <see cref="ApiGravity"/> — γ = 141.5 / (°API + 131.5).
/// </summary>
public class OilSpecificGravity : DimensionlessBase
{
    #region Constructors

    private OilSpecificGravity(double value)
        : base(value)
    {
    }

    #endregion

    #region Methods

    public static OilSpecificGravity From(double value)
    {
        return new OilSpecificGravity(value);
    }

    public static OilSpecificGravity FromApiGravity(
        ApiGravity apiGravity)
    {
        Validate.That(apiGravity.Dmnl).IsInRange(1, 100);

        double result = 141.5 / (apiGravity.Dmnl + 131.5);

        Validate.That(result).IsInRange(0, 2);

        return From(result);
    }

    #endregion
}
