namespace Mimebex.Engineering.Thermodynamics.Experiments;

/// <summary>
/// An injected mole fraction outside [0, 1). 1 is pure injectant: then the
/// swelling factor means nothing because no original oil remains.
/// </summary>
public sealed class InjectedMoleFractionOutOfRangeException : ArgumentOutOfRangeException
{
    /// <summary>
    /// Position of the first rejected entry. ParamName is always "injectedMoleFractions", whatever
    /// the caller's argument was called.
    /// </summary>
    public int Index { get; }

    /// <summary>
    /// The base arguments are (paramName, actualValue, message), so the rejected value is carried
    /// as ActualValue.
    /// </summary>
    public InjectedMoleFractionOutOfRangeException(int index, double value)
        : base("injectedMoleFractions", value,
            $"Injected mole fraction must be in [0, 1). " +
            $"injectedMoleFractions[{index}] = {value} is not a composition of reservoir " +
            $"fluid plus injection gas. A value of 1 is pure injectant — swelling factor is " +
            $"then undefined because no original oil remains.")
    {
        Index = index;
    }
}
