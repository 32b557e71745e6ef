using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Services;

namespace Mimebex.XllExpress.Extensibility;

/// <summary>
/// Host-facing builder for configuring the Excel kernel.
/// Provides access to all configuration builders.
/// </summary>
public interface IExcelKernelBuilder
{
    /// <summary>
    /// Gets the UDF builder for registering user-defined functions.
    /// </summary>
    IUdfBuilder Udf { get; }

    /// <summary>
    /// Gets the ribbon builder for configuring ribbon UI.
    /// </summary>
    IRibbonBuilder Ribbon { get; }

    /// <summary>
    /// Gets the context menu builder for configuring context menus.
    /// </summary>
    IContextMenuBuilder ContextMenu { get; }

    /// <summary>
    /// Gets the settings panel builder for configuring settings panels.
    /// </summary>
    ISettingsPanelBuilder Settings { get; }

    /// <summary>
    /// Gets the MCP tool builder for configuring Model Context Protocol tools.
    /// </summary>
    IMcpToolBuilder McpTools { get; }

    /// <summary>
    /// Gets the ribbon item metadata provider for configuring ribbon item metadata.
    /// </summary>
    IRibbonItemMetadataProvider ImageMetadata { get; }

    #region UDF Library Convenience Methods

    /// <summary>
    /// Registers an extern UDF class using generics.
    /// </summary>
    IExcelKernelBuilder AddFunctions<T>( Action<UdfRegistrationOptions>? configure = null );

    /// <summary>
    /// Registers an extern UDF class using reflection.
    /// </summary>
    IExcelKernelBuilder AddFunctions( Type udfType, Action<UdfRegistrationOptions>? configure = null );

    /// <summary>
    /// Automatically discovers and registers extern UDF classes in the calling assembly.
    /// </summary>
    IExcelKernelBuilder AddFunctionsFromAssembly( Action<UdfRegistrationOptions>? configure = null );

    /// <summary>
    /// Automatically discovers and registers extern UDF classes in the specified assembly.
    /// </summary>
    IExcelKernelBuilder AddFunctionsFromAssembly( System.Reflection.Assembly assembly, Action<UdfRegistrationOptions>? configure = null );

    #endregion
}
