/*
 * Turns flat interactor lists into parent-first trees and converts between agent-local interactor
 * ids and complete ids of the form agentId/interactorId. BuildInteractorTree fills in missing
 * ancestors through a lookup the caller supplies. The id helpers split or join ids around a single
 * separator character.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Client;
using Tobii.EyeX.Model;

namespace Tobii.EyeX
{
    internal static class InteractorAgentHelper
    {
        private const char Separator = '/';

        public delegate bool TryGetInteractorDelegate(string interactorId, out IInteractor interactor);

        /// <summary>
        /// Each id is emitted at most once. Walking up stops at a root id, at an id already
        /// emitted, or at a parent the lookup cannot find, so a broken chain simply ends early.
        /// </summary>
        public static IEnumerable<IInteractor> BuildInteractorTree(
            IEnumerable<IInteractor> interactors, TryGetInteractorDelegate tryGetInteractor)
        {
            var completeInteractors = new List<IInteractor>();
            var processedInteractorIds = new HashSet<string>();

            foreach (var interactor in interactors)
            {
                if (processedInteractorIds.Contains(interactor.Id))
                    continue;
                // Ancestors are pushed after the child, so enumerating the stack in AddRange
                // yields them top first. For A with parent B whose parent is _RootId, the output
                // gets B and then A.
                var parents = new Stack<IInteractor>();
                parents.Push(interactor);
                processedInteractorIds.Add(interactor.Id);
                var nextParentId = interactor.ParentId;
                while (!IsRootInteractor(nextParentId) && !processedInteractorIds.Contains(nextParentId))
                {
                    IInteractor parent;
                    if (!tryGetInteractor(nextParentId, out parent))
                        break;
                    parents.Push(parent);
                    processedInteractorIds.Add(nextParentId);
                    nextParentId = parent.ParentId;
                }
                completeInteractors.AddRange(parents);
            }

            return completeInteractors;
        }

        public static string GenerateInteractorId()
        {
            return Guid.NewGuid().ToString("D");
        }

        public static string GetAgentIdForEvent(InteractionEvent interactionEvent)
        {
            // The id is expected to contain a separator, and it is split at the first one: "a/b/c"
            // gives "a" here and "b/c" in the method below.
            return interactionEvent.InteractorId.Substring(0, interactionEvent.InteractorId.IndexOf(Separator));
        }

        public static string GetInteractorIdForEvent(InteractionEvent interactionEvent)
        {
            return interactionEvent.InteractorId.Substring(interactionEvent.InteractorId.IndexOf(Separator) + 1);
        }

        public static string GetCompleteInteractorId(string agentId, string interactorId)
        {
            // Ids already under the _VW/ prefix are returned unchanged instead of being prefixed
            // with the agent id.
            if (interactorId.StartsWith("_VW/"))
                return interactorId;
            return agentId + Separator + interactorId;    
        }

        public static string GetCompleteInteractorParentId(string agentId, string interactorParentId)
        {
            var completeInteractorParentId = interactorParentId;
            if (!IsRootInteractor(completeInteractorParentId))
                completeInteractorParentId = agentId + Separator + completeInteractorParentId;
            return completeInteractorParentId;
        }

        private static bool IsRootInteractor(string parentId)
        {
            return parentId == "_RootId" || parentId == "_VWId";
        }
    }
}
