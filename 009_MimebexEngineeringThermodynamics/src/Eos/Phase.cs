namespace Mimebex.Engineering.Thermodynamics.Eos;

/// <summary>
/// The density root a state is evaluated on: the liquid (smaller volume) or the vapour (larger
/// volume) root. With a single root both read the same value.
/// </summary>
public enum Phase
{
    Liquid,
    Vapor,
}
