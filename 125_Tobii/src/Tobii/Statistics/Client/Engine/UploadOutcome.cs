/*
 * Lists the results of an upload attempt, from uploaded or discarded through error, lock, deletion
 * and internal failure.
 */
namespace Tobii.Statistics.Client.Engine
{
  enum UploadOutcome
  {
    Uploaded,
    Discarded,
    UploadError,
    Locked,
    Deleted,
    InternalError
  }
}
