namespace Mimebex.ModuleExpress;

/// <summary>
/// Represents the result of loading modules.
/// </summary>
public class ModuleLoadResult
{
    /// <summary>
    /// Success looks only at _errors. A result with no errors reads as Success even if a module was
    /// marked failed or nothing was loaded ("All 0 modules loaded successfully").
    /// HasPartialFailures is false when every module failed. The exposed lists are live read-only
    /// views, not snapshots.
    /// </summary>
    private readonly List<ModuleError> _errors = [];
    private readonly List<string> _loadedModuleIds = [];
    private readonly List<string> _failedModuleIds = [];

    /// <summary>
    /// Gets whether all modules were loaded successfully.
    /// </summary>
    public bool Success => _errors.Count == 0;

    /// <summary>
    /// Gets whether some modules were loaded while others failed.
    /// </summary>
    public bool HasPartialFailures => _errors.Count > 0 && _loadedModuleIds.Count > 0;

    /// <summary>
    /// Gets the collection of errors that occurred during loading.
    /// </summary>
    public IReadOnlyList<ModuleError> Errors => _errors.AsReadOnly();

    /// <summary>
    /// Gets the IDs of modules that were successfully loaded.
    /// </summary>
    public IReadOnlyList<string> LoadedModules => _loadedModuleIds.AsReadOnly();

    /// <summary>
    /// Gets the IDs of modules that failed to load.
    /// </summary>
    public IReadOnlyList<string> FailedModules => _failedModuleIds.AsReadOnly();

    /// <summary>
    /// Adds an error to the collection.
    /// </summary>
    public void AddError(ModuleError error)
    {
        _errors.Add(error);
    }

    /// <summary>
    /// Marks a module as successfully loaded.
    /// </summary>
    public void AddLoadedModule(string moduleId)
    {
        // Ids are not de-duplicated, so adding one twice counts twice in ToString. The lists are
        // not synchronized.
        _loadedModuleIds.Add(moduleId);
    }

    /// <summary>
    /// Marks a module as failed to load.
    /// </summary>
    public void AddFailedModule(string moduleId)
    {
        _failedModuleIds.Add(moduleId);
    }

    /// <summary>
    /// Gets a human-readable summary of the load result.
    /// </summary>
    public override string ToString()
    {
        // Example: 3 loaded, 1 failed, 2 errors gives "3 modules loaded, 1 failed, 2 errors".
        return Success
            ? $"All {_loadedModuleIds.Count} modules loaded successfully"
            : $"{_loadedModuleIds.Count} modules loaded, {_failedModuleIds.Count} failed, {_errors.Count} errors";
    }
}
