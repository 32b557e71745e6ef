/*
 * Defines three fluid component source values, numbered 0, 1 and 2.
 */
namespace Mimebex.Engineering.Process.Fluids;

public enum FluidComponentSource
    {
    Database = 0,

    Explicit = 1,

    PlusFraction = 2,
    }
