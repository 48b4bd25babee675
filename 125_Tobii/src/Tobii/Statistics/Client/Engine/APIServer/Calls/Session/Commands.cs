/*
 * Lists the commands a session call can carry: none, discard or upload.
 */
namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Session
{
  public enum Commands
  {
    None,
    Discard,
    Upload
  }
}
