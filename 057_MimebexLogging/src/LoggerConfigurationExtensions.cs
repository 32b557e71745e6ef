/*
 * Extension methods that each add an enricher or a sink to a Serilog LoggerConfiguration and
 * return it, so the calls can be chained. The enrichers attach fixed values captured at call time:
 * session id, OS details, debugger state, IP addresses, Windows user and machine name. The sinks
 * send events to Application Insights through CustomConverter, which moves the SessionId and
 * OSVersion set here into telemetry context, to CloudWatch, and to a daily rolling file. Every
 * method except ConfigureEnrichments catches and discards exceptions, so a failing step just
 * leaves that sink or property out and the configuration is still returned.
 */
using Serilog;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using System;
using Serilog.Sinks.ApplicationInsights;
using Serilog.Sinks.AwsCloudWatch;
using Serilog.Events;
using Amazon.CloudWatchLogs;
using Amazon;
using System.Net;
using System.Diagnostics;
using System.Security.Principal;

namespace Mimebex.Logging
{
    public static class LoggerConfigurationExtensions
    {
        public static LoggerConfiguration ConfigureEnrichments(this LoggerConfiguration configuration)
        {
            // ToFileTime gives the current time as a count of 100-nanosecond ticks. Each call
            // therefore yields a new id, and every event logged through the resulting logger
            // shares it.
            string sessionId = DateTime.Now.ToFileTime().ToString();
            configuration.Enrich.WithProperty("SessionId", sessionId);
            configuration.Enrich.WithProperty("OSVersion", Environment.OSVersion.VersionString);
            configuration.Enrich.WithProperty("Is64BitOperatingSystem", Environment.Is64BitOperatingSystem);
            configuration.Enrich.WithProperty("Is64BitProcess", Environment.Is64BitProcess);
            configuration.Enrich.WithProperty("DebuggerIsAttached", Debugger.IsAttached);
            return configuration;
        }

        public static LoggerConfiguration ConfigureApplicationInsightsSink(this LoggerConfiguration configuration, string connectionString)
        {
            try
            {
                // Only events at Information level or higher reach Application Insights, while
                // CloudWatch receives Verbose and above.
                configuration.WriteTo.ApplicationInsights(connectionString, new CustomConverter(), restrictedToMinimumLevel: LogEventLevel.Information);
            }
            catch (Exception)
            {
            }
            return configuration;
        }

        public static LoggerConfiguration ConfigureCloudWatchSinkAsync(this LoggerConfiguration configuration, string accessKey, string secretKey, string logGroup)
        {
            try
            {
                
                // The client is always bound to the US East 1 region, using the supplied key pair.
                var client = new AmazonCloudWatchLogsClient(accessKey, secretKey, RegionEndpoint.USEast1);
                configuration.WriteTo.AmazonCloudWatch(
                logGroup: logGroup,
                logStreamPrefix: DateTime.UtcNow.ToString("yyyyMMddHHmmssfff"),
                restrictedToMinimumLevel: LogEventLevel.Verbose,
                batchSizeLimit: 100,
                period: 10,
                queueSizeLimit: 10000,
                maxRetryAttempts: 5,
                logGroupRetentionPolicy: LogGroupRetentionPolicy.OneWeek,
                textFormatter: null,
                createLogGroup: true,
                logObjects: true,
                cloudWatchClient: client);
            }
            catch (Exception)
            {
            }
            return configuration;
        }

        public static LoggerConfiguration ConfigureRollingFileSink(this LoggerConfiguration configuration)
        {
            try
            {
                // CodeBase is a file URI rather than a plain path. UriBuilder and LocalPath turn
                // it into a filesystem path before its directory is taken.
                var dllPath = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
                var urip = new UriBuilder(dllPath);
                string directoryName = System.IO.Path.GetDirectoryName(urip.Uri.LocalPath);
                // Logs go to a Logs folder next to the executing assembly.
                string outputLogPath = directoryName + System.IO.Path.DirectorySeparatorChar + "Logs" + System.IO.Path.DirectorySeparatorChar + "logfile.txt";
                const string outputTemplate= "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] ({SourceContext}) {Message}{NewLine}{Exception}";
                // The size limit is 1*1024*1024*1024 = 1,073,741,824 bytes, which still fits in an
                // int. A new file starts each day, and the 15 most recent files are kept.
                configuration.WriteTo.File(outputLogPath, outputTemplate:outputTemplate, fileSizeLimitBytes:1 * 1024 * 1024 * 1024, rollingInterval:RollingInterval.Day, retainedFileCountLimit:15);
            }
            catch (Exception)
            {
            }
            return configuration;
        }
        public static LoggerConfiguration WithIpAddresses(this LoggerConfiguration loggingConfig)
        {
            try
            {
                // The whole address list for the local host name, which can mix IPv4 and IPv6
                // entries, is stored as one array property.
                var entry = Dns.GetHostEntry(Dns.GetHostName());
                loggingConfig = loggingConfig.Enrich.WithProperty("IPAddresses", entry.AddressList);
            }
            catch (Exception)
            {
            }
            return loggingConfig;
        }

        public static LoggerConfiguration WithWindowsUserName(this LoggerConfiguration loggingConfig)
        {
            try
            {
                // On platforms without Windows identities this call throws, and the catch then
                // leaves UserName off.
                var currentWindowsUser = WindowsIdentity.GetCurrent();
                var username = currentWindowsUser.Name;
                loggingConfig = loggingConfig.Enrich.WithProperty("UserName", username);
            }
            catch (Exception)
            {
            }
            return loggingConfig;
        }

        public static LoggerConfiguration WithMachineName(this LoggerConfiguration loggingConfig)
        {
            try
            {
                var envMachineName = Environment.MachineName;
                // Blank machine names are skipped, so no empty MachineName property is added.
                if (!string.IsNullOrWhiteSpace(envMachineName))
                {
                    loggingConfig = loggingConfig.Enrich.WithProperty("MachineName", envMachineName);
                }
            }
            catch (Exception)
            {
            }
            return loggingConfig;
        }
    }
}
