using System;
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    // Wrapper for window information that caches all information retrieved to avoid unepected timeouts (will return null instead)
    internal class WindowInformationCached : IWindowInformation
    {
        private readonly ITimestamper _timestamper;
        /// <summary>
        /// Entries last one second from when they were created, however often they are read.
        /// </summary>
        private readonly TimeSpan _cacheItemValidity = TimeSpan.FromSeconds(1.0); // How many seconds to keep an item cached
        private readonly Dictionary<IntPtr, WindowInfo> _windowInfoCache = new Dictionary<IntPtr, WindowInfo>();

        public WindowInformationCached(ITimestamper timestamper)
        {
            _timestamper = timestamper;
        }

        public string GetWindowText(IntPtr windowHandle)
        {
            WindowInfo windowInfo = GetRefreshedWindowInfo(windowHandle);

            // If we don't have a stored value
            if (windowInfo.WindowText == null && !windowInfo.WindowTextIsNull)
            {
                // Request, store and return new value
                windowInfo.WindowText = WindowInformationUtils.GetWindowText(windowHandle); // This will deliver null if the request timed out, just store the result
                // Remembers a null result, such as a timeout, so it is not requested again until
                // the entry expires.
                windowInfo.WindowTextIsNull = !(windowInfo.WindowText != null);
            }

            return windowInfo.WindowText;
        }

        public string GetWindowClassName(IntPtr windowHandle)
        {
            var windowInfo = GetRefreshedWindowInfo(windowHandle);

            // If we don't have a stored value
            if (windowInfo.WindowClassName == null && !windowInfo.WindowClassNameIsNull)
            {
                // Request, store and return new value
                windowInfo.WindowClassName = WindowInformationUtils.GetClassName(windowHandle); // This will deliver null if the request timed out, just store the result
                // Same rule as for the window text: a null result is cached instead of retried.
                windowInfo.WindowClassNameIsNull = !(windowInfo.WindowClassName != null);
            }

            return windowInfo.WindowClassName;
        }

        private WindowInfo GetRefreshedWindowInfo(IntPtr windowHandle)
        {
            var timestamp = _timestamper.GetTimestampMs();

            // The lock covers only the lookup. The WindowInfo fields are written outside it, so
            // concurrent callers may each query the window.
            lock (_windowInfoCache)
            {
                WindowInfo windowInfo;
                // The timestamp is taken when an entry is created, so an entry expires however
                // often it is read.
                if (!_windowInfoCache.TryGetValue(windowHandle, out windowInfo) || timestamp - windowInfo.RequestTimestamp >= _cacheItemValidity.TotalMilliseconds)
                {
                    // If we don't have an existing entry or it has expired, then create a new one
                    windowInfo = new WindowInfo();
                    _windowInfoCache[windowHandle] = windowInfo;
                    windowInfo.RequestTimestamp = timestamp;
                }

                return windowInfo;
            }
        }

        private class WindowInfo
        {
            public double RequestTimestamp { get; set; }
            public bool WindowTextIsNull { get; set; }
            public bool WindowClassNameIsNull { get; set; }
            public string WindowText { get; set; }
            public string WindowClassName { get; set; }
        }
    }
}
