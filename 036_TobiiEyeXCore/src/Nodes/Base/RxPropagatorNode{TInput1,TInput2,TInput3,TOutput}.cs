/*
 * Rx layer over a three-input propagator base. Each sealed handler drops items after disposal,
 * counts them and pushes them on the matching subject, which is exposed as InputNObservable.
 * Results pushed into OutputObserver are forwarded to Post through a subscription owned by
 * _disposableResources.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Logging;
using Tobii.EyeX.Common.Rx;

namespace Tobii.EyeX.Core.Nodes.Base
{
    internal class RxPropagatorNode<TInput1, TInput2, TInput3, TOutput> : PropagatorNode<TInput1, TInput2, TInput3, TOutput>
    {
        /// <summary>
        /// These initializers run before the base constructor, so the subjects are ready before any
        /// input is wired up.
        /// </summary>
        private readonly Subject<TInput1> _inputSubject1 = new Subject<TInput1>();
        private readonly Subject<TInput2> _inputSubject2 = new Subject<TInput2>();
        private readonly Subject<TInput3> _inputSubject3 = new Subject<TInput3>();
        private readonly Subject<TOutput> _outputSubject = new Subject<TOutput>();

        /// <summary>
        /// By default all three inputs use the single-producer-constrained options.
        /// </summary>
        public RxPropagatorNode(bool moreThanOneLink) : this(moreThanOneLink, new[] { true, true, true }) { }

        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        public RxPropagatorNode(bool moreThanOneLink, bool[] singleProducerConstraints)
            : base(moreThanOneLink, singleProducerConstraints)
        {
            Input1Observable = _inputSubject1;
            Input2Observable = _inputSubject2;
            Input3Observable = _inputSubject3;
            OutputObserver = _outputSubject;

            // Disposing _disposableResources ends this forwarding to Post.
            _outputSubject.Subscribe(Post).AddToDisposable(_disposableResources);
        }

        protected IObservable<TInput1> Input1Observable { get; private set; }
        protected IObservable<TInput2> Input2Observable { get; private set; }
        protected IObservable<TInput3> Input3Observable { get; private set; }
        protected IObserver<TOutput> OutputObserver { get; private set; }

        /// <summary>
        /// The disposal check comes first, so late items are neither counted nor emitted.
        /// </summary>
        public sealed override void OnDataReceived1(TInput1 inputData)
        {
            if (IsDisposed)
            {
                return;
            }

            Instrumentation.Increment(CounterEnum.DataReceived);
            _inputSubject1.OnNext(inputData);
        }

        public sealed override void OnDataReceived2(TInput2 inputData)
        {
            if (IsDisposed)
            {
                return;
            }

            Instrumentation.Increment(CounterEnum.DataReceived);
            _inputSubject2.OnNext(inputData);
        }

        public sealed override void OnDataReceived3(TInput3 inputData)
        {
            if (IsDisposed)
            {
                return;
            }

            Instrumentation.Increment(CounterEnum.DataReceived);
            _inputSubject3.OnNext(inputData);
        }

        /// <summary>
        /// Disposes of managed resources.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            // Stops result forwarding before the base cleanup runs.
            _disposableResources.Dispose();

            base.DisposeManagedResources();
        }
    }
}
