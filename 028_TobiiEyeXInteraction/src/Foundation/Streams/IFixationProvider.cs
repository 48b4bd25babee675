using System;
using Tobii.Interaction;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    /// <summary>
    /// Subscriptions to the slow and the sensitive fixation streams; disposing the returned handle
    /// ends the subscription.
    /// </summary>
    public interface IFixationProvider
    {
        IDisposable SubscribeToSlowFixations(Action<StreamData<FixationData>> callback);

        IDisposable SubscribeToSensitiveFixations(Action<StreamData<FixationData>> callback);
    }
}
