/*
 * Drives the module manager through its lifecycle with small modules that append "configure",
 * "init" and "stop" entries to a shared Log, so order and skipped steps show up as list contents.
 * Start sets the error policy and optional feature gate, registers the types, calls Validate and
 * then CreateAndConfigure; tests call Initialize and ShutdownAsync themselves. The Provider
 * answers only for Log, which is how the modules' constructors receive it. Validation is tested
 * for cycles and missing dependencies, the gate for disabled modules, and both error policies for
 * creation, initialization and shutdown failures.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimebex.Features;
using Mimebex.ModuleExpress;
using Mimebex.ModuleExpress.Exceptions;

namespace Mimebex.Tests.ModuleExpress;

public class ModuleManagerTests
{
    /// <summary>
    /// String list the modules append to; a named type so the provider can hand it out by type.
    /// </summary>
    public sealed class Log : List<string>;

    private sealed class Provider(Log log) : IServiceProvider
    {
        public object? GetService(Type serviceType) => serviceType == typeof(Log) ? log : null;
    }

    /// <summary>
    /// Base for most modules here: each lifecycle call records its verb and the module id, such as
    /// "init core".
    /// </summary>
    public abstract class LoggingModule(Log log, string id) : IAppModule
    {
        public void ConfigureServices(IServiceCollection services) => log.Add("configure " + id);
        public virtual void OnInitialized(IServiceProvider services) => log.Add("init " + id);
        public virtual ValueTask OnShutdownAsync(CancellationToken cancellationToken)
        {
            log.Add("stop " + id);
            return ValueTask.CompletedTask;
        }
    }

    [AppModule(Id = "core", Name = "Core", LoadOrder = 100)]
    public sealed class CoreModule(Log log) : LoggingModule(log, "core");

    [AppModule(Id = "data", Name = "Data", LoadOrder = 200, Dependencies = ["core"])]
    public sealed class DataModule(Log log) : LoggingModule(log, "data");

    /// <summary>
    /// ui has the lowest LoadOrder, 1, but depends on data, which depends on core, so dependencies
    /// must outrank LoadOrder.
    /// </summary>
    [AppModule(Id = "ui", Name = "UI", LoadOrder = 1, Dependencies = ["data"])]
    public sealed class UiModule(Log log) : LoggingModule(log, "ui");

    [AppModule(Id = "misc", Name = "Misc", LoadOrder = 10)]
    public sealed class MiscModule(Log log) : LoggingModule(log, "misc");

    [AppModule(Id = "bad", Name = "Bad", LoadOrder = 150)]
    public sealed class BadInitModule(Log log) : LoggingModule(log, "bad")
    {
        public override void OnInitialized(IServiceProvider services) => throw new InvalidOperationException("boom");
    }

    /// <summary>
    /// Has no LoadOrder and throws from its constructor, so it fails during creation, before any
    /// ConfigureServices call.
    /// </summary>
    [AppModule(Id = "broken", Name = "Broken")]
    public sealed class BrokenCtorModule : IAppModule
    {
        public BrokenCtorModule() => throw new InvalidOperationException("ctor");
        public void OnInitialized(IServiceProvider services) { }
    }

    [AppModule(Id = "hang", Name = "Hang", LoadOrder = 300, Dependencies = ["data"])]
    public sealed class HangingModule(Log log) : LoggingModule(log, "hang")
    {
        /// <summary>
        /// Returns a task that never completes, so this module's shutdown can only end by running
        /// out of the time budget.
        /// </summary>
        public override ValueTask OnShutdownAsync(CancellationToken cancellationToken) =>
            new(new TaskCompletionSource().Task);
    }

    /// <summary>
    /// a and b depend on each other, forming the cycle Validate must report.
    /// </summary>
    [AppModule(Id = "a", Name = "A", Dependencies = ["b"])]
    public sealed class CycleA : IAppModule { public void OnInitialized(IServiceProvider services) { } }

    [AppModule(Id = "b", Name = "B", Dependencies = ["a"])]
    public sealed class CycleB : IAppModule { public void OnInitialized(IServiceProvider services) { } }

    /// <summary>
    /// Depends on an id that no registered module has.
    /// </summary>
    [AppModule(Id = "orphan", Name = "Orphan", Dependencies = ["ghost"])]
    public sealed class OrphanModule : IAppModule { public void OnInitialized(IServiceProvider services) { } }

    /// <summary>
    /// Feature gate that reports each listed id as unavailable and every other id as available.
    /// </summary>
    private sealed class Gate(params string[] off) : IModuleFeatureGate
    {
        public bool IsAvailable(string moduleId) => !off.Contains(moduleId);
    }

    private static (ModuleManager Manager, Log Log) Start(ModuleErrorPolicy policy, IModuleFeatureGate? gate, params Type[] types)
    {
        var log = new Log();
        var manager = new ModuleManager { ErrorPolicy = policy };
        // The gate is set before Validate and CreateAndConfigure because the disabled-dependency
        // check is expected to throw from inside Start.
        if (gate is not null) manager.SetFeatureGate(gate);
        foreach (var t in types) manager.RegisterModule(t);
        manager.Validate();
        var provider = new Provider(log);
        // Modules are constructed and configured here, so FailFast creation errors surface from
        // Start itself.
        manager.CreateAndConfigure(new ServiceCollection(), provider);
        return (manager, log);
    }

    [Fact]
    public async Task StartsDependenciesFirstThenLoadOrder_AndStopsInReverse()
    {
        var (manager, log) = Start(ModuleErrorPolicy.FailFast, null,
            typeof(MiscModule), typeof(DataModule), typeof(UiModule), typeof(CoreModule));

        // A fresh Provider over the same Log, so init entries follow the configure entries in one
        // list.
        var result = manager.Initialize(new Provider(log));

        // ui has the lowest LoadOrder, so its chain core -> data -> ui comes first, then misc.
        Assert.Equal(["core", "data", "ui", "misc"], result.LoadedModules);
        // ConfigureServices runs in the same resolved order as initialization.
        Assert.Equal(["configure core", "configure data", "configure ui", "configure misc"], log.Take(4));
        Assert.Equal(ModuleState.Initialized, manager.GetModuleState("ui"));
        // An unknown id reports NotStarted instead of throwing.
        Assert.Equal(ModuleState.NotStarted, manager.GetModuleState("nope"));

        log.Clear();
        await manager.ShutdownAsync(TimeSpan.FromSeconds(5));
        // Shutdown runs the load order backwards: misc first, core last.
        Assert.Equal(["stop misc", "stop ui", "stop data", "stop core"], log);
        // State can also be queried by module type.
        Assert.Equal(ModuleState.ShutDown, manager.GetModuleState(typeof(CoreModule)));
    }

    [Fact]
    public void Validate_ReportsCycleWithItsPath()
    {
        var manager = new ModuleManager().RegisterModule<CycleA>().RegisterModule<CycleB>();

        var ex = Assert.Throws<CyclicDependencyFoundException>(manager.Validate);
        // The path starts and ends with the same id, closing the loop.
        Assert.Equal(["a", "b", "a"], ex.CyclePath);
    }

    [Fact]
    public void Validate_ReportsMissingDependency()
    {
        var manager = new ModuleManager().RegisterModule<CoreModule>().RegisterModule<OrphanModule>();

        var ex = Assert.Throws<ModuleNotFoundException>(manager.Validate);
        // The exception names both the missing id and the module that asked for it.
        Assert.Equal(("ghost", "orphan"), (ex.MissingModuleName, ex.DependentModuleName));
    }

    [Fact]
    public void FeatureGate_DisabledDependencyOfEnabledModuleThrows()
    {
        // Disabling core while data stays enabled is an error thrown during Start, naming data and
        // its disabled dependency core.
        var ex = Assert.Throws<ModuleDependencyDisabledException>(() =>
            Start(ModuleErrorPolicy.FailFast, new Gate("core"), typeof(CoreModule), typeof(DataModule)));
        Assert.Equal(("data", "core"), (ex.ModuleName, ex.DependencyModuleName));
    }

    [Fact]
    public void FeatureGate_DisabledModulesAreSkippedAndStillListed()
    {
        // Both data and ui are disabled, so no enabled module depends on a disabled one and Start
        // succeeds.
        var (manager, log) = Start(ModuleErrorPolicy.FailFast, new Gate("data", "ui"),
            typeof(CoreModule), typeof(DataModule), typeof(UiModule));

        var result = manager.Initialize(new Provider(log));

        Assert.Equal(["core"], result.LoadedModules);
        Assert.Equal(ModuleState.Disabled, manager.GetModuleState("ui"));
        // Disabled modules stay registered: three in the list, only core loaded, and data is never
        // even configured.
        Assert.Equal(3, manager.GetRegisteredModules().Count);
        Assert.DoesNotContain("configure data", log);
    }

    [Fact]
    public void FailFast_InitializeErrorThrowsModuleInitializeException()
    {
        // bad has LoadOrder 150, between core at 100 and data at 200, so data has not been
        // initialized when bad throws.
        var (manager, log) = Start(ModuleErrorPolicy.FailFast, null, typeof(CoreModule), typeof(BadInitModule), typeof(DataModule));

        var ex = Assert.Throws<ModuleInitializeException>(() => manager.Initialize(new Provider(log)));

        Assert.Equal("bad", ex.ModuleName);
        // The module's own exception is kept as InnerException.
        Assert.IsType<InvalidOperationException>(ex.InnerException);
        Assert.DoesNotContain("init data", log);
    }

    [Fact]
    public void ContinueAndCollect_RecordsErrorsAndLoadsTheRest()
    {
        // BrokenCtorModule fails while being created and BadInitModule while initializing; with
        // ContinueAndCollect both are recorded and the others still load.
        var (manager, log) = Start(ModuleErrorPolicy.ContinueAndCollect, null,
            typeof(CoreModule), typeof(BadInitModule), typeof(DataModule), typeof(BrokenCtorModule));

        var result = manager.Initialize(new Provider(log));

        // Success is false while HasPartialFailures is true: some modules loaded and some failed.
        Assert.False(result.Success);
        Assert.True(result.HasPartialFailures);
        Assert.Equal(["core", "data"], result.LoadedModules);
        Assert.Equal(["bad"], result.FailedModules);
        // FailedModules lists only bad, while Errors also holds the earlier creation failure,
        // recorded under the class name rather than the attribute id "broken".
        Assert.Equal(
            [(nameof(BrokenCtorModule), ModuleLifecyclePhase.Creating), ("bad", ModuleLifecyclePhase.Initializing)],
            result.Errors.Select(e => (e.ModuleId, e.Phase)));
        Assert.Equal(ModuleState.Failed, manager.GetModuleState("bad"));
    }

    [Fact]
    public void FailFast_CreationErrorStopsConfigure()
    {
        // Under FailFast a constructor exception is wrapped in ModuleInitializeException and
        // escapes from Start.
        Assert.Throws<ModuleInitializeException>(() =>
            Start(ModuleErrorPolicy.FailFast, null, typeof(BrokenCtorModule), typeof(CoreModule)));
    }

    [Fact]
    public async Task Shutdown_SpentBudgetRecordsRemainingModulesWithoutTeardown()
    {
        // hang depends on data, so shutdown reaches it first and blocks there.
        var (manager, log) = Start(ModuleErrorPolicy.FailFast, null, typeof(CoreModule), typeof(DataModule), typeof(HangingModule));
        manager.Initialize(new Provider(log));
        log.Clear();

        // The 100 ms budget runs out while hang's shutdown is still pending.
        var result = await manager.ShutdownAsync(TimeSpan.FromMilliseconds(100));

        // No stop entries at all: once the budget is spent, data and core are not torn down
        // either.
        Assert.Empty(log);
        // Each unfinished module gets a ShuttingDown error, in shutdown order: hang, data, core.
        Assert.Equal(["hang", "data", "core"], result.Errors.Select(e => e.ModuleId));
        Assert.All(result.Errors, e => Assert.Equal(ModuleLifecyclePhase.ShuttingDown, e.Phase));
        // Modules left without teardown keep the Initialized state.
        Assert.Equal(ModuleState.Initialized, manager.GetModuleState("core"));
    }
}
