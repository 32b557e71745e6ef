using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Base for measures whose value is a dimensionless number.
/// </summary>
public abstract class DimensionlessBase : MeasureBase
{
    public double Dmnl => this.Value;

    protected DimensionlessBase(double value)
        : base(value, "1")
    {
    }
}
