using System.Reflection;

using ExcelDna.Registration;

namespace Mimebex.XllExpress.Extensibility.Builders;

/// <summary>
/// Builder for configuring UDF (User Defined Function) registrations.
/// </summary>
public interface IUdfBuilder
{
    /// <summary>
    /// Registers specific types containing UDF methods.
    /// </summary>
    /// <param name="types">Types containing UDF methods.</param>
    /// <returns>This UDF builder for chaining.</returns>
    IUdfBuilder RegisterFunctions( params Type[] types );

    /// <summary>
    /// Registers an assembly to be scanned for ExcelFunction attributes.
    /// </summary>
    /// <param name="assembly">Assembly to scan for UDFs.</param>
    /// <returns>This UDF builder for chaining.</returns>
    IUdfBuilder RegisterAssembly( Assembly assembly );

    /// <summary>
    /// Registers a factory function for creating <see cref="ExcelFunctionRegistration"/> objects directly.
    /// This provides full control over UDF registration for advanced scenarios.
    /// </summary>
    /// <param name="registrationFactory">Factory function that creates UDF registrations from the service provider.</param>
    /// <returns>This UDF builder for chaining.</returns>
    IUdfBuilder RegisterRegistrations( Func<IServiceProvider, IEnumerable<ExcelFunctionRegistration>> registrationFactory );

    /// <summary>
    /// Registers a UDF library type with explicit configuration.
    /// Methods are registered immediately and can be configured.
    /// </summary>
    /// <param name="udfLibraryType">Type that inherits from UdfLibrary.</param>
    /// <param name="configure">Configuration action for registration options.</param>
    /// <returns>This UDF builder for chaining.</returns>
    IUdfBuilder RegisterUdfLibrary( Type udfLibraryType, Action<UdfRegistrationOptions> configure );

    /// <summary>
    /// Registers a UDF library type with default configuration.
    /// </summary>
    /// <param name="udfLibraryType">Type that inherits from UdfLibrary.</param>
    /// <returns>This UDF builder for chaining.</returns>
    IUdfBuilder RegisterUdfLibrary( Type udfLibraryType );

    /// <summary>
    /// Registers all UDF library types found in an assembly with explicit configuration.
    /// </summary>
    /// <param name="assembly">Assembly to scan.</param>
    /// <param name="configure">Configuration action for registration options (applied to all types).</param>
    /// <returns>This UDF builder for chaining.</returns>
    IUdfBuilder RegisterUdfLibrary( Assembly assembly, Action<UdfRegistrationOptions> configure );

    /// <summary>
    /// Registers all UDF library types found in an assembly with default configuration.
    /// </summary>
    /// <param name="assembly">Assembly to scan.</param>
    /// <returns>This UDF builder for chaining.</returns>
    IUdfBuilder RegisterUdfLibrary( Assembly assembly );

    /// <summary>
    /// Gets the function types that have been registered.
    /// </summary>
    IReadOnlyList<Type> FunctionTypes { get; }

    /// <summary>
    /// Gets the assemblies that have been registered.
    /// </summary>
    IReadOnlyList<Assembly> Assemblies { get; }

    /// <summary>
    /// Gets the UDF library types that have been registered.
    /// </summary>
    IReadOnlyList<Type> UdfLibraryTypes { get; }

    /// <summary>
    /// Gets the UDF libraries with their registration options.
    /// </summary>
    IReadOnlyList<( Type Type, UdfRegistrationOptions Options )> UdfLibrariesWithOptions { get; }

    /// <summary>
    /// Gets all registrations (from registration factories and UDF libraries).
    /// This method evaluates registration factories and UDF library registrations at call time.
    /// </summary>
    /// <param name="serviceProvider">The service provider (required for UDF library registrations).</param>
    IEnumerable<ExcelFunctionRegistration> GetAllRegistrations( IServiceProvider serviceProvider );

    /// <summary>
    /// Gets all function types and assemblies to be scanned.
    /// This method allows deferred evaluation of assembly scanning, ensuring that
    /// the assembly param represents the final discovered UDF class.
    /// </summary>
    /// <param name="udfClassAttributeName">The name of the [ExcelUdfClass] attribute to check for.</param>
    /// <returns>All function types from both direct registration and assembly scanning.</returns>
    IEnumerable<Type> GetAllFunctionTypes( string? udfClassAttributeName = null );
}
