/*
 * Results of one upload attempt, from success through discard, lock or errors.
 */
namespace Tobii.Statistics.Client.Engine
{
    internal enum UploadOutcome
    {
        Uploaded,
        Discarded,
        UploadError,
        Locked,
        Deleted,
        InternalError
    }
}
