using System.Reflection;

using ExcelDna.Registration;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Mimebex.XllExpress.Extensibility.Services;

namespace Mimebex.XllExpress.Extensibility.Builders;

/// <summary>
/// Builder for configuring UDF (User Defined Function) registrations.
/// </summary>
public class UdfBuilder( ILogger<UdfBuilder>? logger = null ) : IUdfBuilder
{
    private readonly ILogger<UdfBuilder>? _logger = logger;

    private readonly List<Type> _functionTypes = [ ];
    private readonly List<Assembly> _assemblies = [ ];
    private readonly List<Func<IServiceProvider, IEnumerable<ExcelFunctionRegistration>>> _registrationFactories = [ ];
    private readonly List<( Type Type, UdfRegistrationOptions Options )> _udfLibraries = [ ];

    /// <summary>
    /// Gets the function types that have been registered.
    /// </summary>
    public IReadOnlyList<Type> FunctionTypes => _functionTypes.AsReadOnly();

    /// <summary>
    /// Gets the assemblies that have been registered.
    /// </summary>
    public IReadOnlyList<Assembly> Assemblies => _assemblies.AsReadOnly();

    /// <summary>
    /// Gets the UDF library types that have been registered.
    /// </summary>
    public IReadOnlyList<Type> UdfLibraryTypes => _udfLibraries.Select( x => x.Type ).ToList().AsReadOnly();

    /// <summary>
    /// Gets the UDF libraries with their registration options.
    /// </summary>
    public IReadOnlyList<( Type Type, UdfRegistrationOptions Options )> UdfLibrariesWithOptions => _udfLibraries.AsReadOnly();

    /// <summary>
    /// Gets the registration factories that have been registered.
    /// </summary>
    public IReadOnlyList<Func<IServiceProvider, IEnumerable<ExcelFunctionRegistration>>> RegistrationFactories => _registrationFactories.AsReadOnly();


    /// <summary>
    /// Registers specific types containing UDF methods.
    /// </summary>
    /// <param name="types">Types containing UDF methods.</param>
    /// <returns>This UDF builder for chaining.</returns>
    public IUdfBuilder RegisterFunctions( params Type[] types )
    {
        ArgumentNullException.ThrowIfNull( types );

        foreach ( var type in types )
        {
            // Null entries are skipped and a type already present is ignored, keeping the first
            // registration order.
            if ( type != null && !_functionTypes.Contains( type ) )
            {
                _functionTypes.Add( type );
                _logger?.LogDebug( "Registered UDF type: {TypeName}", type.FullName );
            }
        }

        return this;
    }

    /// <summary>
    /// Registers an assembly to be scanned for ExcelFunction attributes.
    /// </summary>
    /// <param name="assembly">Assembly to scan for UDFs.</param>
    /// <returns>This UDF builder for chaining.</returns>
    public IUdfBuilder RegisterAssembly( Assembly assembly )
    {
        ArgumentNullException.ThrowIfNull( assembly );

        // Registering the same assembly twice has no effect.
        if ( !_assemblies.Contains( assembly ) )
        {
            _assemblies.Add( assembly );
            _logger?.LogDebug( "Registered UDF assembly: {AssemblyName}", assembly.GetName().Name );
        }

        return this;
    }

    /// <summary>
    /// Registers a factory function for creating <see cref="ExcelFunctionRegistration"/> objects directly.
    /// This provides full control over UDF registration for advanced scenarios.
    /// </summary>
    /// <param name="registrationFactory">Factory function that creates UDF registrations from the service provider.</param>
    /// <returns>This UDF builder for chaining.</returns>
    public IUdfBuilder RegisterRegistrations( Func<IServiceProvider, IEnumerable<ExcelFunctionRegistration>> registrationFactory )
    {
        ArgumentNullException.ThrowIfNull( registrationFactory );

        // Factories are not deduplicated; adding the same delegate twice yields its registrations
        // twice.
        _registrationFactories.Add( registrationFactory );
        _logger?.LogDebug( "Registered UDF registration factory" );

        return this;
    }

    #region UdfLibrary Registration Methods

