namespace Mimebex.ModuleExpress;

/// <summary>
/// Represents a registered module type with its associated metadata.
/// </summary>
/// <param name="ModuleType">The concrete type of the module.</param>
/// <param name="Attribute">The module metadata attribute containing ID, load order, and dependencies.</param>
/// <param name="Descriptor">The module descriptor returned by <see cref="IAppModule.Describe"/>, or <c>null</c> if not yet created.</param>
public sealed record RegisteredModule(
    Type ModuleType,
    AppModuleAttribute Attribute,
    ModuleDescriptor? Descriptor);
