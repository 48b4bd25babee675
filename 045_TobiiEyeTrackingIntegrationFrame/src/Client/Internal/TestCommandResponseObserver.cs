/*
 * Observes one module's response state path as TestCommandResponse values; TestCommandSender
 * subscribes to its Changed event to pick out matching replies.
 */
using Tobii.EyeTracking.Integration.Framework.Internal;
using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeTracking.Integration.Framework.Client.Internal
{
    public class TestCommandResponseObserver :
        EngineStateObserver<TestCommandResponse>, ITestCommandResponseObserver
    {
        public TestCommandResponseObserver(IContext context, string testModuleId) : base(context, StatePaths.GetTestCommandResponsePathForTestModule(testModuleId))
        {
        }
    }
}
