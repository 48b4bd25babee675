/*
 * Turns the engine's "userPresence" state into a three-way IsPresent: null for Unknown, true for
 * Present and false for any other value. The constructor registers for that state path.
 * IsPresentChanged fires only when the stored value actually changes, including changes to or from
 * null.
 */
namespace Tobii.EyeX.Interaction.Core.Presence
{
    using System;

    using Client;
    using Client.Foundation.States;

    using Framework;

    public sealed class PresenceManager : EngineValueStateObserver, IPresenceManager
    {
        /// <summary>
        /// Starts as null, so a first Unknown notification raises nothing, while the first known
        /// value does.
        /// </summary>
        private bool? _isPresent;

        public PresenceManager(IContext context) : base(context)
        {
            RegisterForStates("userPresence");
        }

        public event EventHandler<UserPresentEventArgs> IsPresentChanged = (a, b) => { };

        public bool? IsPresent
        {
            get
            {
                return _isPresent;
            }

            private set
            {
                if (_isPresent == value)
                {
                    return;
                }
                _isPresent = value;
                IsPresentChanged(this, new UserPresentEventArgs(_isPresent));
            }
        }

        protected override void OnStateNotification(StateBag notification)
        {
            if (notification.StatePath == "userPresence")
            {
                UserPresence userPresence;
                notification.TryGetStateValue(out userPresence, "userPresence");

                if (userPresence == UserPresence.Unknown)
                {
                    IsPresent = null;
                }
                else
                {
                    IsPresent = userPresence == UserPresence.Present;
                }
            }
        }
    }
}
