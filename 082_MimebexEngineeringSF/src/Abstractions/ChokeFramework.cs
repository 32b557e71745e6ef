namespace Mimebex.Engineering.SF.Abstractions;

using Mimebex.Engineering.SF.Choke;

/// <summary>
/// Base interface for all choke models.
/// </summary>
public interface IChokeModel
{
    /// <summary>
    /// The name of the choke model.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// The flow regime this model calculates for.
    /// </summary>
    ChokeFlowRegime FlowRegime { get; }

    /// <summary>
    /// Calculates the flow rate through a choke.
    /// </summary>
    /// <param name="wellheadPressure">The wellhead pressure in US: psia. SI: bara.</param>
    /// <param name="chokeDiameter">The choke diameter in US: inches. SI: millimetres.</param>
    /// <param name="gasLiquidRatio">The gas-liquid ratio in US: scf/stb. SI: m³/m³.</param>
    /// <returns>The liquid flow rate in US: STB/day. SI: m³/s.</returns>
    double FlowRate(double wellheadPressure, double chokeDiameter, double gasLiquidRatio);

    /// <summary>
    /// Calculates the wellhead pressure required for a given liquid rate.
    /// </summary>
    /// <param name="liquidRate">The liquid flow rate in US: STB/day. SI: m³/s.</param>
    /// <param name="chokeDiameter">The choke diameter in US: inches. SI: millimetres.</param>
    /// <param name="gasLiquidRatio">The gas-liquid ratio in US: scf/stb. SI: m³/m³.</param>
    /// <returns>The wellhead pressure in US: psia. SI: bara.</returns>
    double WellheadPressure(double liquidRate, double chokeDiameter, double gasLiquidRatio);

    /// <summary>
    /// Calculates the choke diameter required for a given liquid rate and pressure.
    /// </summary>
    /// <param name="wellheadPressure">The wellhead pressure in US: psia. SI: bara.</param>
    /// <param name="liquidRate">The liquid flow rate in US: STB/day. SI: m³/s.</param>
    /// <param name="gasLiquidRatio">The gas-liquid ratio in US: scf/stb. SI: m³/m³.</param>
    /// <returns>The choke diameter in US: inches. SI: millimetres.</returns>
    double ChokeDiameter(double wellheadPressure, double liquidRate, double gasLiquidRatio);
}

/// <summary>
/// Extended interface for subcritical flow models that take additional parameters.
/// </summary>
public interface ISubcriticalChokeModel : IChokeModel
{
    /// <summary>
    /// Calculates the flow rate through a choke with downstream pressure.
    /// </summary>
    /// <param name="upstreamPressure">The upstream pressure in US: psia. SI: bara.</param>
    /// <param name="downstreamPressure">The downstream pressure in US: psia. SI: bara.</param>
    /// <param name="chokeDiameter">The choke diameter in US: inches. SI: millimetres.</param>
    /// <param name="gasLiquidRatio">The gas-liquid ratio in US: scf/stb. SI: m³/m³.</param>
    /// <param name="oilApiGravity">Oil API gravity in US: °API. SI: API units.</param>
    /// <param name="gasSpecificGravity">Gas specific gravity relative to air.</param>
    /// <param name="waterCut">Water cut as a fraction (0-1).</param>
    /// <param name="upstreamTemperature">Upstream temperature in US: °F. SI: K.</param>
    /// <returns>The liquid flow rate in US: STB/day. SI: m³/s.</returns>
    double FlowRate(double upstreamPressure, double downstreamPressure, double chokeDiameter,
        double gasLiquidRatio, double oilApiGravity, double gasSpecificGravity,
        double waterCut, double upstreamTemperature);

    /// <summary>
    /// Calculates the wellhead pressure required at a prescribed downstream (manifold)
    /// pressure for a given liquid rate.
    /// </summary>
    /// <param name="liquidRate">The liquid flow rate in US: STB/day. SI: m³/s.</param>
    /// <param name="downstreamPressure">The downstream pressure in US: psia. SI: bara.</param>
    /// <param name="chokeDiameter">The choke diameter in US: inches. SI: millimetres.</param>
    /// <param name="gasLiquidRatio">The gas-liquid ratio in US: scf/stb. SI: m³/m³.</param>
    /// <param name="oilApiGravity">Oil API gravity in US: °API. SI: API units.</param>
    /// <param name="gasSpecificGravity">Gas specific gravity relative to air.</param>
    /// <param name="waterCut">Water cut as a fraction (0-1).</param>
    /// <param name="upstreamTemperature">Upstream temperature in US: °F. SI: K.</param>
    /// <returns>The upstream (wellhead) pressure in US: psia. SI: bara.</returns>
    double WellheadPressure(double liquidRate, double downstreamPressure, double chokeDiameter,
        double gasLiquidRatio, double oilApiGravity, double gasSpecificGravity,
        double waterCut, double upstreamTemperature);

    /// <summary>
    /// Calculates the choke diameter required to pass a given liquid rate between a
    /// prescribed wellhead and downstream (manifold) pressure. Inverse of FlowRate.
    /// </summary>
    /// <param name="upstreamPressure">The wellhead pressure in US: psia. SI: bara.</param>
    /// <param name="downstreamPressure">The downstream pressure in US: psia. SI: bara.</param>
    /// <param name="liquidRate">The liquid flow rate in US: STB/day. SI: m³/s.</param>
    /// <param name="gasLiquidRatio">The gas-liquid ratio in US: scf/stb. SI: m³/m³.</param>
    /// <param name="oilApiGravity">Oil API gravity in US: °API. SI: API units.</param>
    /// <param name="gasSpecificGravity">Gas specific gravity relative to air.</param>
    /// <param name="waterCut">Water cut as a fraction (0-1).</param>
    /// <param name="upstreamTemperature">Upstream temperature in US: °F. SI: K.</param>
    /// <returns>The choke diameter in US: inches. SI: millimetres.</returns>
    double ChokeDiameter(double upstreamPressure, double downstreamPressure, double liquidRate,
        double gasLiquidRatio, double oilApiGravity, double gasSpecificGravity,
        double waterCut, double upstreamTemperature);

    /// <summary>
    /// Determines whether the choke is operating in critical (sonic) flow regime.
    /// </summary>
    bool IsCriticalFlow(double upstreamPressure, double downstreamPressure,
        double gasLiquidRatio, double oilApiGravity, double gasSpecificGravity,
        double upstreamTemperature, double waterCut);

    /// <summary>
    /// Calculates the critical pressure ratio (downstream/upstream at which critical flow begins).
    /// </summary>
    double CriticalPressureRatio(double gasLiquidRatio, double oilApiGravity,
        double gasSpecificGravity, double upstreamPressure, double upstreamTemperature,
        double waterCut);
}
