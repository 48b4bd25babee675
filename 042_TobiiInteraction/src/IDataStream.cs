/*
 * Observable stream of StreamData-wrapped TData values that can be switched on or off.
 */
using System;
using Tobii.Interaction.Client;

namespace Tobii.Interaction
{
    public interface IDataStream<TData> : IObservable<StreamData<TData>>
    {
        bool IsEnabled { get; set; }
    }
}