    /// <summary>
    /// Registers a UDF library type with explicit configuration.
    /// Methods are registered immediately and can be configured.
    /// </summary>
    /// <param name="udfLibraryType">Type that inherits from UdfLibrary.</param>
    /// <param name="configure">Configuration action for registration options.</param>
    /// <returns>This UDF builder for chaining.</returns>
    public IUdfBuilder RegisterUdfLibrary( Type udfLibraryType, Action<UdfRegistrationOptions> configure )
    {
        ArgumentNullException.ThrowIfNull( udfLibraryType );
        ArgumentNullException.ThrowIfNull( configure );

        var options = new UdfRegistrationOptions();
        // The configure action runs once, here; the options are fixed at registration, not at
        // GetAllRegistrations.
        configure( options );

        // Library types are not deduplicated; registering one type twice yields two entries, each
        // with its own options.
        _udfLibraries.Add( ( udfLibraryType, options ) );
        _logger?.LogDebug( "Registered UDF library {TypeName} with category prefix '{CategoryPrefix}'",
            udfLibraryType.FullName, options.CategoryPrefix );

        return this;
    }

    /// <summary>
    /// Registers a UDF library type with default configuration.
    /// </summary>
    /// <param name="udfLibraryType">Type that inherits from UdfLibrary.</param>
    /// <returns>This UDF builder for chaining.</returns>
    public IUdfBuilder RegisterUdfLibrary( Type udfLibraryType )
    {
        ArgumentNullException.ThrowIfNull( udfLibraryType );

        _udfLibraries.Add( ( udfLibraryType, new UdfRegistrationOptions() ) );
        _logger?.LogDebug( "Registered UDF library {TypeName} with default options", udfLibraryType.FullName );

        return this;
    }

    /// <summary>
    /// Registers all UDF library types found in an assembly with explicit configuration.
    /// </summary>
    /// <param name="assembly">Assembly to scan.</param>
    /// <param name="configure">Configuration action for registration options (applied to all types).</param>
    /// <returns>This UDF builder for chaining.</returns>
    public IUdfBuilder RegisterUdfLibrary( Assembly assembly, Action<UdfRegistrationOptions> configure )
    {
        ArgumentNullException.ThrowIfNull( assembly );
        ArgumentNullException.ThrowIfNull( configure );

        var options = new UdfRegistrationOptions();
        // One options instance is shared by every type found in the assembly, so changing it later
        // affects all of them.
        configure( options );

        var udfTypes = ScanAssemblyForUdfTypes( assembly );
        var count = 0;
        foreach ( var type in udfTypes )
        {
            _udfLibraries.Add( ( type, options ) );
            count++;
        }

        _logger?.LogDebug( "Registered {Count} UDF types from assembly {AssemblyName} with category prefix '{CategoryPrefix}'",
            count, assembly.GetName().Name, options.CategoryPrefix );

        return this;
    }

    /// <summary>
    /// Registers all UDF library types found in an assembly with default configuration.
    /// </summary>
    /// <param name="assembly">Assembly to scan.</param>
    /// <returns>This UDF builder for chaining.</returns>
    public IUdfBuilder RegisterUdfLibrary( Assembly assembly )
    {
        ArgumentNullException.ThrowIfNull( assembly );

        // One default options instance is shared by every type found in the assembly.
        var defaultOptions = new UdfRegistrationOptions();
        var udfTypes = ScanAssemblyForUdfTypes( assembly );
        var count = 0;
        foreach ( var type in udfTypes )
        {
            _udfLibraries.Add( ( type, defaultOptions ) );
            count++;
        }

        _logger?.LogDebug( "Registered {Count} UDF types from assembly {AssemblyName} with default options",
            count, assembly.GetName().Name );

        return this;
    }

    private IEnumerable<Type> ScanAssemblyForUdfTypes( Assembly assembly )
    {
        Type[] types;
        try
        {
            types = assembly.GetTypes();
        }
        catch ( ReflectionTypeLoadException ex )
        {
            // Types that failed to load come back as null entries; keeping the rest lets a partly
            // loadable assembly still contribute its UDF types.
            types = ex.Types.Where( t => t != null ).Cast<Type>().ToArray();
            _logger?.LogWarning( ex, "Some types in assembly {AssemblyName} could not be loaded", assembly.GetName().Name );
        }

        // The filter is lazy, but both assembly overloads enumerate it at once, so scanning
        // happens at registration time. Only public static methods are checked, and attributes are
        // matched by type name ("ExcelUDF" or "ExcelUDFAttribute"), so no reference to the
        // attribute's assembly is needed.
        return types.Where( t =>
            t.GetMethods( BindingFlags.Public | BindingFlags.Static )
                .Any( m => m.GetCustomAttributes().Any( a =>
                    a.GetType().Name == "ExcelUDF" ||
                    a.GetType().Name == "ExcelUDFAttribute" ) ) );
    }

