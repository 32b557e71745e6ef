using System;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.Logging;

namespace Mimebex.Logging.AppInsight
{
    /// <summary>
    /// Options for Application Insights logging in VelneBex.
    /// </summary>
    public class ApplicationInsightsLoggingOptions
    {
        /// <summary>
        /// The Application Insights connection string.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// The minimum log level for Application Insights (defaults to Information).
        /// </summary>
        public LogLevel MinimumLevel { get; set; } = LogLevel.Information;

        /// <summary>
        /// The VelneBex version string (e.g., "2.0.1432").
        /// Used as Component.Version on all telemetry to segment data by release.
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// The install date string (UTC, e.g., "2026-01-15T10:30:00Z").
        /// </summary>
        public string InstallDate { get; set; }

        /// <summary>
        /// A stable per-installation GUID (without dashes).
        /// Used as User.Id on all telemetry to count unique installs without
        /// collecting any personally identifiable information.
        /// </summary>
        public string InstallationId { get; set; }

        /// <summary>
        /// Returns an empty options instance.
        /// </summary>
        public static ApplicationInsightsLoggingOptions Default => new();
    }

    /// <summary>
    /// Telemetry initializer that enriches all telemetry items with environment-level
    /// context that AI cannot auto-detect: app version, session ID,
    /// OS version, 64-bit process flag, and a stable installationId User.Id.
    /// </summary>
    public class VelneBexTelemetryInitializer : ITelemetryInitializer
    {
        private readonly string _sessionId;
        private readonly string _appVersion;
        private readonly string _installationId;
        private readonly string _osVersion;
        private readonly bool _is64BitProcess;

        /// <summary>
        /// Creates a new telemetry initializer that captures environment context
        /// captured once at startup and stamped onto every telemetry item.
        /// </summary>
        public VelneBexTelemetryInitializer(ApplicationInsightsLoggingOptions options)
        {
            // A GUID in "N" format has 32 hex characters, and only the first 12 are kept, for
            // example "3f2a9c0b7d1e". Each initializer instance makes its own value.
            _sessionId = Guid.NewGuid().ToString("N")[..12];
            // Null options leave the version and installation id null, and Initialize then skips
            // them.
            _appVersion = options?.AppVersion;
            _installationId = options?.InstallationId;
            _osVersion = Environment.OSVersion.VersionString;
            _is64BitProcess = Environment.Is64BitProcess;
        }

        /// <inheritdoc />
        public void Initialize(ITelemetry telemetry)
        {
            // Null or empty values are skipped, so whatever context the SDK already set is not
            // overwritten with blanks.
            if (!string.IsNullOrEmpty(_sessionId))
                telemetry.Context.Session.Id = _sessionId;

            if (!string.IsNullOrEmpty(_appVersion))
                telemetry.Context.Component.Version = _appVersion;

            if (!string.IsNullOrEmpty(_installationId))
                telemetry.Context.User.Id = _installationId;

            // This is read on every item rather than cached, so a later sign-in or Clear affects
            // all telemetry sent after it.
            string authUserId = TelemetryUserContext.AuthenticatedUserId;
            if (!string.IsNullOrEmpty(authUserId))
                telemetry.Context.User.AuthenticatedUserId = authUserId;

            if (!string.IsNullOrEmpty(_osVersion))
                telemetry.Context.Device.OperatingSystem = _osVersion;

            // Only items with a property bag get these values. A key already set by the caller is
            // kept.
            if (telemetry is ISupportProperties withProps)
            {
                // The flag is stored as "True" or "False".
                if (!withProps.Properties.ContainsKey("Is64BitProcess"))
                    withProps.Properties["Is64BitProcess"] = _is64BitProcess.ToString();
                if (!string.IsNullOrEmpty(_sessionId) && !withProps.Properties.ContainsKey("SessionId"))
                    withProps.Properties["SessionId"] = _sessionId;
            }
        }
    }

