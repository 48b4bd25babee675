namespace Tobii.EyeX.Interaction.Foundation.States
{
    using Tobii.Interaction;
    using Tobii.Interaction.Model;

    /// <summary>
    /// Used to get a current value or to listen for updates to whether the tracker's display area is fixed.
    /// </summary>
    public class HasFixedDisplayAreaStateObserver : EngineStateObserver<bool>, IHasFixedDisplayAreaStateObserver
    {
        /// <summary>
        /// Instantiates an observer of hasfixeddisplayarea changes.
        /// </summary>
        /// <param name="context">A context to report exceptions to.</param>
        public HasFixedDisplayAreaStateObserver(IContext context) : base(context, "eyeTracking.info.hasfixeddisplayarea")
        {
        }

    }
}
