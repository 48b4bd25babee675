namespace Tobii.Statistics.Client.Common.Infrastructure
{
    /// <summary>
    /// Interface for generating and retrieving session files
    /// </summary>
    public interface ISessionIO
    {
        /// <summary>
        /// Create a session writer
        /// </summary>
        ISessionFileWriter CreateWriter(IFile file);

        /// <summary>
        /// Open a session file, return a reader
        /// </summary>
        /// <param name="file">file to open</param>
        ISessionFile ReadSession(IFile file);
    }
}
