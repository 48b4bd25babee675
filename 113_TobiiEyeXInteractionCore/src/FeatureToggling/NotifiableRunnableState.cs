/*
 * Boolean enabled flag, false at first, that raises EnabledChanged only when a set actually
 * changes the value; setting the same value again does nothing.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.FeatureToggling
{
    public class NotifiableRunnableState : INotifiableRunnableState
    {
        private bool _enabled;

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                    return;

                _enabled = value;
                EnabledChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler EnabledChanged;
    }
}
