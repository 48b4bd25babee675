/*
 * Defines a factory that creates a session writer for an IFile or reads a session from one.
 */
namespace Tobii.Statistics.Client.Common.Infrastructure
{
  public interface ISessionIO
  {
    ISessionFileWriter CreateWriter(IFile file);
    ISessionFile ReadSession(IFile file);
  }
}
