using System.Linq;
using SYNCTRLLib;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Modules.TouchPad.CWrapper;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public partial class SynapticsTouchPad
    {
        private void AddOnPacketEventHandler()
        {
            _deviceCtrl.OnPacket += OnPacketMultipleFingers;
        }

        private void RemoveOnPacketEventHandler()
        {
            _deviceCtrl.OnPacket -= OnPacketMultipleFingers;
        }

        /// <summary>
        /// Turns the loaded packet group into finger data: positions normalized to the sensor, each finger's
        /// previous position kept by finger index, and the fingers-down state of the first packet.
        /// </summary>
        private FingerGroup SavePackageMultipleFingers()
        {
            var packets = SynapticsPacketReader.ReadFingers(_groupCtrl, System.Math.Max(1, System.Math.Min(_numOfFingersSupported, _lastTimestampedPositions.Length)));
            var timestamp = _timestamper.GetTimestampMs();
            var fingers = packets.Select((packet, index) =>
            {
                var position = new TimestampedVector2(_touchpadGeometryHelper.CreateNormalizedPosition(packet.X, packet.Y), timestamp);
                var previous = _lastTimestampedPositions[index];
                var fingerState = new SynapticsFingerState(packet.FingerState);
                // A finger that was lifted starts again from where it lands, with no jump.
                if (!new SynapticsFingerState(_lastFingerStates[index]).Touch && fingerState.Touch)
                {
                    previous = position;
                }
                _lastTimestampedPositions[index] = position;
                _lastFingerStates[index] = packet.FingerState;
                return new FingerData(position, previous, index, packet.FingerState, packet.ButtonState);
            }).ToArray();

            FingersDownState fingersDown = packets.Count > 0 ? packets[0].ExtraFingerState : 0;
            return new FingerGroup(fingers, fingersDown);
        }

        private readonly int[] _lastFingerStates = new int[5];
    }
}
