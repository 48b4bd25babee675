/*
 * Declares a contract that decides whether to consume an interaction event, and the two
 * interceptor kinds.
 */
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Core
{
    public interface IInteractionEventInterceptor
    {
        bool Consume(InteractionEvent interactionEvent);
    }

    public enum InteractionEventInterceptorType
    {
        Consumer,

        EventScanner
    }
}
