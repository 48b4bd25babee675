/*
 * Plain data holder grouping an App string, an IFile and a Guid.
 */
namespace Tobii.Statistics.Client.Common.Infrastructure
{
    public class LatestSession
    {
        public string App;
        public IFile File;
        public System.Guid Guid;
    }
}
