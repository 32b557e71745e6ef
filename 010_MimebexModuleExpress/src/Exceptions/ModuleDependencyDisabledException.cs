namespace Mimebex.ModuleExpress.Exceptions;

/// <summary>
/// Thrown when a module that is <b>enabled</b> depends on another module that a feature flag has turned <b>disabled</b>.
/// </summary>
/// <remarks>
/// <para>
/// This is a <b>build-integrity guard</b>. An enabled module reaches deep into the dependency it requires: an
/// in-process service, a NuGet package, an npm package. If that dependency is switched off by a feature flag while
/// the dependent module is still on, a shipped build would try to resolve a service or load an assembly that was
/// tree-shaken away, which becomes a runtime <c>NullReferenceException</c> or a fail-fast at boot.
/// </para>
/// <para>
/// The exception message is clear and attributable:
/// </para>
/// <code>
/// Module 'Communication' is enabled but depends on 'Recipes', which is turned OFF by a feature flag.
/// A shipped build must not enable a module whose feature-flagged dependency is off.
/// Either enable the feature for 'Recipes', or gate 'Communication' off behind the same (or a stricter) flag.
/// </code>
/// <para>
/// To produce the message above, this exception carries the dependent module and the disabled dependency alongside the
/// base <see cref="ModularityException.ModuleName"/>, which is bound to the dependent module (the enabled one).
/// </para>
/// </remarks>
public sealed class ModuleDependencyDisabledException : ModularityException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ModuleDependencyDisabledException"/> class.
    /// </summary>
    /// <param name="moduleName">The enabled module (the dependent) whose dependency is disabled.</param>
    /// <param name="dependencyModuleName">The disabled dependency that <paramref name="moduleName"/> requires.</param>
    public ModuleDependencyDisabledException(string moduleName, string dependencyModuleName)
        : base(
            moduleName,
            $"Module '{moduleName}' is enabled but depends on '{dependencyModuleName}', which is turned OFF by a " +
            $"feature flag. A shipped build must not enable a module whose feature-flagged dependency is off. " +
            $"Either enable the feature for '{dependencyModuleName}', or gate '{moduleName}' off behind the same " +
            $"(or a stricter) flag.")
    {
        // Both names are plain strings, so swapped arguments compile and silently reverse the
        // blame in the message. For ("Communication", "Recipes"), ModuleName is "Communication"
        // and DependencyModuleName is "Recipes", which lets handlers act on either side without
        // parsing the message.
        DependencyModuleName = dependencyModuleName;
    }

    /// <summary>
    /// Gets the name of the disabled dependency that <see cref="ModularityException.ModuleName"/> requires.
    /// </summary>
    public string DependencyModuleName { get; }
}
