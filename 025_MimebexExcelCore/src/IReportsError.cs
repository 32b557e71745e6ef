namespace Mimebex.Excel.Core;

/// <summary>A result that carries an error message, <c>null</c> when there was none.</summary>
public interface IReportsError
{
    string? Error { get; }
}
