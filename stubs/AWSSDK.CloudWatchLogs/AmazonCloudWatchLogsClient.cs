// Stand-in for AWSSDK.CloudWatchLogs (Amazon.CloudWatchLogs.AmazonCloudWatchLogsClient), which no
// registry here serves. It has no service operations: it cannot reach CloudWatch and never
// reports a remote call as done.
using Amazon;

namespace Amazon.CloudWatchLogs
{
    public class AmazonCloudWatchLogsClient
    {
        public AmazonCloudWatchLogsClient(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
        {
        }
    }
}
