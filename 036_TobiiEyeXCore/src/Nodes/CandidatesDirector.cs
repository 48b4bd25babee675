/*
 * Answers state queries for a client's activatable candidates by pairing each GetState request
 * with the next FocusedInteractors input and building a state bag from it. GetState takes the
 * client id from the path's root and pushes a pending completion into a subject. The constructor's
 * pipeline waits for the next input, then calls FinishGetState, which filters the candidates for
 * that client and completes the task. Requests for any other path complete at once with null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Rx;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Core.Nodes.InteractorSelection;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Server.Common;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// This class takes an interactors and map interactor windows to the client making the request
    /// </summary>
    internal class CandidatesDirector : LeafNode<FocusedInteractors>, IStateProvider
    {
        /// <summary>
        /// This is a plain subject with no replay, so a request is answered only by input that
        /// arrives after the request, never by earlier input.
        /// </summary>
        private readonly Subject<FocusedInteractors> _inputSubject = new Subject<FocusedInteractors>();
        private readonly Subject<GetStateCompletion> _getStateSubject = new Subject<GetStateCompletion>();
        /// <summary>
        /// This is the only path GetState answers, after the client namespace root has been
        /// dropped.
        /// </summary>
        private readonly List<PropertyPath> _providesPaths = new List<PropertyPath> { (PropertyPath)"client.activatableCandidates" };
        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        public CandidatesDirector()
        {
            // Each request subscribes its own Take(1) to the input, so requests pending at the
            // same time are all completed by the same next input. A request stays pending until
            // some input arrives.
            _getStateSubject
                .SelectMany(getStateCompletion => _inputSubject
                    .Take(1)
                    .Select(input => new { input, getStateCompletion }))
                .Subscribe(x => FinishGetState(x.input, x.getStateCompletion))
                .AddToDisposable(_disposableResources);
        }

        public override void OnDataReceived(FocusedInteractors data)
        {
            _inputSubject.OnNext(data);
        }

        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            PropertyPath stateNamespace = pathToState.Root();
            pathToState = pathToState.DropRoot();

            if (pathToState.Equals((PropertyPath)"client.activatableCandidates"))
            {
                // Drops the first and last characters of the root, which is the same wrapping
                // FinishGetState puts around the id when it rebuilds the path.
                string clientId = stateNamespace.Path.Substring(1, stateNamespace.Path.Length - 2);
                var taskCompletionSource = new TaskCompletionSource<IStateBag>();
                _getStateSubject.OnNext(new GetStateCompletion(clientId, taskCompletionSource));

                return taskCompletionSource.Task;
            }
            return Task.FromResult<IStateBag>(null);
        }

        public IEnumerable<PropertyPath> ProvidesPaths => _providesPaths;

        /// <summary>
        /// Completes the pending GetState task by finding candidates relevant to the specified client.
        /// </summary>
        /// <param name="focusedInteractor">
        /// The highest priority interactor for the specified client.
        /// </param>
        /// <param name="getStateCompletion">
        /// The client id and completion source use for completing the GetState task.
        /// </param>
        private static void FinishGetState(FocusedInteractors focusedInteractor, GetStateCompletion getStateCompletion)
        {
            // find the candidates for the specified client
            IEnumerable<ScoredInteractorCandidate> candidates = focusedInteractor.Candidates
                .Where(scoreId => scoreId.Id.Contains(getStateCompletion.ClientId))
                .Select(scoredId => new ScoredInteractorCandidate(ClientPrefixHelper.RemovePrefix(scoredId.Id), scoredId.WindowId, scoredId.Score, scoredId.Bounds, scoredId.SmallItemDetectionEnabled));

            // Puts the client namespace back in front of the name that GetState stripped, so the
            // answer carries the full path that was asked for.
            PropertyPath activatableCandidatesPath = (PropertyPath)("{" + getStateCompletion.ClientId + "}.client.activatableCandidates");
            var stateBuilder = new PropertyBagBuilder();
            // Candidates are matched when the id contains the client id as a substring. The query
            // is not materialised here, so its Where and Select run whenever the stored value is
            // enumerated.
            stateBuilder.Add("Candidates", candidates);

            var stateBag = StateBag.CreateForValue(activatableCandidatesPath, stateBuilder.Build());
            getStateCompletion.CompletionSource.SetResult(stateBag);
        }

        protected override void DisposeManagedResources()
        {
            // Ends the subscription that pairs requests with input, so requests made after
            // disposal are not completed by it.
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }

        /// <summary>
        /// Carries one pending request through the subject: the client id to filter by, and the
        /// source whose task GetState returned.
        /// </summary>
        private class GetStateCompletion
        {
            public GetStateCompletion(string clientId, TaskCompletionSource<IStateBag> completionSource)
            {
                ClientId = clientId;
                CompletionSource = completionSource;
            }

            public string ClientId { get; private set; }
            public TaskCompletionSource<IStateBag> CompletionSource { get; private set; }
        }
    }
}
