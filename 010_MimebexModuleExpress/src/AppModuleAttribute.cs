using System.Reflection;

namespace Mimebex.ModuleExpress;

/// <summary>
/// Marks a type as an application module with metadata for load ordering and display.
/// Metadata can also be provided via code during DI registration.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public sealed class AppModuleAttribute : Attribute
{
    /// <summary>
    /// Gets the unique identifier for the module.
    /// Used for dependency resolution and logging.
    /// </summary>
    public required string Id { get; init; }

    /// <summary>
    /// Gets the display name for the module.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the load order when no dependencies exist.
    /// Lower values are loaded first.
    /// </summary>
    public int LoadOrder { get; init; } = 100;

    /// <summary>
    /// Gets the array of module IDs this module depends on.
    /// </summary>
    public string[] Dependencies { get; init; } = [];

    /// <summary>
    /// Gets the optional business stack/category for the module.
    /// Can be overridden by module's Describe() method.
    /// </summary>
    public ModuleStack Stack { get; init; } = ModuleStack.None;

    /// <summary>
    /// Extracts the attribute from a module type.
    /// </summary>
    /// <param name="moduleType">The type to extract from.</param>
    /// <returns>The attribute if found; otherwise an exception is thrown.</returns>
    public static AppModuleAttribute FromType(Type moduleType)
    {
        // Checked up front so a null type fails with ArgumentNullException rather than a
        // NullReferenceException inside the reflection call.
        ArgumentNullException.ThrowIfNull(moduleType);

        // AllowMultiple = false means at most one attribute can be found here. Inherited = false
        // means a subclass of a decorated module gets nothing and has to carry its own
        // [AppModule].
        var attribute = moduleType.GetCustomAttribute<AppModuleAttribute>();
        return attribute ?? throw new InvalidOperationException(
            $"Module type {moduleType.Name} must be decorated with [AppModule] attribute.");
    }

    /// <summary>
    /// Tries to extract the attribute from a module type.
    /// </summary>
    /// <param name="moduleType">The type to extract from.</param>
    /// <param name="attribute">The attribute if found.</param>
    /// <returns>True if the attribute was found, false otherwise.</returns>
    public static bool TryFromType(Type moduleType, out AppModuleAttribute attribute)
    {
        ArgumentNullException.ThrowIfNull(moduleType);

        // The null-forgiving operator only hides the warning. When the method returns false,
        // attribute is null, so callers must check the return value before using it.
        attribute = moduleType.GetCustomAttribute<AppModuleAttribute>()!;
        return attribute is not null;
    }
}
