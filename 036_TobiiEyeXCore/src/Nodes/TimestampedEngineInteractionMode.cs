/*
 * Immutable pairing of an engine interaction mode value with its timestamp and an optional
 * property bag of extra data.
 */
using System.Diagnostics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// The debugger shows only the mode, not the timestamp or extra data.
    /// </summary>
    [DebuggerDisplay("Data: {Data}")]
    class TimestampedEngineInteractionMode : ITimestampedData<EngineInteractionModes>
    {
        public TimestampedEngineInteractionMode(double timestamp, EngineInteractionModes data, IPropertyBag extraData)
        {
            Timestamp = timestamp;
            Data = data;
            ExtraData = extraData;
        }

        public double Timestamp { get; private set; }

        public EngineInteractionModes Data { get; private set; }

        public IPropertyBag ExtraData { get; private set; }
    }
}
