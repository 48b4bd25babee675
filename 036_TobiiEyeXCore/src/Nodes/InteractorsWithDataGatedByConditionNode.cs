/*
 * Filters a data stream so that it is requested and forwarded only while some interactor passes
 * EvaluateInteractor. Input 1 supplies focused interactors and input 2 global interactors. Each is
 * reduced to the interactors that pass and pushed into its own subject with its source timestamp.
 * Both subjects drive Target3.WantsData. Each subject is also paired separately with the input 3
 * data to build InteractionEventData for the shared output observer. Every subscription is kept in
 * one CompositeDisposable that is released on disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Rx;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// This node is a filter gating data by the below statement:
    ///
    /// "Something is interacted with while we are receiving the data"
    ///
    /// Specifically it combines the focused interactors and the global interactors, each filtered by
    /// <see cref="EvaluateInteractor"/>, with the data input. Data is only requested while at least one
    /// interactor passes the evaluation.
    /// </summary>
    internal abstract class InteractorsWithDataGatedByConditionNode<TInputData, TOutputData>
        : RxPropagatorNode<FocusedInteractors, ITimestampedData<IList<IInteractor>>, TInputData, InteractionEventData<TOutputData>>
        where TInputData : ITimestampedData
    {
        /// <summary>
        /// Largest allowed gap between a data timestamp and the focused-interactor timestamp. For
        /// example, data at 1000 with interactors at 960 differs by 40 and passes, while
        /// interactors at 940 differ by 60 and the item is dropped.
        /// </summary>
        private const double StaleDataThreshold = 50;
        protected abstract bool EvaluateInteractor(IInteractor interactor);
        protected abstract TOutputData CreateOutput(TInputData input);

        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        protected InteractorsWithDataGatedByConditionNode(bool moreThanOneLink)
            : base(moreThanOneLink)
        {
            var nonGlobalInteractors = new Subject<TimestampedData<List<IInteractor>>>();
            var globalInteractorsSubject = new Subject<TimestampedData<List<IInteractor>>>();

            Input1Observable.Select(focusedInteractors =>
            {
                var outputInteractors = EvaluateNonGlobalInteractors(focusedInteractors);
                return new TimestampedData<List<IInteractor>> { Data = outputInteractors, Timestamp = focusedInteractors.Timestamp };
            }).Subscribe(nonGlobalInteractors).AddToDisposable(_disposableResources);

            Input2Observable.Select(globalInteractors =>
            {
                var outputData = EvaluateGlobalInteractors(globalInteractors);
                return new TimestampedData<List<IInteractor>> { Data = outputData, Timestamp = globalInteractors.Timestamp };
            }).Subscribe(globalInteractorsSubject).AddToDisposable(_disposableResources);

            // Seeded with empty lists at negative infinity so the CombineLatest below can emit
            // before both sources have produced a real list.
            var nonGlobalInteractorList = nonGlobalInteractors.StartWith(new TimestampedData<List<IInteractor>> { Data = new List<IInteractor>(0), Timestamp = double.NegativeInfinity });
            var globalInteractorList = globalInteractorsSubject.StartWith(new TimestampedData<List<IInteractor>> { Data = new List<IInteractor>(0), Timestamp = double.NegativeInfinity });

            // Demand for input 3 is true while the two lists hold at least one interactor in
            // total. StartWith(false) plus DistinctUntilChanged writes WantsData only on change,
            // so the combined false produced from the two seeds is suppressed after the leading
            // false.
            nonGlobalInteractorList
                .CombineLatest(globalInteractorList, (nonGlobal, global) => nonGlobal.Data.Count + global.Data.Count != 0)
                .StartWith(false)
                .DistinctUntilChanged()
                .Subscribe(target3ShouldReceiveData => Target3.WantsData = target3ShouldReceiveData)
                .AddToDisposable(_disposableResources);

            // Uses the unseeded subject, so nothing is emitted until a first focused list arrives.
            // Items are deduplicated on the floored data timestamp alone, so a new interactor list
            // paired with data of the same floored timestamp produces no further output.
            Input3Observable.CombineLatest(nonGlobalInteractors, (data, interactors) => new { Data = data, Interactors = interactors })
                .Where(data => data.Interactors.Data.Count > 0 && (Math.Abs(data.Data.Timestamp - data.Interactors.Timestamp) < StaleDataThreshold))
                .DistinctUntilChanged(data => MathHelper.Floor(data.Data.Timestamp))
                .Select(data => new InteractionEventData<TOutputData>(data.Interactors.Data, CreateOutput(data.Data)))
                .Subscribe(OutputObserver).AddToDisposable(_disposableResources);

            // The global path has no count or staleness check, so each new floored data timestamp
            // is forwarded with the latest global list, even an empty one.
            Input3Observable.CombineLatest(globalInteractorsSubject, (data, interactors) => new { Data = data, Interactors = interactors })
                .DistinctUntilChanged(data => MathHelper.Floor(data.Data.Timestamp))
                .Select(data => new InteractionEventData<TOutputData>(data.Interactors.Data, CreateOutput(data.Data)))
                .Subscribe(OutputObserver).AddToDisposable(_disposableResources);
        }

        /// <summary>
        /// Reads only the Vertical collection and keeps its order; unlike the global path,
        /// IsEnabled is not checked.
        /// </summary>
        private List<IInteractor> EvaluateNonGlobalInteractors(FocusedInteractors focusedInteractors)
        {
            var nonGlobalInteractors = new List<IInteractor>();
            foreach (var interactor in focusedInteractors.Vertical)
            {
                if (EvaluateInteractor(interactor))
                {
                    nonGlobalInteractors.Add(interactor);
                }
            }
            return nonGlobalInteractors;
        }

        private List<IInteractor> EvaluateGlobalInteractors(ITimestampedData<IList<IInteractor>> globalInteractors)
        {
            return globalInteractors.Data
                .Where(interactor => interactor.IsEnabled && EvaluateInteractor(interactor))
                .ToList();

        }

        protected override void DisposeManagedResources()
        {
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }
    }

    internal abstract class InteractorsWithDataGatedByConditionNode<TData> : InteractorsWithDataGatedByConditionNode<TData, TData> where TData : ITimestampedData
    {
        protected InteractorsWithDataGatedByConditionNode(bool moreThanOneLink)
            : base(moreThanOneLink)
        { }

        /// <summary>
        /// Identity conversion for nodes whose input and output types are the same.
        /// </summary>
        protected override TData CreateOutput(TData input)
        {
            return input;
        }
    }
}
