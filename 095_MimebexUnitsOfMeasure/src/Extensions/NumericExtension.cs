/*
 * Extension methods tag numbers with units through return and parameter attributes while passing
 * the values through unchanged, except Pow, which raises by an exponent. The unit exists only in
 * the attribute strings, so these calls add no run-time work beyond the arithmetic.
 */
using System;

namespace Mimebex.UnitsOfMeasure.Extensions;

public static class NumericExtension
{
    [return: DynamicUnit("{value}^[exponent]")] 
    public static int Pow(this int value, [Unit("1")] int exponent)
    {
        // Math.Pow works in double and the cast truncates toward zero, so 2.Pow(-1) gives 0, and
        // results past int range do not throw.
        return (int)Math.Pow(value, exponent);
    }

    [return: DynamicUnit("{value}^2")] 
    public static int Pow(this int value)
    {
        return (int)Math.Pow(value, 2);
    }

    [return: DynamicUnit("[unitStr]")]
    public static int AsUnit(this int value, [UnitString] string unitStr)
    {
        return value;
    }

    [return: DynamicUnit("[unitStr]")]
    public static double AsUnit(this double value, [UnitString] string unitStr)
    {
        return value;
    }

    [return: Unit("m")]
    public static int Meter(this int value)
    {
        return value;
    }

    [return: Unit("m")]
    public static double Meter(this double value)
    {
        return value * 1d;
    }

    [return: Unit("s")]
    public static int Second(this int value)
    {
        return value;
    }

    [return: Unit("s")]
    public static double Second(this double value)
    {
        return value * 1d;
    }

    [return: Unit("kg")]
    public static int Kilogram(this int value)
    {
        return value;
    }

    [return: Unit("kg")]
    public static double Kilogram(this double value)
    {
        return value * 1d;
    }

}