    /// <summary>
    /// Telemetry processor that converts trace telemetry for structured events (1000-1199, 2000-2010, 3010-3011)
    /// into proper EventTelemetry. This enables:
    /// - Event-specific queries: customEvents | where name == "AddInOpened"
    /// - Application Insights event analytics and funnels
    ///
    /// Copies key context and distributed-tracing fields so the converted event
    /// stays attributable to the same session, user, and operation as its source trace.
    /// Configured via: config.TelemetryProcessorChainBuilder.Use(next => new CustomEventsTelemetryProcessor(next)).Build()
    /// </summary>
    public sealed class CustomEventsTelemetryProcessor : ITelemetryProcessor
    {
        private readonly ITelemetryProcessor _next;

        /// <summary>
        /// Creates a new processor that converts TraceTelemetry business events to EventTelemetry
        /// before forwarding to the next processor in the chain.
        /// </summary>
        public CustomEventsTelemetryProcessor(ITelemetryProcessor next)
        {
            _next = next ?? throw new ArgumentNullException(nameof(next));
        }

        /// <inheritdoc />
        public void Process(ITelemetry item)
        {
            // Only a trace with a numeric EventId property inside a business range is converted.
            // The converted trace replaces the original and is not forwarded alongside it.
            // Everything else passes through unchanged.
            if (item is TraceTelemetry trace &&
                TryGetEventId(trace, out int eventId) &&
                IsBusinessEvent(eventId))
            {
                var evt = new EventTelemetry(GetEventName(trace, eventId));
                // All properties are copied, including EventId and EventName, so queries can still
                // filter on them.
                foreach (var kvp in trace.Properties)
                    evt.Properties[kvp.Key] = kvp.Value;

                CopyContext(trace.Context, evt.Context);
                // Preserve the original event time so later ingestion and processing do
                // not move the business event. The source trace's OperationId/ParentId
                // (already captured by CopyContext) keep the converted event correlated
                // through distributed tracing.
                evt.Timestamp = trace.Timestamp;

                _next.Process(evt);
            }
            else
            {
                _next.Process(item);
            }
        }

        /// <summary>
        /// Each field is copied one by one, and any field not listed keeps its EventTelemetry
        /// default. GlobalProperties overwrite keys of the same name on the target.
        /// </summary>
        internal static void CopyContext(TelemetryContext from, TelemetryContext to)
        {
            to.InstrumentationKey = from.InstrumentationKey;

            to.Session.Id = from.Session.Id;
            to.Session.IsFirst = from.Session.IsFirst;

            to.User.Id = from.User.Id;
            to.User.AuthenticatedUserId = from.User.AuthenticatedUserId;
            to.User.AccountId = from.User.AccountId;

            to.Component.Version = from.Component.Version;

            to.Device.Id = from.Device.Id;
            to.Device.Type = from.Device.Type;
            to.Device.OperatingSystem = from.Device.OperatingSystem;
            to.Device.Model = from.Device.Model;

            to.Cloud.RoleName = from.Cloud.RoleName;
            to.Cloud.RoleInstance = from.Cloud.RoleInstance;

            to.Location.Ip = from.Location.Ip;

            to.Operation.Id = from.Operation.Id;
            to.Operation.Name = from.Operation.Name;
            to.Operation.ParentId = from.Operation.ParentId;

            foreach (var kvp in from.GlobalProperties)
                to.GlobalProperties[kvp.Key] = kvp.Value;
        }

        /// <summary>
        /// The bounds are inclusive. 1200 (FilterUpdateFailed), 2011 and above, and 3000-3009 stay
        /// as traces.
        /// </summary>
        private static bool IsBusinessEvent(int eventId) =>
            (eventId >= 1000 && eventId <= 1199) ||  // Lifecycle
            (eventId >= 2000 && eventId <= 2010) ||  // License
            (eventId >= 3010 && eventId <= 3011);    // UDF Session Summary, Cache Statistics

        private static bool TryGetEventId(TraceTelemetry trace, out int eventId)
        {
            eventId = 0;
            // A missing or non-numeric EventId returns false, so the trace is forwarded as is.
            return trace.Properties.TryGetValue("EventId", out var s) && int.TryParse(s, out eventId);
        }

        /// <summary>
        /// Without a non-empty EventName the name falls back to the number, for example
        /// "Event2004".
        /// </summary>
        private static string GetEventName(TraceTelemetry trace, int eventId) =>
            trace.Properties.TryGetValue("EventName", out var name) && !string.IsNullOrEmpty(name)
                ? name
                : $"Event{eventId}";
    }
}
