using System.Runtime.CompilerServices;

namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Describes the valid range (and typical operating range) for a scalar quantity
/// in the unit given by <see cref="Unit"/>. Values outside <see cref="Min"/>/<see cref="Max"/> are
/// reported as hard errors; values outside <see cref="TypicalMin"/>/<see cref="TypicalMax"/>
/// (when set) are reported as warnings.
/// </summary>
/// <remarks>
/// All bounds must be expressed in the same unit as the value being checked
/// (dimensionless quantities use 0 — 1). When an optional <see cref="Parent"/> is
/// supplied, its <see cref="Validate"/> is evaluated first so that transitive bounds
/// compose naturally (see <see cref="TimeBounds.HoursPositive"/>).
/// </remarks>
public sealed record ScalarBounds
{
    public string Name { get; }
    public double Min { get; init; }
    public double Max { get; init; }
    public double? TypicalMin { get; }
    public double? TypicalMax { get; }
    public string? Unit { get; }
    public ScalarBounds? Parent { get; init; }

    public ScalarBounds(string Name, string? Unit, double Min, double Max, double? OperationalMin = null, double? OperationalMax = null, ScalarBounds? Wider = null)
    {
        this.Name = Name;
        this.Unit = Unit;
        this.Min = Min;
        this.Max = Max;
        TypicalMin = OperationalMin;
        TypicalMax = OperationalMax;
        Parent = Wider;
    }

    public void Validate(double value, [CallerArgumentExpression(nameof(value))] string? paramName = null)
    {
        Parent?.Validate(value, paramName);

        if (!double.IsFinite(value))
        {
            throw new ArgumentOutOfRangeException(paramName, BoundMessage.NonFinite(Name, value));
        }

        if (value < Min || value > Max)
        {
            throw new ArgumentOutOfRangeException(paramName,
                BoundMessage.Outside(Name, Min, Max, Unit, value));
        }
    }

    public ValidationResult Check(double value)
    {
        if (Parent is not null)
        {
            var parentResult = Parent.Check(value);
            if (!parentResult.IsValid)
            {
                return parentResult;
            }
        }

        if (!double.IsFinite(value))
        {
            return ValidationResult.Error($"{Name}: {BoundMessage.Format(value)} {BoundMessage.Unit(Unit)} is not a finite value");
        }

        if (value < Min || value > Max)
        {
            return ValidationResult.Error($"{Name}: {BoundMessage.Format(value)} {BoundMessage.Unit(Unit)} outside [{Min}, {Max}]");
        }

        if (TypicalMin is not null && TypicalMax is not null && (value < TypicalMin || value > TypicalMax))
        {
            return ValidationResult.Warning($"{Name}: {BoundMessage.Format(value)} {BoundMessage.Unit(Unit)} outside typical [{TypicalMin}, {TypicalMax}]");
        }

        return ValidationResult.Ok();
    }

    public bool IsTypical(double value)
    {
        if (!double.IsFinite(value))
            return false;

        return TypicalMin is null || TypicalMax is null || (value >= TypicalMin && value <= TypicalMax);
    }
}
