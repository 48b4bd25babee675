/*
 * Base for handlers that push stream items to subscribers of the Data event and start or stop work
 * as subscribers come and go. The custom accessors call Init when the first handler is attached
 * and Reset when the last one is removed. Derived classes receive items through Add and raise them
 * with OnData.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal abstract class StreamDataHandlerBase<TData> : IStreamDataHandler<TData>
        where TData : class
    {
        private EventHandler<TData> _dataHandler;

        public event EventHandler<TData> Data
        {
            add
            {
                _dataHandler += value;
                if (_dataHandler.GetInvocationList().Length == 1)
                {
                    Init();
                }
            }
            remove
            {
                _dataHandler -= value;
                if (_dataHandler == null || _dataHandler.GetInvocationList().Length == 0)
                {
                    Reset();
                }
            }
        }

        protected abstract void Init();

        protected abstract void Reset();

        protected void OnData(TData data)
        {
            _dataHandler?.Invoke(this, data);
        }

        public abstract void Add(TData data);
    }
}
