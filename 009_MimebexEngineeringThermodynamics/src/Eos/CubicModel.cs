using System;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Eos;

/// <summary>
/// The canonical way to obtain the <see cref="CubicEoS"/> backing a
/// <see cref="State"/>.
/// </summary>
public static class CubicModel
{
    /// <summary>
    /// The <see cref="CubicEoS"/> backing <paramref name="state"/>.
    /// </summary>
    public static CubicEoS Of(State state)
    {
        // A null state throws here rather than surfacing as a NullReferenceException on the EoS
        // access.
        ArgumentNullException.ThrowIfNull(state);
        return state.EoS;
    }
}
