/*
 * Reports user presence from HID input activity through the last-input provider rather than from a
 * device stream. A HidStatusProvider built in the constructor calls OnHidStatus with an active
 * flag. Start configures it with the present-to-absent time and the check interval from settings,
 * and Stop halts it. Each status is converted to GenericPresenceInfo, tagged with this provider as
 * Sender and forwarded to Callback.
 */
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    internal sealed class HidPresenceProvider : PresenceProviderBase
    {
        private readonly HidStatusStreamSettings _hidStatusStreamSettings;
        private readonly HidStatusProvider _hidStatusProvider;

        public HidPresenceProvider(HidStatusStreamSettings hidStatusStreamSettings,
            ILastInputProvider lastInputProvider,
            ITimerFactory timerFactory)
        {
            _hidStatusStreamSettings = hidStatusStreamSettings;
            _hidStatusProvider = new HidStatusProvider(lastInputProvider, timerFactory, OnHidStatus);
        }

        public override void Start()
        {
            _hidStatusProvider.Change(_hidStatusStreamSettings.InputPresentToAbsentTime,
                _hidStatusStreamSettings.CheckInputInterval);

            // Only inactivity is reported immediately; an active user gets no initial event.
            // Because this can call OnData synchronously, Callback must be set before Start.
            if (!_hidStatusProvider.IsUserActive())
            {
                OnHidStatus(false); // fire initial event if user is inactive at this moment
            }
        }

        public override void Stop()
        {
            _hidStatusProvider.Halt();
        }

        public bool IsUserActive()
        {
            return _hidStatusProvider.IsUserActive();
        }

        private void OnHidStatus(bool isUserActive)
        {
            var data = isUserActive.ToGenericPresenceInfo();
            data.Sender = this;
            OnData(data);
        }

        public override PresenceProviderType Type => PresenceProviderType.Hid;
    }
}
