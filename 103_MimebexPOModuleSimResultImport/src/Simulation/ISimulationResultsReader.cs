namespace Mimebex.PO.Module.SimResultImport.Simulation;

/// <summary>
/// Reads a simulation results file into format-neutral dataset vectors. Regardless of
/// which reader produces it, the result is always
/// <c>List&lt;SimulationDataVector&gt;</c>, so the module never sees a simulator-native type.
/// </summary>
public interface ISimulationResultsReader
{
    SimulationFormat Format { get; }

    /// <summary>
    /// What counts as empty differs by reader: Eclipse filters by empty identifier and data, CMG by
    /// the series' IsEmpty flag.
    /// </summary>
    List<SimulationDataVector> ReadVectors(bool skipEmptyVectors = false);
}

/// <summary>
/// Builds an <see cref="ISimulationResultsReader"/> for a chosen file.
/// </summary>
public interface ISimulationResultsReaderFactory
{
    ISimulationResultsReader Create(string datasetFileName);

    string DialogFilter { get; }
}
