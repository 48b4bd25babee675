using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Interaction.Core;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.Keyboard;

namespace Tobii.EyeX.Interaction.Foundation.Input
{
    /// <summary>
    /// The input acquired by any running acquirer: the keyboard and mouse hooks ask this one profile
    /// what to swallow, and each module adds itself while it wants input.
    /// </summary>
    public class AggregatedAcquisitionProfile : IInputAcquisitionProfile
    {
        private readonly object _lock = new object();
        private readonly List<IAcquireInput> _acquirers = new List<IAcquireInput>();

        public event EventHandler AnyMouseButtonAcquiredChanged = delegate { };

        public bool AnyMouseButtonAcquired => Any(p => p.AnyMouseButtonAcquired);

        public bool IsMouseMoveAcquired => Any(p => p.IsMouseMoveAcquired);

        public bool IsMouseVerticalScrollAcquired => Any(p => p.IsMouseVerticalScrollAcquired);

        public bool IsMouseHorizontalScrollAcquired => Any(p => p.IsMouseHorizontalScrollAcquired);

        public void AddAcquirer(IAcquireInput acquirer)
        {
            lock (_lock)
            {
                if (_acquirers.Contains(acquirer))
                {
                    return;
                }

                _acquirers.Add(acquirer);
            }

            acquirer.IsRunningChanged += OnAcquirerChanged;
            acquirer.GetAcquisitionProfile().AnyMouseButtonAcquiredChanged += OnAcquirerChanged;
            AnyMouseButtonAcquiredChanged(this, EventArgs.Empty);
        }

        public void RemoveAcquirer(IAcquireInput acquirer)
        {
            lock (_lock)
            {
                if (!_acquirers.Remove(acquirer))
                {
                    return;
                }
            }

            acquirer.IsRunningChanged -= OnAcquirerChanged;
            acquirer.GetAcquisitionProfile().AnyMouseButtonAcquiredChanged -= OnAcquirerChanged;
            AnyMouseButtonAcquiredChanged(this, EventArgs.Empty);
        }

        public bool IsButtonAcquired(KeyData keyData) => Any(p => p.IsButtonAcquired(keyData));

        public void Clear()
        {
            foreach (var profile in Profiles(false))
            {
                profile.Clear();
            }
        }

        private bool Any(Func<IInputAcquisitionProfile, bool> acquires) => Profiles(true).Any(acquires);

        private List<IInputAcquisitionProfile> Profiles(bool runningOnly)
        {
            lock (_lock)
            {
                return _acquirers.Where(a => !runningOnly || a.IsRunning).Select(a => a.GetAcquisitionProfile()).ToList();
            }
        }

        private void OnAcquirerChanged(object sender, EventArgs e)
        {
            AnyMouseButtonAcquiredChanged(this, EventArgs.Empty);
        }
    }
}
