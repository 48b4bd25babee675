/*
 * Two-input leaf node that republishes each input as its own Rx stream. Each OnDataReceivedN bumps
 * the DataReceived counter and emits the item synchronously on the matching subject, which
 * subclasses subscribe to through DataReceivedObservable1 or DataReceivedObservable2.
 */
using System;
using System.Reactive.Subjects;
using Tobii.EyeX.Common;

namespace Tobii.EyeX.Core.Nodes.Base
{
    internal class RxLeafNode<TInput1, TInput2> : LeafNode<TInput1, TInput2>
    {
        /// <summary>
        /// Separate subjects keep the two inputs apart; nothing here merges them.
        /// </summary>
        private readonly Subject<TInput1> _dataReceivedSubject1 = new Subject<TInput1>();
        private readonly Subject<TInput2> _dataReceivedSubject2 = new Subject<TInput2>();

        public RxLeafNode()
        {
            DataReceivedObservable1 = _dataReceivedSubject1;
            DataReceivedObservable2 = _dataReceivedSubject2;
        }

        protected IObservable<TInput1> DataReceivedObservable1 { get; private set; }
        protected IObservable<TInput2> DataReceivedObservable2 { get; private set; }

        public override void OnDataReceived1(TInput1 data)
        {
            Instrumentation.Increment(CounterEnum.DataReceived);

            _dataReceivedSubject1.OnNext(data);
        }

        public override void OnDataReceived2(TInput2 data)
        {
            Instrumentation.Increment(CounterEnum.DataReceived);

            _dataReceivedSubject2.OnNext(data);
        }
    }
}
