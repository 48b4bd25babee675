/*
 * Wraps a slow-fixation data stream, created for the given interactor manager, and exposes it as
 * an event plus a latest-value property. The stream is switched on when a handler subscribes and
 * switched off once the last handler is removed. LatestSlowFixation is updated on every data
 * callback, whether or not anyone is subscribed. Disposing the manager disposes the provider.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Client;
using Tobii.EyeX.Client.Foundation;
using Tobii.EyeX.Client.Foundation.Streaming;
using Tobii.EyeX.Common;

namespace Tobii.EyeX.Interaction.Core.Gaze
{
    public class SlowFixationManager : DisposableBase, ISlowFixationManager
    {
        private readonly SlowFixationProvider _slowFixationProvider;

        private Action<FixationDataEventParams> _newSlowFixation;

        public event Action<FixationDataEventParams> NewSlowFixation
        {
            add
            {
                _newSlowFixation += value;
                // Enabled on every add, including when the stream is already on.
                _slowFixationProvider.IsDataStreamEnabled = true;
            }
            remove
            {
                _newSlowFixation -= value;
                // The stream is switched off only when the delegate becomes null, which means no
                // subscribers are left.
                if (_newSlowFixation == null)
                {
                    _slowFixationProvider.IsDataStreamEnabled = false;
                }
            }
        }

        public Vector2 LatestSlowFixation { get; private set; }

        public SlowFixationManager(IGlobalInteractorManager agent)
        {
            _slowFixationProvider = new SlowFixationProvider(agent);
            _slowFixationProvider.Data += OnSlowFixationData;
        }

        private void OnSlowFixationData(object sender, StreamingDataEventArgs<FixationDataEventParams> e)
        {
            var fixationData = e.Data;
            LatestSlowFixation = new Vector2(fixationData.X, fixationData.Y);
            // Handlers receive only the fixation parameters, not the sender.
            if (_newSlowFixation != null) _newSlowFixation(e.Data);
        }

        protected override void DisposeManagedResources()
        {
            base.DisposeManagedResources();
            _slowFixationProvider?.Dispose();
        }
    }
}
