/*
 * Writes failed-action notifications into the state manager. FailedActionMessage carries the
 * failure type and the scored candidates, and the director handles each message in OnDataReceived.
 * For NotClosestCandidate messages that have candidates, each candidate id is split at its first
 * '/' into a client prefix and a local id. One property bag per client is then written to that
 * client's failedAction state key. Every other message writes only its type to the shared
 * "failedAction" state.
 */
namespace Tobii.EyeX.Core.Nodes
{
    using Framework;
    using Framework.States;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Base;
    using InteractorSelection;
    using Tobii.Interaction.Framework;
    using Tobii.EyeX.Common.PropertyBag;

    /// <summary>
    /// Values are fixed at construction. Candidates may be null, and the director then falls back
    /// to writing only the type.
    /// </summary>
    internal class FailedActionMessage
    {
        public FailedActionMessage(FailedActionType type, IEnumerable<ScoredInteractorCandidate> candidates)
        {
            this.Type = type;
            this.Candidates = candidates;
        }

        public FailedActionType Type { get; private set; }
        public IEnumerable<ScoredInteractorCandidate> Candidates { get; private set; }
    }

    /// <summary>
    /// This node takes the failedAction message and
    /// notifies all interested clients.
    /// </summary>
    internal class FailedActionDataDirector : LeafNode<FailedActionMessage>
    {
        private readonly IStateManager _stateManager;

        public FailedActionDataDirector(IStateManager stateManager) : base(false)
        {
            _stateManager = stateManager;
            WantsData = true;
        }

        public override void OnDataReceived(FailedActionMessage actionDataMessage)
        {
            // We sort out candidates per client and then notify them
            if (actionDataMessage.Type == FailedActionType.NotClosestCandidate &&
                actionDataMessage.Candidates != null)
            {
                // Each candidate id is expected to contain a '/'. The text before the first slash
                // is the client id, so "abc/x/y" gives "abc". Distinct keeps one entry per client,
                // even when that client has several candidates.
                var clientIds = actionDataMessage.Candidates
                    .Select(candidate => candidate.Id)
                    .Select(id =>
                    {
                        return id.Substring(0, id.IndexOf('/'));
                    })
                    .Distinct()
                    .ToList();

                foreach (var client in clientIds)
                {
                    // Each matching candidate is rebuilt with everything up to and including the
                    // first slash removed, so "abc/x/y" becomes "x/y". Window id, score, bounds
                    // and the small-item flag are copied unchanged.
                    var candidates = actionDataMessage.Candidates
                        .Where(candidate => candidate.Id.StartsWith(client))
                        .Select(candidate =>
                        {
                            return new ScoredInteractorCandidate(
                                candidate.Id.Remove(0, candidate.Id.IndexOf('/') + 1),
                                candidate.WindowId,
                                candidate.Score,
                                candidate.Bounds,
                                candidate.SmallItemDetectionEnabled);
                        })
                        .ToList();

                    // Create our property bag.
                    _stateManager.SetStateValueAsync(
                        $"{{{client}}}.client.status.interaction.failedAction",
                        new PropertyBagBuilder()
                            .Add("type", actionDataMessage.Type)
                            .Add("candidates", candidates)
                            .Build());
                }
            }
            else
            {
                // This branch covers any other type, and also NotClosestCandidate with null
                // candidates.
                _stateManager.SetStateValueAsync("failedAction", actionDataMessage.Type);
            }
        }
    }
}
