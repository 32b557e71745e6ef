/*
 * Exercises the logging stack: Serilog enrichers and structured-event helpers are checked by
 * capturing events in an in-memory sink, the file output by writing into a temporary folder, and
 * the Application Insights side by converting Serilog events, passing traces through the custom
 * events processor into a collecting processor, and stamping telemetry with the initializer.
 * LogOne builds a logger from a caller's configuration, logs one Information probe and returns the
 * single captured event, which the enricher tests read through Scalar.
 */
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mimebex.Logging;
using Mimebex.Logging.AppInsight;
using Mimebex.Logging.Framework;
using Mimebex.Logging.Serilog;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Extensions.Logging;
using SerilogEvent = Serilog.Events.LogEvent;

namespace Mimebex.Tests.Logging;

// Shares the telemetry user context with the licensing module, which the start tests run.
[Collection("Aspects")]
public class LoggingTests
{
    /// <summary>
    /// Serilog sink that keeps every emitted event in memory in emit order, so tests can assert on
    /// levels and properties without any file or network output.
    /// </summary>
    private sealed class MemorySink : ILogEventSink
    {
        public List<SerilogEvent> Events { get; } = new();
        public void Emit(SerilogEvent logEvent) => Events.Add(logEvent);
    }

    /// <summary>
    /// Terminal telemetry processor that records each item it receives; placed after the processor
    /// under test, it shows what was passed on and in what order.
    /// </summary>
    private sealed class Collect : ITelemetryProcessor
    {
        public List<ITelemetry> Items { get; } = new();
        public void Process(ITelemetry item) => Items.Add(item);
    }

    /// <summary>
    /// The using block ends the logger before the sink is read, and Assert.Single fails unless
    /// exactly the one probe event was captured.
    /// </summary>
    private static SerilogEvent LogOne(Func<LoggerConfiguration, LoggerConfiguration> configure)
    {
        var sink = new MemorySink();
        using (var log = configure(new LoggerConfiguration()).WriteTo.Sink(sink).CreateLogger())
            log.Information("probe");
        return Assert.Single(sink.Events);
    }

    /// <summary>
    /// Reads a property as a ScalarValue and returns its text, or an empty string for a null value;
    /// a missing name throws KeyNotFoundException and a non-scalar property throws
    /// InvalidCastException.
    /// </summary>
    private static string Scalar(SerilogEvent e, string name) =>
        ((ScalarValue)e.Properties[name]).Value?.ToString() ?? "";

    [Fact]
    public void SerilogEnrichments_AddBaseSetAndOnlyNonEmptyOptionalValues()
    {
        // InstallDate is an empty string to check that empty optional values are left out rather
        // than logged blank; InstallationId is not set at all and must be absent too.
        var e = LogOne(c => c.ConfigureEnrichments(new SerilogLoggingOptions { AppVersion = "2.0.1432", InstallDate = "" }));

        // With options the session id is exactly 12 lowercase hex digits, unlike the parameterless
        // overload tested next.
        Assert.Matches("^[0-9a-f]{12}$", Scalar(e, LogProperties.SessionId));
        Assert.Equal(Environment.OSVersion.VersionString, Scalar(e, LogProperties.OSVersion));
        Assert.Equal(Environment.Is64BitProcess, ((ScalarValue)e.Properties[LogProperties.Is64BitProcess]).Value);
        Assert.True(e.Properties.ContainsKey(LogProperties.DebuggerIsAttached));
        Assert.Equal("2.0.1432", Scalar(e, LogProperties.AppVersion));
        Assert.False(e.Properties.ContainsKey(LogProperties.InstallDate));
        Assert.False(e.Properties.ContainsKey(LogProperties.InstallationId));
    }

    [Fact]
    public void LegacyEnrichments_SessionIdIsTheFileTimeOfTheLocalStart()
    {
        var before = DateTime.Now.AddSeconds(-1);
        var e = LogOne(c => c.ConfigureEnrichments().WithMachineName());

        // Without options the session id is a file time; converted back with DateTime.FromFileTime
        // it must land within a second either side of the test's own start and end.
        var started = DateTime.FromFileTime(long.Parse(Scalar(e, LogProperties.SessionId)));
        Assert.InRange(started, before, DateTime.Now.AddSeconds(1));
        Assert.Equal(Environment.Is64BitOperatingSystem, ((ScalarValue)e.Properties[LogProperties.Is64BitOperatingSystem]).Value);
        Assert.Equal(Environment.MachineName, Scalar(e, LogProperties.MachineName));
    }

    [Fact]
    public void WindowsUserName_FailureOffWindowsLeavesPropertyOutWithoutThrowing()
    {
        // Whether UserName appears must equal OperatingSystem.IsWindows(): elsewhere the property
        // is left out and logging still completes without throwing.
        var e = LogOne(c => c.WithWindowsUserName());
        Assert.Equal(OperatingSystem.IsWindows(), e.Properties.ContainsKey(LogProperties.UserName));
    }

