using System;
using System.Collections.Generic;
using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

// Plain CLR types (records) used as the concrete return types of VbaOperations /
// WorkbookOperations. They intentionally carry no System.Text.Json attributes; a serialization
// layer that consumes these can add its own wire shape if it ever needs a different one.

/// <summary>
/// Describes a single VBE component.
/// </summary>
public record VbaModuleInfo(string Name, VbaModuleType Type, int LineCount);

/// <summary>
/// Result of exporting or deleting a single VBA component.
/// For a successful export, <see cref="Code"/> contains the full source; <see cref="LineCount"/>
/// here is the <b>exported body's</b> line count, which may differ from the number
/// <see cref="VbaModuleInfo.LineCount"/> reports for the same module.
/// </summary>
public record VbaModuleResult
{
    /// <summary>Convenience ctor for a successful export.</summary>
    public static VbaModuleResult Ok(string name, VbaModuleType type, int lineCount, string? code = null) =>
        new() { Success = true, Name = name, Type = type, LineCount = lineCount, Code = code };

    /// <summary>Convenience ctor for a failure/not-found.</summary>
    public static VbaModuleResult Fail(string error) => new() { Success = false, Error = error };

    /// <summary>Whether the operation succeeded. Defaults to <c>false</c>.</summary>
    public bool Success { get; init; }

    /// <summary>The component name. Empty on a failure result.</summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>Null on a failure result; always set on success.</summary>
    public VbaModuleType? Type { get; init; }

    /// <summary>The exported body's line count - see the type doc above. Zero on a failure result.</summary>
    public int LineCount { get; init; }

    /// <summary>The exported source; present only on a successful export. Null on every other result.</summary>
    public string? Code { get; init; }

    /// <summary>A human-readable failure reason; present only on a failure result. Null on success.</summary>
    public string? Error { get; init; }

    /// <summary>Canonical document module names auto-removed after a delete drove their component count to zero.</summary>
    public IReadOnlyList<string> Removed { get; init; } = Array.Empty<string>();
}

/// <summary>
/// Result of a single procedure's source extraction.
/// </summary>
public record VbaProcedureResult
{
    /// <summary>Convenience ctor for a successful extraction.</summary>
    public static VbaProcedureResult Ok(string module, string procedure, int startLine, int lineCount, string code) =>
        new()
        {
            Success = true,
            Module = module,
            Procedure = procedure,
            StartLine = startLine,
            LineCount = lineCount,
            Code = code,
        };

    /// <summary>Convenience ctor for a failure/not-found.</summary>
    public static VbaProcedureResult Fail(string error) => new() { Success = false, Error = error };

    /// <summary>Whether the operation succeeded. <c>false</c> on a failure result; always set explicitly by <see cref="Ok"/>.</summary>
    public bool Success { get; init; }

    /// <summary>The module the procedure was found in. Null on a failure result.</summary>
    public string Module { get; init; }

    /// <summary>The resolved procedure's exact name. Null on a failure result.</summary>
    public string Procedure { get; init; }

    /// <summary>1-based source line the extracted code starts at. Zero on every failure result.</summary>
    public int StartLine { get; init; }

    /// <summary>Extracted line count. Zero on every failure result.</summary>
    public int LineCount { get; init; }

    /// <summary>The extracted source; present only on a successful extraction. Null on every other result.</summary>
    public string? Code { get; init; }

    /// <summary>A human-readable failure reason; present only on a failure result. Null on success.</summary>
    public string? Error { get; init; }
}
