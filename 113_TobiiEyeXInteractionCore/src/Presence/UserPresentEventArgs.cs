/*
 * Carries the presence value to IsPresentChanged handlers; null means unknown.
 */
namespace Tobii.EyeX.Interaction.Core.Presence
{
    using System;

    public class UserPresentEventArgs : EventArgs
    {
        public UserPresentEventArgs(bool? isPresent)
        {
            IsPresent = isPresent;
        }

        public bool? IsPresent { get; private set; }
    }
}
