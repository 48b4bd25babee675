using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Utils
{
    /// <summary>
    /// Name and version of the recording application, as given to UsageStatistics.Create.
    /// </summary>
    public class ApplicationInformation : IApplicationInformation
    {
        public ApplicationInformation(string name, int version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; }

        public int Version { get; }
    }
}
