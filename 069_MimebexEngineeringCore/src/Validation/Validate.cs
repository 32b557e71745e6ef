/*
 * Gives fluent checks on one double. Validate.That captures the value, along with the caller's
 * argument text as the parameter name. Each Validator method either throws
 * ArgumentOutOfRangeException or returns the same validator, so checks chain and run in call
 * order, and the first failure ends the chain. Validator is a readonly ref struct, so it lives
 * only on the stack and cannot be stored in a field or captured by a lambda.
 */
using System.Runtime.CompilerServices;

namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Fluent entry point for validating a scalar value. Start chains with
/// <see cref="Validate.That"/>.
/// </summary>
/// <example>
/// <code>
/// Validate.That(depth.Feet, nameof(depth)).IsPositive().IsInRange(0, 30000);
/// </code>
/// </example>
public static class Validate
{
    /// <summary>
    /// CallerArgumentExpression fills paramName from the argument's source text. For example,
    /// Validate.That(oilSpecificGravity.Dmnl) reports "oilSpecificGravity.Dmnl".
    /// </summary>
    public static Validator That(double value, [CallerArgumentExpression(nameof(value))] string? paramName = null)
        => new Validator(value, paramName);
}

/// <summary>
/// A <c>ref struct</c> wrapping a scalar value and its parameter name. Provides
/// chainable assertion methods that throw <see cref="ArgumentOutOfRangeException"/>
/// with a clear message when a constraint is violated.
/// </summary>
public readonly ref struct Validator
{
    private readonly double _value;
    private readonly string? _paramName;

    internal Validator(double value, string? paramName)
    {
        _value = value;
        _paramName = paramName;
    }

    /// <summary>
    /// A NaN value makes every comparison false, so without this call IsGreaterThan would let NaN
    /// through. Infinities would also pass lower-bound checks.
    /// </summary>
    private void ThrowIfNotFinite()
    {
        if (!double.IsFinite(_value))
            throw new ArgumentOutOfRangeException(_paramName, _value, $"Value must be finite. Got: {_value}");
    }

    /// <summary>
    /// Only NaN limits are rejected, so infinite limits are allowed. For example,
    /// IsLessThan(double.PositiveInfinity) accepts every finite value.
    /// </summary>
    private static void ThrowIfLimitIsNaN(double limit, string limitName)
    {
        if (double.IsNaN(limit))
            throw new ArgumentOutOfRangeException(limitName, limit, $"The {limitName} limit must not be NaN.");
    }

    public Validator IsGreaterThan(double min)
    {
        // The limit is checked before the value, so a NaN limit is reported under the limit's
        // name.
        ThrowIfLimitIsNaN(min, nameof(min));
        ThrowIfNotFinite();
        if (_value <= min)
            throw new ArgumentOutOfRangeException(_paramName, _value, $"Value must be greater than {min}. Got: {_value}");
        return this;
    }

    public Validator IsGreaterOrEqual(double min)
    {
        ThrowIfLimitIsNaN(min, nameof(min));
        ThrowIfNotFinite();
        if (_value < min)
            throw new ArgumentOutOfRangeException(_paramName, _value, $"Value must be greater than or equal to {min}. Got: {_value}");
        return this;
    }

    public Validator IsLessThan(double max)
    {
        ThrowIfLimitIsNaN(max, nameof(max));
        ThrowIfNotFinite();
        if (_value >= max)
            throw new ArgumentOutOfRangeException(_paramName, _value, $"Value must be less than {max}. Got: {_value}");
        return this;
    }

    public Validator IsLessOrEqual(double max)
    {
        ThrowIfLimitIsNaN(max, nameof(max));
        ThrowIfNotFinite();
        if (_value > max)
            throw new ArgumentOutOfRangeException(_paramName, _value, $"Value must be less than or equal to {max}. Got: {_value}");
        return this;
    }

    /// <summary>
    /// Both ends are inclusive, and min &gt; max makes every value fail. For example, specific
    /// gravity 0.85 gives 141.5 / 0.85 - 131.5 ≈ 34.97, which passes IsInRange(1, 100).
    /// </summary>
    public Validator IsInRange(double min, double max)
    {
        ThrowIfLimitIsNaN(min, nameof(min));
        ThrowIfLimitIsNaN(max, nameof(max));
        ThrowIfNotFinite();
        if (_value < min || _value > max)
            throw new ArgumentOutOfRangeException(_paramName, _value, $"Value must be between {min} and {max}. Got: {_value}");
        return this;
    }

    public Validator IsPositive()
    {
        ThrowIfNotFinite();
        // Zero is rejected here, while IsNonNegative accepts it.
        if (_value <= 0)
            throw new ArgumentOutOfRangeException(_paramName, _value, $"Value must be positive. Got: {_value}");
        return this;
    }

    public Validator IsNonNegative()
    {
        ThrowIfNotFinite();
        if (_value < 0)
            throw new ArgumentOutOfRangeException(_paramName, _value, $"Value must be non-negative. Got: {_value}");
        return this;
    }

    public Validator IsNotNaN()
    {
        // Unlike IsFinite, this lets positive and negative infinity pass.
        if (double.IsNaN(_value))
            throw new ArgumentOutOfRangeException(_paramName, _value, $"Value must not be NaN");
        return this;
    }

    public Validator IsFinite()
    {
        if (!double.IsFinite(_value))
            throw new ArgumentOutOfRangeException(_paramName, _value, $"Value must be finite. Got: {_value}");
        return this;
    }
}
