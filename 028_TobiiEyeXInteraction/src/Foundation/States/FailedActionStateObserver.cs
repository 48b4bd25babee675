/*
 * Listens for the engine's failed action event and delivers each event as a FailedActionType
 * value.
 */
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    public class FailedActionStateObserver : EngineEventObserver<FailedActionType>
    {
        public FailedActionStateObserver(IContext context) : base(context, "failedAction") { }
    }
}
