/*
 * Holds a message that names interaction modes, whether they become active, its source and
 * optional extra data, plus a timestamped wrapper that builds such a message from plain arguments.
 */
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Core.Nodes
{
    class EngineInteractionModeMessage
    {
        public EngineInteractionModeMessage(EngineInteractionModes modes, bool areActive, string source,
            IPropertyBag data)
        {
            Modes = modes;
            AreActive = areActive;
            Source = source;
            Data = data;
        }

        public EngineInteractionModes Modes { get; private set; }

        public bool AreActive { get; private set; }

        public string Source { get; private set; }

        public IPropertyBag Data { get; private set; }
    }

    class TimestampedEngineInteractionModeMessage : TimestampedData<EngineInteractionModeMessage>
    {
        /// <summary>
        /// Extra data defaults to null and is stored as given; the message is built here, so
        /// callers pass only the plain values.
        /// </summary>
        public TimestampedEngineInteractionModeMessage(double timestamp, EngineInteractionModes modes, bool areActive, string source, IPropertyBag data = null)
        {
            Timestamp = timestamp;
            Data = new EngineInteractionModeMessage(modes, areActive, source, data);
        }
    }
}
