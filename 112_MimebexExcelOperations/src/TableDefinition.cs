/*
 * Table records: a snapshot with header and totals flags, and a bare definition.
 */
namespace Mimebex.Excel.Operations;

public record TableSnapshot(
	string Name,
	string Range,
	string Style,
	bool HasHeaders,
	bool ShowTotals = false);

public record TableDefinition(string Range, string Name, string Style);
