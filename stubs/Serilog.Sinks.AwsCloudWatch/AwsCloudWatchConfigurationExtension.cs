// Stand-in for Serilog.Sinks.AwsCloudWatch, which no registry here serves. It keeps the call shape
// Mimebex.Logging uses, but no CloudWatch can be reached from this build: the sink sends nothing,
// drops every event and says so once through Serilog's SelfLog instead of reporting delivery.
using Amazon.CloudWatchLogs;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Debugging;
using Serilog.Events;
using Serilog.Formatting;

namespace Serilog.Sinks.AwsCloudWatch
{
    public enum LogGroupRetentionPolicy
    {
        OneWeek,
    }

    public static class AwsCloudWatchConfigurationExtension
    {
        public static LoggerConfiguration AmazonCloudWatch(
            this LoggerSinkConfiguration loggerConfiguration,
            string logGroup,
            string logStreamPrefix,
            LogEventLevel restrictedToMinimumLevel,
            int batchSizeLimit,
            int period,
            int queueSizeLimit,
            int maxRetryAttempts,
            LogGroupRetentionPolicy logGroupRetentionPolicy,
            ITextFormatter? textFormatter,
            bool createLogGroup,
            bool logObjects,
            AmazonCloudWatchLogsClient cloudWatchClient)
        {
            ArgumentNullException.ThrowIfNull(loggerConfiguration);
            return loggerConfiguration.Sink(new UnreachableCloudWatchSink(logGroup), restrictedToMinimumLevel);
        }
    }

    internal sealed class UnreachableCloudWatchSink : ILogEventSink
    {
        private readonly string _logGroup;
        private int _reported;

        public UnreachableCloudWatchSink(string logGroup) => _logGroup = logGroup;

        public void Emit(LogEvent logEvent)
        {
            if (Interlocked.Exchange(ref _reported, 1) == 0)
                SelfLog.WriteLine("CloudWatch sink stand-in: log group {0} cannot be reached in this build; events are dropped.", _logGroup);
        }
    }
}
