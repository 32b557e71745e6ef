/*
 * Adjusts the Application Insights conversion of each Serilog event. Every telemetry item that the
 * base converter produces gets its session id, component version and device operating system set
 * from the event's SessionId, AppVersion and OSVersion properties, whichever are present. Those
 * three keys are then removed from the item's custom properties, so they show up only in the
 * context fields. Items are produced lazily, one per item from the base conversion.
 */
using Serilog.Events;
using Serilog.Sinks.ApplicationInsights.TelemetryConverters;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;

namespace Mimebex.Logging
{
    public class CustomConverter : EventTelemetryConverter
    {
        public override IEnumerable<ITelemetry> Convert(global::Serilog.Events.LogEvent logEvent, IFormatProvider formatProvider)
        {
            //Create the base event telemetry
            //A converter that creates ISupportProperties can do this to emit request properties.
            foreach (var telemetry in base.Convert(logEvent, formatProvider))
            {
                //Override for properties normally added as Tags from users
                if (logEvent.Properties.ContainsKey("SessionId"))
                {
                    // ToString renders the Serilog property value as text. Context fields are set
                    // only when the event carries the property, so missing keys leave the base
                    // converter's values in place.
                    telemetry.Context.Session.Id = logEvent.Properties["SessionId"].ToString();
                }
                if (logEvent.Properties.ContainsKey("AppVersion"))
                {
                    telemetry.Context.Component.Version = logEvent.Properties["AppVersion"].ToString();
                }
                if (logEvent.Properties.ContainsKey("OSVersion"))
                {
                    telemetry.Context.Device.OperatingSystem = logEvent.Properties["OSVersion"].ToString();
                }
                var propTelemetry = (ISupportProperties)telemetry;
                
                // Only keys that are actually present are selected for removal. This keeps the
                // values moved into the context from also appearing as custom dimensions.
                var propsToRemove = new string[] { "SessionId", "AppVersion", "OSVersion" }.Where(prop => propTelemetry.Properties.ContainsKey(prop)).ToArray();
                foreach (var prop in propsToRemove)
                {
                    propTelemetry.Properties.Remove(prop);
                }
                
                // Because the method uses yield, each item is adjusted only when the sink
                // enumerates it.
                yield return telemetry;
            }
        }
    }
}
