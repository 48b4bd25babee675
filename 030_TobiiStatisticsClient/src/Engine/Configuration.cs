/*
 * Configuration whose system-service switch starts false; the engine factory reads it to choose
 * storage.
 */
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
