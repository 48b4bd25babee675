/*
 * Sets the engine state at ConfigurationStatePath.NewProfileViewActive to true when the
 * new-profile view opens and to false when it closes, logging each attempt.
 */
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.Configuration.InteractionEngine
{
    public class NewProfileViewOpenNotifier : INewProfileViewOpenNotifier
    {
        private readonly Interaction.Model.IContext _context;

        public NewProfileViewOpenNotifier(Interaction.Model.IContext context)
        {
            _context = context;
        }


        public void NotifyNewProfileViewOpened()
        {
            this.LogInfo("Set 'signal configflow newprofileviewactive' to true");
            // Result blocks the caller until the engine's callback completes the task; a code
            // other than Ok is logged rather than thrown, so callers cannot tell that the flag was
            // not set.
            var resultCode = _context.SetState(ConfigurationStatePath.NewProfileViewActive, true).Result;
            if (resultCode != Interaction.Framework.ResultCode.Ok)
            {
                this.LogError($"Failed to set state 'signal configflow newprofileviewactive' to true with error code {resultCode}");
            }
        }

        public void NotifyNewProfileViewClosed()
        {
            this.LogInfo("Set 'signal configflow newprofileviewactive' to false");
            var resultCode = _context.SetState(ConfigurationStatePath.NewProfileViewActive, false).Result;
            if (resultCode != Interaction.Framework.ResultCode.Ok)
            {
                this.LogError($"Failed to set state 'signal configflow newprofileviewactive' to false with error code {resultCode}");
            }
        }
    }
}