    [Fact]
    public void StructuralLogEvent_WritesInformationWithEventNameAndParameter()
    {
        var sink = new MemorySink();
        // Minimum level Verbose keeps any level gate from hiding the event, so the assertions
        // check the level LogEvent itself chose: Information.
        using (var log = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.Sink(sink).CreateLogger())
            log.LogEvent(Mimebex.Logging.LogEvent.InsertSnippet, "Decline curve");

        var e = Assert.Single(sink.Events);
        Assert.Equal(LogEventLevel.Information, e.Level);
        // The enum member name is logged as EventType text and the second argument as
        // EventParameter.
        Assert.Equal("InsertSnippet", Scalar(e, "EventType"));
        Assert.Equal("Decline curve", Scalar(e, "EventParameter"));
    }

    [Fact]
    public void LoggerMessageExtensions_AllTemplatesLoadAndCarryEventIdAndValue()
    {
        var sink = new MemorySink();
        using var serilog = new LoggerConfiguration().WriteTo.Sink(sink).CreateLogger();
        using var factory = new SerilogLoggerFactory(serilog);

        // The first call initialises every LoggerMessage.Define in the class at once.
        factory.CreateLogger("Test").AddInOpened(1234);

        // AddInOpened must carry event id 1001 inside the EventId structure and the duration as a
        // 64-bit DurationMs, so 1234 comes back as 1234L.
        var e = Assert.Single(sink.Events);
        var id = (StructureValue)e.Properties["EventId"];
        Assert.Contains(id.Properties, p => p.Name == "Id" && p.Value.ToString() == "1001");
        Assert.Equal(1234L, ((ScalarValue)e.Properties["DurationMs"]).Value);
    }

