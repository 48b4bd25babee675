namespace Tobii.EyeX.Interaction.Foundation.States
{
    using Tobii.Interaction;
    using Tobii.Interaction.Framework;
    using Tobii.Interaction.Model;

    /// <summary>
    /// Used to get a current value or to listen for updates to presence, as it entered or left the tracker's view.
    /// </summary>
    public sealed class PresenceManager : EngineStateObserver<UserPresence>
    {
        /// <summary>
        /// Instantiates a manager of presence classification.
        /// </summary>
        /// <param name="context">A context to report exceptions to.</param>
        public PresenceManager(IContext context) : base(context, "userPresence")
        {
        }
    }
}
