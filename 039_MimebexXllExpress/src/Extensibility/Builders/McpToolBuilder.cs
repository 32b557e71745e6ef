
/*
 * Records tool types in two lists. Every accepted type goes into ToolTypes, and types added
 * through the STA-bound methods also go into StaBoundToolTypes. A type counts as a duplicate if it
 * is already in ToolTypes, whichever method added it. On a duplicate, Add and AddStaBound throw
 * InvalidOperationException, while TryAdd and TryAddStaBound return false and add nothing. Both
 * properties return the underlying lists, so later additions show through earlier reads.
 */
namespace Mimebex.XllExpress.Extensibility.Builders;

/// <summary>
/// Collects MCP tool types that modules want the host to expose.
/// Analogous to <see cref="IRibbonBuilder"/>: consumers only add tool types here.
/// </summary>
public sealed class McpToolBuilder : IMcpToolBuilder
{
    private readonly List<Type> _toolTypes = new List<Type>();
    /// <summary>
    /// Always a subset of _toolTypes, in the same relative order.
    /// </summary>
    private readonly List<Type> _staBoundToolTypes = new List<Type>();

    /// <inheritdoc />
    public IReadOnlyList<Type> ToolTypes => _toolTypes;

    /// <inheritdoc />
    public IReadOnlyList<Type> StaBoundToolTypes => _staBoundToolTypes;

    /// <inheritdoc />
    public IMcpToolBuilder Add<TTool>() where TTool : class
    {
        var type = typeof(TTool);
        EnsureNotRegistered(type);
        _toolTypes.Add(type);
        return this;
    }

    /// <inheritdoc />
    public IMcpToolBuilder AddStaBound<TTool>() where TTool : class
    {
        var type = typeof(TTool);
        EnsureNotRegistered(type);
        _toolTypes.Add(type);
        _staBoundToolTypes.Add(type);
        return this;
    }

    /// <inheritdoc />
    public bool TryAdd<TTool>() where TTool : class
    {
        var type = typeof(TTool);
        // A type already added as STA-bound also makes this return false, and it is not moved
        // between lists.
        if (_toolTypes.Contains(type))
        {
            return false;
        }

        _toolTypes.Add(type);
        return true;
    }

    /// <inheritdoc />
    public bool TryAddStaBound<TTool>() where TTool : class
    {
        var type = typeof(TTool);
        if (_toolTypes.Contains(type))
        {
            return false;
        }

        _toolTypes.Add(type);
        _staBoundToolTypes.Add(type);
        return true;
    }

    private void EnsureNotRegistered(Type type)
    {
        if (_toolTypes.Contains(type))
        {
            throw new InvalidOperationException(
                $"MCP tool type {type.FullName} is already registered. Duplicate registration is almost always a copy-paste bug — remove the duplicate call.");
        }
    }
}