    #endregion


    /// <summary>
    /// Gets all registrations (from registration factories and UDF libraries).
    /// This method evaluates registration factories and UDF library registrations at call time.
    /// </summary>
    /// <returns>All UDF function registrations.</returns>
    /// <param name="serviceProvider">The service provider (required for UDF library registrations).</param>
    public IEnumerable<ExcelFunctionRegistration> GetAllRegistrations( IServiceProvider serviceProvider )
    {
        // This is an iterator, so this check and everything below run on first enumeration, not
        // when the method is called.
        ArgumentNullException.ThrowIfNull( serviceProvider );

        // 1. Yield from registration factories directly (advanced)
        foreach ( var factory in _registrationFactories )
        {
            IEnumerable<ExcelFunctionRegistration> registrations;
            try
            {
                registrations = factory( serviceProvider );
            }
            catch ( Exception ex )
            {
                _logger?.LogError( ex, "Error executing UDF registration factory" );
                // A throwing factory is logged and skipped so the remaining factories and
                // libraries still register.
                continue;
            }

            foreach ( var registration in registrations )
            {
                yield return registration;
            }
        }

        // 2. Process UDF library types using IUdfRegistrationFactory
        if ( _udfLibraries.Count > 0 )
        {
            // GetService returns null when the factory is not registered; library registrations
            // are then skipped with a warning instead of failing.
            var registrationFactory = serviceProvider.GetService<IUdfRegistrationFactory>();
            if ( registrationFactory == null )
            {
                _logger?.LogWarning(
                    "IUdfRegistrationFactory not registered. Skipping {Count} UDF library registrations.",
                    _udfLibraries.Count );
            }
            else
            {
                foreach ( var ( libraryType, options ) in _udfLibraries )
                {
                    IEnumerable<ExcelFunctionRegistration> libraryRegistrations;
                    try
                    {
                        libraryRegistrations = registrationFactory.CreateRegistrations( libraryType, options, serviceProvider );
                    }
                    catch ( Exception ex )
                    {
                        _logger?.LogError( ex, "Error creating UDF registrations for {TypeName}", libraryType.FullName );
                        // A failing library is skipped so the others still register.
                        continue;
                    }

                    foreach ( var registration in libraryRegistrations )
                    {
                        yield return registration;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gets all function types and assemblies to be scanned.
    /// This method allows deferred evaluation of assembly scanning, ensuring that
    /// the assembly param represents the final discovered UDF class.
    /// </summary>
    /// <param name="udfClassAttributeName">The name of the [ExcelUdfClass] attribute to check for.</param>
    /// <returns>All function types from both direct registration and assembly scanning.</returns>
    public IEnumerable<Type> GetAllFunctionTypes( string? udfClassAttributeName = null )
    {
        // Yield directly registered function types
        foreach ( var type in _functionTypes )
        {
            yield return type;
        }

        // Scan registered assemblies for types with the specified attribute
        if ( !string.IsNullOrEmpty( udfClassAttributeName ) )
        {
            foreach ( var assembly in _assemblies )
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch ( ReflectionTypeLoadException ex )
                {
                    types = ex.Types.Where( t => t != null ).Cast<Type>().ToArray();
                    _logger?.LogWarning( ex, "Some types in assembly {AssemblyName} could not be loaded", assembly.GetName().Name );
                }

                foreach ( var type in types )
                {
                    if ( HasAttribute( type, udfClassAttributeName ) )
                    {
                        yield return type;
                    }
                }
            }
        }
    }

    private static bool HasAttribute( Type type, string attributeName )
    {
        try
        {
            // Inherited attributes are not considered. Passing "ExcelUdfClassAttribute" matches
            // attribute types named "ExcelUdfClassAttribute" or "ExcelUdfClass"; passing
            // "ExcelUdfClass" matches only "ExcelUdfClass". Replace removes every occurrence of
            // "Attribute", not only a trailing one.
            return type.GetCustomAttributes( false )
                .Any( a => a.GetType().Name == attributeName ||
                          a.GetType().Name == attributeName.Replace( "Attribute", "" ) );
        }
        catch
        {
            // Any failure while reading a type's attributes counts as no match, so one bad type
            // does not stop the scan.
            return false;
        }
    }
}
