/*
 * Holds an enabled flag that raises an asynchronous change event only when the value flips. It
 * starts false, and setting the current value again notifies no one.
 */
using System;
using Microsoft.VisualStudio.Threading;

namespace Tobii.EyeX.Interaction.Foundation.FeatureToggling
{
    public class NotifiableRunnableState : INotifiableRunnableState
    {
        private bool _enabled;
        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                EnabledChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event AsyncEventHandler EnabledChanged;
    }
}
