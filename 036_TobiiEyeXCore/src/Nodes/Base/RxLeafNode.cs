/*
 * Leaf node that turns each received item into an Rx push: OnDataReceived bumps the DataReceived
 * counter, then emits the item synchronously on a subject that subclasses observe through
 * DataReceivedObservable.
 */
using System;
using System.Reactive.Subjects;
using Tobii.EyeX.Common;

namespace Tobii.EyeX.Core.Nodes.Base
{
    internal class RxLeafNode<TInput> : LeafNode<TInput>
    {
        private readonly Subject<TInput> _dataReceivedSubject = new Subject<TInput>();

        public RxLeafNode()
        {
            DataReceivedObservable = _dataReceivedSubject;
        }

        protected IObservable<TInput> DataReceivedObservable { get; private set; }

        /// <summary>
        /// Report to debugging tools
        /// </summary>
        /// <param name="data">Handled data</param>
        public override void OnDataReceived(TInput data)
        {
            Instrumentation.Increment(CounterEnum.DataReceived);

            _dataReceivedSubject.OnNext(data);
        }
    }
}
