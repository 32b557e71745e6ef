using System.Collections.Generic;

namespace Mimebex.XllExpress.Extensibility.Builders;

/// <summary>
/// Builder for registering MCP tool types. The consumer adds custom tool handler
/// classes that are resolved from the same per-workbook service provider as any
/// other kernel/addin service.
/// </summary>
public interface IMcpToolBuilder
{
    /// <summary>
    /// Registers the specified open generic tool type as a singleton
    /// (e.g. pass <c>typeof(SearchToolDefinition&lt;&gt;)</c>).
    /// At instantiation time the type is closed with
    /// <c>MakeGenericType(typeof(TInput))</c> before being added to the
    /// service collection — read state is serialised via the PipeReadBridge.
    /// </summary>
    IMcpToolBuilder Add<TTool>() where TTool : class;

    /// <summary>
    /// Registers the specified open generic tool type as a flyweight singleton with
    /// <see cref="ToolRegistrationMode.StaBound"/>: a single shared definition, but every
    /// interaction is marshalled onto that workbook's STA worker so Excel COM access
    /// stays on the Excel STA thread (e.g. pass <c>typeof(SliceSetOptionToolDefinition&lt;&gt;)</c>).
    /// At instantiation time the type is closed with <c>MakeGenericType(typeof(TInput))</c>.
    /// </summary>
    IMcpToolBuilder AddStaBound<TTool>() where TTool : class;

    /// <summary>
    /// Registers the specified open generic tool type as a singleton only when not
    /// already registered. Use this from kernel base registrations so the host's
    /// explicit <see cref="Add{TTool}"/>/<see cref="AddStaBound{TTool}"/> calls
    /// (which run afterward) take precedence and tear down any kernel singleton.
    /// </summary>
    /// <returns>True if registered; false if a tool with the same name is already in the pending list.</returns>
    bool TryAdd<TTool>() where TTool : class;

    /// <summary>
    /// Registers the specified open generic tool type as a flyweight STA-bound singleton only when not
    /// already registered. Use this from kernel base registrations so the host's
    /// explicit <see cref="Add{TTool}"/>/<see cref="AddStaBound{TTool}"/> calls
    /// (which run afterward) take precedence and tear down any kernel singleton.
    /// </summary>
    /// <returns>True if registered; false if a tool with the same name is already in the pending list.</returns>
    bool TryAddStaBound<TTool>() where TTool : class;

    /// <summary>Gets the open generic tool types with <see cref="ToolRegistrationMode.PerInvocation"/>.</summary>
    IReadOnlyList<Type> ToolTypes { get; }

    /// <summary>Gets the open generic tool types with <see cref="ToolRegistrationMode.StaBound"/>.</summary>
    IReadOnlyList<Type> StaBoundToolTypes { get; }
}
