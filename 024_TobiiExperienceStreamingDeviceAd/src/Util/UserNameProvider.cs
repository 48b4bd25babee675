using System;

namespace Tobii.Experience.Streaming.DeviceAdapter.Util
{
    /// <summary>
    /// User name provider implementation
    /// </summary>
    public sealed class UserNameProvider : IUserNameProvider
    {
        /// <summary>
        /// Event triggered if the user name change
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// User name of the current user.
        /// </summary>
        public string UserName
        {
            // Read from the environment on every access rather than cached, so each call reflects
            // the user the process currently runs as.
            get
            {
                return Environment.UserName;
            }
        }
    }
}
