/*
 * Interactor whose behaviors can change after it is created. Removal goes by behavior type, not by
 * instance.
 */
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;
using InteractionEvent = Tobii.EyeX.Client.InteractionEvent;

namespace Tobii.Interaction
{
    public interface IMutableBehaviorsInteractor : IInteractor, IChecksummable
    {
        void AddBehavior(IBehavior behavior);
        void RemoveBehavior(BehaviorType behaviorType);
    }
}
