/*
 * Creates two fixation streams from the global stream agent, one in sensitive mode and one in slow
 * mode, and lets callers subscribe to either. Each subscription is passed directly to the matching
 * stream.
 */
using System;
using Tobii.Interaction;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Foundation.Streams {
    public class FixationProvider : IFixationProvider {
        private readonly FixationDataStream _sensitiveFixationDataStream;
        private readonly FixationDataStream _slowFixationDataStream;

        public FixationProvider(GlobalDataStreamAgent streamAgent)
        {
            // Both streams exist from construction onward, whether or not anyone subscribes.
            _sensitiveFixationDataStream = streamAgent.CreateFixationDataStream(FixationDataMode.Sensitive, false);
            _slowFixationDataStream = streamAgent.CreateFixationDataStream(FixationDataMode.Slow, false);
        }

        public IDisposable SubscribeToSlowFixations(Action<StreamData<FixationData>> callback)
        {
            return _slowFixationDataStream.Subscribe(callback);
        }

        public IDisposable SubscribeToSensitiveFixations(Action<StreamData<FixationData>> callback)
        {          
            return _sensitiveFixationDataStream.Subscribe(callback);
        }        
    }
}
