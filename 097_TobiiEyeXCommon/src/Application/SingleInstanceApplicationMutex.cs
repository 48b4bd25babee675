namespace Tobii.EyeX.Common.Application
{
    using System.Threading;
    using PropertyBag;
    using Tobii.Tech.NETCommon.ClrExtensions;

    /// <summary>
    ///     Creates a mutex to be used to determine whether the calling remains as first instance or not.
    /// </summary>
    public class SingleInstanceApplicationMutex : DisposableBase
    {
        /// <summary>
        ///     The mutex.
        /// </summary>
        private Mutex _mutex;

        /// <summary>
        ///     Whether this is the first running instance of the application.
        /// </summary>
        private readonly bool _isFirstInstance;

        /// <summary>
        ///     Initializes a new instance of the <see cref="SingleInstanceApplicationMutex" /> class.
        /// </summary>
        /// <param name="isGlobal">Sets if this instance should be global or not. Defaults to <c>true</c>.</param>
        public SingleInstanceApplicationMutex(bool isGlobal = true)
            : this(GetApplicationMutex(), isGlobal)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="SingleInstanceApplicationMutex" /> class.
        /// </summary>
        /// <param name="applicationIdentifier">
        ///     A GUID uniquely identifying the application from the point of view of being a single
        ///     instance.
        /// </param>
        /// <param name="isGlobal">Sets if this instance should be global or not. Defaults to <c>true</c>.</param>
        public SingleInstanceApplicationMutex(string applicationIdentifier, bool isGlobal = true)
        {
            // The mutex is kept for the instance's lifetime; releasing it lets another instance
            // become first. The "Global\" prefix makes it visible across all sessions, and without
            // it only within the current one.
            this._mutex = isGlobal
                              ? new Mutex(
                                  initiallyOwned: true,
                                  name: "Global\\" + applicationIdentifier,
                                  createdNew: out this._isFirstInstance)
                              : new Mutex(
                                  initiallyOwned: true,
                                  name: applicationIdentifier,
                                  createdNew: out this._isFirstInstance);
        }

        /// <summary>
        ///     Gets a value indicating whether this is the first running instance of the application.
        /// </summary>
        public bool IsFirstInstance => this._isFirstInstance;

        /// <summary>
        ///     Loads the mutex GUID from the current process settings .
        /// </summary>
        /// <returns>The mutex GUID as a string.</returns>
        private static string GetApplicationMutex()
        {
            // First try to load the mutex from this process settings.
            var settings = new AppSettingsPropertyBag();
            var mutex = settings.GetValueOrDefault<string>("ApplicationMutexGuid");

            // If no settings or no configuration in this process, default to the name of the current executable.
            if (string.IsNullOrEmpty(mutex))
            {
                // Fallback: two different executables with the same name count as one application.
                mutex = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            }

            return mutex;
        }

        protected override void DisposeManagedResources()
        {
            // Disposing closes the handle, so another process can then create the mutex as first
            // instance.
            this._mutex.Dispose();

            base.DisposeManagedResources();
        }
    }
}
