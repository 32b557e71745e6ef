using System;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimebex.XllExpress.Extensibility.Services;

/// <summary>
/// Provides product-level metadata and branding surfaced through the Excel Kernel UI.
/// Host add-ins register an implementation through <c>ConfigureServices</c>; when no
/// implementation is registered, <see cref="ExcelKernelBuilder"/> registers a default
/// that falls back to the host assembly attributes
/// (<see cref="AssemblyVersionAttribute"/>, <see cref="AssemblyTitleAttribute"/> /
/// <see cref="AssemblyProductAttribute"/>, and optional custom attributes). This keeps
/// the same implementation path for both the default and host-supplied override case.
/// </summary>
public interface IProductInfo
{
    /// <summary>
    /// Gets the product version, as displayed on the Help ribbon's About button
    /// and the About panel in the settings dialog.
    /// </summary>
    Version Version { get; }

    /// <summary>
    /// Gets the product name, as displayed on the Help ribbon's About button
    /// and the About panel in the settings dialog.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets the base URL for Function Help links (e.g. the Help button in the
    /// Formulas ribbon group of a Function Wizard dialog). Host-supplied.
    /// </summary>
    string? FunctionHelpUrlBase { get; }

}
