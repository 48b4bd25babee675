using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// A state observer that observes eyeTracking.info.url        
    /// </summary>
    internal class UrlStateObserver : EngineStateObserver<string>, IUrlStateObserver
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UrlStateObserver" /> class.
        /// </summary>
        /// <param name="context"> The context on which to store the value </param>
        public UrlStateObserver(IContext context) : base(context, "eyeTracking.info.url")
        {
        }
    }
}
