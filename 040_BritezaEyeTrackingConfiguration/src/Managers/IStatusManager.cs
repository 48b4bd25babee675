#region Imports

using System;

#endregion

namespace Briteza.EyeTracking.Configuration.Managers
{
    /// <summary>
    /// A simple configuration listener that listens after eye tracker connections.
    /// </summary>
    /// <seealso cref="IDisposable"/>
    public interface IStatusManager : IDisposable
    {
        #region Methods

        /// <summary>
        /// Starts this instance.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops this instance.
        /// </summary>
        void Stop();
        #endregion Methods
    }
}
