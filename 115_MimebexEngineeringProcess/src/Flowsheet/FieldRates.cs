/*
 * Looks up solved product streams by port address through SolveResult.Product and passes them to
 * the matching FieldStream calculations. Each method null-checks its arguments first and forwards
 * the optional standard conditions unchanged; the gas-oil ratio variant resolves every gas port,
 * in list order, before making its single call.
 */
using Mimebex.Engineering.Process;

namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// Reporting-basis rate helpers addressed by flowsheet port (the solve result's
/// <see cref="SolveResult.Product(string, string)"/> is the one-port variants' natural partner).
/// </summary>
public static class FieldRates
{
	/// <inheritdoc cref="FieldStream.StandardGasRate(Mimebex.Engineering.Process.MaterialStream, Mimebex.Engineering.Process.StandardConditions?)"/>
	public static double StandardGasRate(
		SolveResult result,
		PortAddress port,
		StandardConditions? conditions = null)
	{
		ArgumentNullException.ThrowIfNull(result);
		ArgumentNullException.ThrowIfNull(port);

		return FieldStream.StandardGasRate(result.Product(port.Unit, port.Port), conditions);
	}

	/// <inheritdoc cref="FieldStream.StandardLiquidRate(Mimebex.Engineering.Process.MaterialStream, Mimebex.Engineering.Process.StandardConditions?)"/>
	public static double StandardLiquidRate(
		SolveResult result,
		PortAddress port,
		StandardConditions? conditions = null)
	{
		ArgumentNullException.ThrowIfNull(result);
		ArgumentNullException.ThrowIfNull(port);

		return FieldStream.StandardLiquidRate(result.Product(port.Unit, port.Port), conditions);
	}

	/// <inheritdoc cref="FieldStream.StockTank(Mimebex.Engineering.Process.MaterialStream, Mimebex.Engineering.Process.StandardConditions?)"/>
	public static StockTankOil StockTank(
		SolveResult result,
		PortAddress port,
		StandardConditions? conditions = null)
	{
		ArgumentNullException.ThrowIfNull(result);
		ArgumentNullException.ThrowIfNull(port);

		return FieldStream.StockTank(result.Product(port.Unit, port.Port), conditions);
	}

	/// <inheritdoc cref="FieldStream.GasOilRatio(IReadOnlyList{MaterialStream}, MaterialStream, Mimebex.Engineering.Process.StandardConditions?)"/>
	public static ReportedGasOilRatio GasOilRatio(
		SolveResult result,
		IReadOnlyList<PortAddress> gases,
		PortAddress oil,
		StandardConditions? conditions = null)
	{
		ArgumentNullException.ThrowIfNull(result);
		ArgumentNullException.ThrowIfNull(gases);
		ArgumentNullException.ThrowIfNull(oil);

		var streams = new MaterialStream[gases.Count];

		for (var i = 0; i < gases.Count; i++)
		{
			// A null gas entry throws ArgumentException naming the gases parameter instead of a
			// NullReferenceException on address.Unit.
			var address = gases[i] ?? throw new ArgumentException("A gas port is null.", nameof(gases));

			// streams[i] is the product at gases[i], so the ratio sees the gases in the caller's
			// order.
			streams[i] = result.Product(address.Unit, address.Port);
		}

		// The oil stream is fetched after all the gas streams, so an invalid gas port is reported
		// before the oil port is tried.
		return FieldStream.GasOilRatio(streams, result.Product(oil.Unit, oil.Port), conditions);
	}
}
