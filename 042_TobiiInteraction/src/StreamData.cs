/*
 * Event-args pair of an interactor id and a payload. Create fills both in one call, and both
 * properties stay settable afterwards.
 */
using System;

namespace Tobii.Interaction
{
    public sealed class StreamData<TData> : EventArgs
    {
        public string InteractorId { get; set; }
        public TData Data { get; set; }

        public static StreamData<TData> Create(string interactorId, TData data)
        {
            return new StreamData<TData> {InteractorId = interactorId, Data = data};
        }
    }
}
