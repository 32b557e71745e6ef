namespace Mimebex.Engineering.Thermodynamics.Models;

/// <summary>Whether a saturation point is a bubble point or a dew point.</summary>
public enum SaturationKind
{
    Bubble,
    Dew,
}
