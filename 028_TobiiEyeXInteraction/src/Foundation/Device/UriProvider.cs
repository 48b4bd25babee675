/*
 * Exposes the engine's URL state as a Uri and raises Changed when it updates. The value comes from
 * the observer's current value at construction, then from each valid change notification. An
 * invalid notification is ignored, while a valid empty value clears the Uri to null. Dispose
 * detaches from the observer.
 */
using System;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.Interaction;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public class UriProvider : IUriProvider, IDisposable
    {
        private readonly IUrlStateObserver _urlStateObserver;

        private event EventHandler ChangedHandler;

        public event EventHandler Changed
        {
            add
            {
                ChangedHandler += value;

                // A handler added while a Uri is already set is called at once, and only that
                // handler, so late subscribers still receive the current value.
                if (Uri != null && value != null)
                {
                    value.Invoke(this, new EventArgs());
                }
            }

            remove => ChangedHandler -= value;
        }

        public Uri Uri { get; private set; }

        public UriProvider(IUrlStateObserver urlStateObserver)
        {
            _urlStateObserver = urlStateObserver;

            var initialValue = _urlStateObserver.CurrentValue;
            if (initialValue != null && initialValue.IsValid)
            {
                Uri = new Uri($"{initialValue}");
                ChangedHandler?.Invoke(this, new EventArgs());
            }

            _urlStateObserver.Changed += UrlStateObserverOnChanged;
        }

        private void UrlStateObserverOnChanged(object sender, EngineStateValue<string> engineStateValue)
        {
            if (!engineStateValue.IsValid)
            {
                return;
            }

            // Null or empty text clears the Uri; text that is not a well-formed absolute URI makes
            // the Uri constructor throw.
            Uri = string.IsNullOrEmpty(engineStateValue.Value) ? null : new Uri($"{engineStateValue}");
            ChangedHandler?.Invoke(this, new EventArgs());
        }

        public void Dispose()
        {
            _urlStateObserver.Changed -= UrlStateObserverOnChanged;
        }
    }
}
