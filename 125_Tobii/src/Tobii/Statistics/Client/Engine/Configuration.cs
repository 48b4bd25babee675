/*
 * Extends the core settings with a flag, off by default, for running as a machine-wide service.
 */
using Tobii.Statistics.Client.Utils;


namespace Tobii.Statistics.Client.Engine
{
    public class Configuration : ConfigurationCore
    {
        public Configuration()
        {
            IsSystemService = false;
        }

        public bool IsSystemService { get; set; }
    }
}
