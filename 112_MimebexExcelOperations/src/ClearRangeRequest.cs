namespace Mimebex.Excel.Operations;

public record ClearRangeRequest
{
	public required string Range { get; init; }
	/// <summary>
	/// Contents when omitted, as EngineSpreadsheet.ClearRange takes it.
	/// </summary>
	public ClearType Type { get; init; } = ClearType.Contents;
	public string? Workbook { get; init; }
}
