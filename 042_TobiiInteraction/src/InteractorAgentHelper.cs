/*
 * Orders interactors so that every parent comes before its children, and converts between
 * agent-scoped interactor ids and their parts. A complete id joins an agent id and a local id with
 * '/', and the two event helpers split on the first '/'. Ids starting with "_VW/" pass through
 * unchanged, and the two root parent ids are never given an agent prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tobii.Interaction
{
    internal static class InteractorAgentHelper
    {
        private const char Separator = '/';

        public delegate bool TryGetInteractorDelegate(string interactorId, out IInteractor interactor);

        /// <summary>
        /// For each interactor not yet included, walks up its ParentId chain through
        /// tryGetInteractor until it reaches a root id or an id already included. The chain is
        /// pushed onto a stack so that enumerating it yields the farthest ancestor first; for
        /// example, C with parent B and B with parent A, whose parent is "_RootId", gives A, B, C.
        /// Ids already included are skipped, so each appears once, and if any parent lookup fails
        /// the whole result is empty.
        /// </summary>
        public static IEnumerable<IInteractor> BuildInteractorTree(IEnumerable<IInteractor> interactors, TryGetInteractorDelegate tryGetInteractor)
        {
            var interactorTrees = new List<IInteractor>();

            var includedInteractorIds = new HashSet<string>();

            foreach (var interactor in interactors)
            {
                if (includedInteractorIds.Contains(interactor.Id))
                {
                    continue;
                }   

                var interactorPath = new Stack<IInteractor>();
                interactorPath.Push(interactor);
                includedInteractorIds.Add(interactor.Id);
                var parentId = interactor.ParentId;

                while (!IsRootInteractor(parentId) && !includedInteractorIds.Contains(parentId))
                {
                    IInteractor parent;
                    if (!tryGetInteractor(parentId, out parent))
                    {
                        return new List<IInteractor>(); // Return empty set as the laser beam has failed.
                    }

                    interactorPath.Push(parent);
                    includedInteractorIds.Add(parentId);
                    parentId = parent.ParentId;
                }

                interactorTrees.AddRange(interactorPath);
            }

            return interactorTrees;
        }

        public static string GenerateInteractorId()
        {
            return Guid.NewGuid().ToString("D");
        }

        public static string GetAgentIdForEvent(InteractionEvent interactionEvent)
        {
            // The id must contain the separator: IndexOf returns -1 without it, and Substring(0,
            // -1) throws. Only the first '/' counts, so "a/b/c" yields "a".
            return interactionEvent.InteractorId.Substring(0, interactionEvent.InteractorId.IndexOf(Separator));
        }

        public static string GetInteractorIdForEvent(InteractionEvent interactionEvent)
        {
            // "a/b/c" yields "b/c". With no separator, -1 + 1 is 0, so the whole id is returned.
            return interactionEvent.InteractorId.Substring(interactionEvent.InteractorId.IndexOf(Separator) + 1);
        }

        public static string GetCompleteInteractorId(string agentId, string interactorId)
        {
            if (interactorId.StartsWith("_VW/"))
            {
                return interactorId;
            }

            return string.Format("{0}{1}{2}", agentId, Separator, interactorId);
        }

        public static string GetCompleteInteractorParentId(string agentId, string interactorParentId)
        {
            var result = interactorParentId;
            // Root ids such as "_RootId" stay bare so that BuildInteractorTree's root check still
            // matches them after this conversion.
            if (!IsRootInteractor(result))
            {
                result = string.Format("{0}{1}{2}", agentId, Separator, result);
            }

            return result;
        }

        private static bool IsRootInteractor(string parentId)
        {
            return parentId == "_RootId" || parentId == "_VWId";
        }
    }
}
