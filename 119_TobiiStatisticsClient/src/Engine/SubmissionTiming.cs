/*
 * Distinguishes submission occasions: startup, shutdown, manual, or EULA upload.
 */
namespace Tobii.Statistics.Client.Engine
{
    internal enum SubmissionTiming
    {
        Startup,
        Shutdown,
        Manual,
        EulaUpload
    }
}
