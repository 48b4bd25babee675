/*
 * Exposes the firmware-update start signal as a write-only bool engine state. Setting any value
 * raises Changed with true and writes an empty object to the signal path on the context, while
 * reading CurrentValue throws.
 */
using System;
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    public class StartFirmwareUpdateStateProvider : IStartFirmwareUpdateStateProvider
    {
        private readonly IContext _context;
        private const string Path = "signal.firmwareUpdate.startUpdate";

        public StartFirmwareUpdateStateProvider(IContext context)
        {
            _context = context;
        }

        public System.Threading.Tasks.Task SetValue(bool value)
        {
            Changed?.Invoke(this, new EngineStateValue<bool>(true));

            // Changed fires before the write is started, so listeners are notified even if the
            // write then fails.
            return _context.SetStateAsync(Path, new object());
        }

        public void Dispose()
        {
        }

        public EngineStateValue<bool> CurrentValue => throw new InvalidOperationException("Signal can not be read!");

        public event EventHandler<EngineStateValue<bool>> Changed;
    }
}
