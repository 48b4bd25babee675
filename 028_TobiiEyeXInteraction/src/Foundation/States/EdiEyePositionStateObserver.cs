/*
 * Watches the engine's edi eye position status as a property bag, also exposed through its
 * observer interface.
 */
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    internal class EdiEyePositionStateObserver : ExtendedEngineStateObserver<PropertyBag>, IEdiEyePositionStateObserver
    {
        public EdiEyePositionStateObserver(IContext context) : base(context, "status.edi.eyePosition")
        {
        }
    }
}
