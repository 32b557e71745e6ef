using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

/// <summary>Result of <see cref="IOperationExecutor.ReadAsImageAsync"/>.</summary>
public record ReadImageResult : IReportsError
{
    /// <summary>
    /// Base64-encoded PNG bytes of the image, or <c>null</c> when
    /// <see cref="Error"/> is set.
    /// </summary>
    public string? ImageBase64 { get; init; }

    /// <summary>Pixel width of the produced PNG, when available.</summary>
    public int? Width { get; init; }

    /// <summary>Pixel height of the produced PNG, when available.</summary>
    public int? Height { get; init; }

    /// <summary>Surface-level error summary, or <c>null</c> on success.</summary>
    public string? Error { get; init; }
}