    [Fact]
    public void AddSerilogLogging_FileGetsInformationButNotDebugEvenWhenFloorIsDebug()
    {
        var dir = Path.Combine(Path.GetTempPath(), "mimebex-log-" + Guid.NewGuid().ToString("N"));
        try
        {
            // FileMinimumLevel is lowered to Debug, yet the file must hold the Information line
            // and not the Debug one, so a minimum above Debug still applies on the way to the
            // file; Seq is off so only file output is involved.
            var services = new ServiceCollection().AddSerilogLogging(new SerilogLoggingOptions
            {
                LogsDirectory = dir,
                FileMinimumLevel = LogLevel.Debug,
                EnableSeq = false,
            });
            using (var sp = services.BuildServiceProvider())
            {
                var logger = sp.GetRequiredService<ILogger<LoggingTests>>();
                logger.LogDebug("debug-line");
                logger.LogInformation("info-line {Count}", 3);
                // The lifetime handle is disposed before the file is read, ending the logger so
                // the written lines are expected to be in the file.
                sp.GetRequiredService<SerilogLifetimeHandle>().Dispose();
            }

            // Exactly one file matching logfile*.txt must exist in the fresh directory.
            var text = File.ReadAllText(Assert.Single(Directory.GetFiles(dir, "logfile*.txt")));
            Assert.Contains("[Information]", text);
            Assert.Contains("info-line 3", text);
            Assert.DoesNotContain("debug-line", text);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void AddApplicationInsightsLogging_RefusesMissingConnectionString()
    {
        // An empty connection string is rejected at registration with ArgumentException, before
        // any provider is built.
        Assert.Throws<ArgumentException>(() =>
            new ServiceCollection().AddApplicationInsightsLogging(new ApplicationInsightsLoggingOptions { ConnectionString = "" }));
    }

    [Fact]
    public void AddApplicationInsightsLogging_MinimumLevelAppliesAndHttpClientNeedsWarning()
    {
        var services = new ServiceCollection().AddApplicationInsightsLogging(new ApplicationInsightsLoggingOptions
        {
            ConnectionString = "InstrumentationKey=00000000-0000-0000-0000-000000000000;IngestionEndpoint=http://localhost:1/",
            MinimumLevel = LogLevel.Debug,
        });
        using var sp = services.BuildServiceProvider();
        var factory = sp.GetRequiredService<ILoggerFactory>();

        // MinimumLevel Debug applies to ordinary categories: Debug is enabled, Trace is not.
        Assert.True(factory.CreateLogger("Mimebex.Any").IsEnabled(LogLevel.Debug));
        Assert.False(factory.CreateLogger("Mimebex.Any").IsEnabled(LogLevel.Trace));
        // The HttpClient content category keeps its own floor: Information is off and Warning on,
        // although the general minimum is Debug.
        Assert.False(factory.CreateLogger("System.Net.Http.HttpClient.Content").IsEnabled(LogLevel.Information));
        Assert.True(factory.CreateLogger("System.Net.Http.HttpClient.Content").IsEnabled(LogLevel.Warning));
        // The custom initializer must be among the TelemetryClient's initializers, so items sent
        // through that client get the context tested at the end of this class.
        Assert.Contains(sp.GetRequiredService<Microsoft.ApplicationInsights.TelemetryClient>().TelemetryConfiguration.TelemetryInitializers,
            i => i is VelneBexTelemetryInitializer);
    }

    [Fact]
    public void CustomConverter_MovesContextPropertiesOutOfCustomProperties()
    {
        var e = LogOne(c => c.Enrich.WithProperty("SessionId", "s1").Enrich.WithProperty("AppVersion", "2.0")
            .Enrich.WithProperty("OSVersion", "Win").Enrich.WithProperty("Well", "A-1"));

        // Convert gets a null format provider and must yield exactly one telemetry item for the
        // one event.
        var t = Assert.Single(new CustomConverter().Convert(e, null!));

        // Context fields hold the quoted text form, so "s1" arrives as "\"s1\"", as Serilog
        // renders a string scalar.
        Assert.Equal("\"s1\"", t.Context.Session.Id);
        Assert.Equal("\"2.0\"", t.Context.Component.Version);
        Assert.Equal("\"Win\"", t.Context.Device.OperatingSystem);
        var props = ((ISupportProperties)t).Properties;
        // The three moved properties must leave the custom property bag, while the unrelated Well
        // property stays in it.
        Assert.False(props.ContainsKey("SessionId") || props.ContainsKey("AppVersion") || props.ContainsKey("OSVersion"));
        Assert.True(props.ContainsKey("Well"));
    }

    [Fact]
    public void EventsProcessor_ConvertsBusinessRangeTracesOnly()
    {
        // The processor forwards to next, so next.Items shows its output in processing order.
        var next = new Collect();
        var processor = new CustomEventsTelemetryProcessor(next);
        var stamp = new DateTimeOffset(2026, 1, 15, 10, 30, 0, TimeSpan.Zero);
        var licence = new TraceTelemetry("activated") { Timestamp = stamp };
        // Id 2004 must be converted to an event, 1200 must pass through untouched, and 3010 with
        // an EventName takes that name.
        licence.Properties["EventId"] = "2004";
        licence.Context.Session.Id = "abc";
        licence.Context.Operation.Id = "op-1";
        var filterFailed = new TraceTelemetry("filter");
        filterFailed.Properties["EventId"] = "1200";
        var named = new TraceTelemetry("summary");
        named.Properties["EventId"] = "3010";
        named.Properties["EventName"] = "UdfSessionSummary";

        processor.Process(licence);
        processor.Process(filterFailed);
        processor.Process(named);

        // With no EventName the event is named Event plus its id, and it keeps the trace's id
        // property, timestamp, session id and operation id.
        var evt = Assert.IsType<EventTelemetry>(next.Items[0]);
        Assert.Equal("Event2004", evt.Name);
        Assert.Equal("2004", evt.Properties["EventId"]);
        Assert.Equal(stamp, evt.Timestamp);
        Assert.Equal("abc", evt.Context.Session.Id);
        Assert.Equal("op-1", evt.Context.Operation.Id);
        // Assert.Same proves the out-of-range trace is forwarded as the same object, not a
        // replacement.
        Assert.Same(filterFailed, next.Items[1]);
        // An EventName property replaces the Event-plus-id name.
        Assert.Equal("UdfSessionSummary", Assert.IsType<EventTelemetry>(next.Items[2]).Name);
    }

    [Fact]
    public void TelemetryInitializer_StampsContextAndKeepsCallerProperties()
    {
        // Surrounding spaces and upper case are normalised before hashing, so this input gives the
        // same id as the lowercase address in the comment below.
        TelemetryUserContext.SetAuthenticatedUser("  Alice@Example.COM ");
        try
        {
            // First 8 bytes of SHA-256("alice@example.com"), as lowercase hex.
            Assert.Equal("ff8d9819fc0e12bf", TelemetryUserContext.AuthenticatedUserId);

            // The initializer puts AppVersion into the component version and InstallationId into
            // the user id, and takes the authenticated id from the static user context set above.
            var init = new VelneBexTelemetryInitializer(new ApplicationInsightsLoggingOptions { AppVersion = "2.0.1432", InstallationId = "inst1" });
            var trace = new TraceTelemetry("x");
            // A caller-set SessionId property must survive Initialize, while the session context
            // gets its own 12-digit hex id.
            trace.Properties["SessionId"] = "caller";
            init.Initialize(trace);

            Assert.Equal("2.0.1432", trace.Context.Component.Version);
            Assert.Equal("inst1", trace.Context.User.Id);
            Assert.Equal("ff8d9819fc0e12bf", trace.Context.User.AuthenticatedUserId);
            Assert.Matches("^[0-9a-f]{12}$", trace.Context.Session.Id);
            Assert.Equal("caller", trace.Properties["SessionId"]);
            // Is64BitProcess is written as a string property holding the bool's ToString text.
            Assert.Equal(Environment.Is64BitProcess.ToString(), trace.Properties["Is64BitProcess"]);

            // A whitespace-only user clears the authenticated id to null instead of hashing blank
            // text.
            TelemetryUserContext.SetAuthenticatedUser("   ");
            Assert.Null(TelemetryUserContext.AuthenticatedUserId);
        }
        finally
        {
            // The user context is static and shared with the licensing module tests in this
            // collection, so it is cleared even when an assertion fails.
            TelemetryUserContext.Clear();
        }
    }
}
