/*
 * Command written to a module's command path; TestItem holds the id$Type key, and FindBy stays All
 * when unset.
 */
using Tobii.EyeTracking.Integration.Framework.IntegrationId;

namespace Tobii.EyeTracking.Integration.Framework.Internal
{
    public class TestCommand
    {
        public string CommandId { get; set; }
        public string TestModuleId { get; set; }
        public TestAction TestAction { get; set; }
        public object CommandArgs { get; set; }
        public string TestItem { get; set; }
        public FindBy FindBy { get; set; }
    }
}
