/*
 * Keeps the last connected tracker in the shared state entry "global.trackers.lastConnected", a
 * property bag with a "url" and a "timestamp" held as UTC ticks in text. Both getters turn a
 * non-empty url into a Uri and return null when the entry or url is absent. Refreshing rewrites
 * only the timestamp, and recording a tracker is skipped while the stored timestamp is still
 * recent. Each write hands the whole bag to SetStateValueAsync without awaiting it.
 */
namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    using System;

    using Common.PropertyBag;

    using EyeX.Framework.States;

    using Tobii.Experience.Logging.Abstractions;
    using Tobii.EyeX.Common.Extensions;
    using Tobii.Tech.NETCommon.ClrExtensions;

    public class LastConnectedTrackerManager : ILastConnectedTrackerManager
    {
        private readonly IStateManager _stateManager;

        public LastConnectedTrackerManager(IStateManager stateManager)
        {
            _stateManager = stateManager;
        }

        public Uri RefreshLastConnectedEyeTrackerTimestamp()
        {
            if (!_stateManager.TryGetStateValue(out MutablePropertyBag lastConnected, "global.trackers.lastConnected"))
            {
                return null;
            }

            // The timestamp is renewed even when no url is stored, and the whole bag is written
            // back.
            lastConnected.SetValue("timestamp", DateTime.UtcNow.Ticks.ToString());
            _stateManager.SetStateValueAsync("global.trackers.lastConnected", lastConnected);
            // A missing or empty url gives null, and a malformed stored string makes new Uri throw
            // UriFormatException.
            return lastConnected.TryGetValue<string>("url", out string url) && !url.IsNullOrEmpty()
                       ? new Uri(url)
                       : null;
        }

        public Uri GetLastConnectedTrackerUri()
        {
            return _stateManager.TryGetStateValue(out MutablePropertyBag lastConnected, "global.trackers.lastConnected")
                   && lastConnected.TryGetValue<string>("url", out string url)
                   && !url.IsNullOrEmpty()
                       ? new Uri(url)
                       : null;

        }

        public void SetLastConnectedEyeTracker(Uri uri)
        {
            // uri must be non-null in both branches, since its Scheme or OriginalString is read.
            if (_stateManager.TryGetStateValue(
                out MutablePropertyBag lastConnected,
                "global.trackers.lastConnected"))
            {
                // 50,000,000 ticks of 100 ns each is 5 seconds, and "tet-tcp" URIs get 10 seconds.
                long oldTime = 50000000L;
                //Wait longer if external
                if (uri.Scheme.Equals("tet-tcp"))
                {
                    oldTime += 50000000;
                }

                long lastTimestamp = lastConnected.GetValue<long>("timestamp");
                // Inside that window the call returns without writing or logging. For example, a
                // local tracker stored 3 s ago is kept, while one stored 7 s ago gets the new url
                // and a fresh timestamp.
                if (DateTime.UtcNow.Ticks - lastTimestamp <= oldTime)
                {
                    return;
                }

                lastConnected.SetValue("url", uri.OriginalString);
                lastConnected.SetValue("timestamp", DateTime.UtcNow.Ticks.ToString());
                _stateManager.SetStateValueAsync("global.trackers.lastConnected", lastConnected);
            }
            else
            {
                // With no entry yet, a new bag is created with both properties and saved without
                // any time check.
                lastConnected = new MutablePropertyBag();
                lastConnected.CreateProperty("url", uri.OriginalString);
                lastConnected.CreateProperty("timestamp", DateTime.UtcNow.Ticks.ToString());
                _stateManager.SetStateValueAsync("global.trackers.lastConnected", lastConnected);
            }

            this.LogInfo("Updated last connected tracker");
        }
    }
}
