/*
 * Enums for a vector's source simulator and its numeric-or-date value kind.
 */
namespace Mimebex.PO.Module.SimResultImport.Simulation;

public enum SimulationFormat
{
    Eclipse,
    Cmg
}

public enum SimulationValueKind
{
    Numeric,
    Date
}
