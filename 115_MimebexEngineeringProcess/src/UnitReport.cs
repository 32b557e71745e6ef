namespace Mimebex.Engineering.Process;

/// <summary>A <see cref="UnitResult"/> that a unit operation extends with what it learned while running.</summary>
public abstract record UnitReport : UnitResult
{
    /// <exception cref="ArgumentNullException"><paramref name="result"/> is null.</exception>
    private protected UnitReport(UnitResult result)
        : base(Required(result).Material, result.Energy, result.Diagnostics)
    {
    }

    /// <summary>
    /// Runs inside the base-constructor call, so a null result throws ArgumentNullException before
    /// its Energy and Diagnostics are read.
    /// </summary>
    private static UnitResult Required(UnitResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        return result;
    }
}
