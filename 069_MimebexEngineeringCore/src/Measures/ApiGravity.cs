using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents API gravity (°API), a hydrometer scale comparing liquid
/// density to water at 60 °F. Dimensionless. Higher values indicate lighter oils.
/// Related: <see cref="OilSpecificGravity"/> — γ = 141.5 / (°API + 131.5).
/// </summary>
public class ApiGravity : DimensionlessBase
{
    #region Constructors

    private ApiGravity(double value)
        : base(value)
    {
    }

    #endregion

    #region Methods

    public static ApiGravity From(double apiGravity)
    {
        return new ApiGravity(apiGravity);
    }

    public static ApiGravity FromOilSpecificGravity(OilSpecificGravity oilSpecificGravity)
    {
        Validate.That(oilSpecificGravity.Dmnl).IsInRange(0, 2);

        double result = 141.5 / oilSpecificGravity.Dmnl - 131.5;

        Validate.That(result).IsInRange(1, 100);

        return From(result);
    }

    #endregion
}
