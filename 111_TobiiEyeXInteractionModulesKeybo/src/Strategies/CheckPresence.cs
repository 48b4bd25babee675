/*
 * Reports the user's presence as read from a PresenceManager, falling back to Unknown when no
 * valid reading is available.
 */
using Tobii.Interaction.Framework;
using Tobii.EyeX.Interaction.Foundation.States;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Strategies
{
    public class CheckPresence : ICheckPresence
    {
        private readonly PresenceManager _presenceManager;

        public CheckPresence(PresenceManager presenceManager)
        {
            _presenceManager = presenceManager;
        }

        public UserPresence Current
        {
            get
            {
                // Both checks are needed: a missing value and a value marked invalid each yield
                // Unknown, so callers never receive an unusable reading.
                if (_presenceManager.CurrentValue != null &&
                    _presenceManager.CurrentValue.IsValid)
                {
                    return _presenceManager.CurrentValue.Value;
                }

                return UserPresence.Unknown;
            }
        }

        public void Run()
        {
        }

        public void Stop()
        {
        }
    }
}
