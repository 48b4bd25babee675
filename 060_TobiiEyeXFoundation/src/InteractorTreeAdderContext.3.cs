/*
 * A tree update context for adding interactors: it reuses the base update logic but reports no
 * nodes to delete.
 */
using Tobii.Tech.NETCommon.Mathematics;
using System.Collections.Generic;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Foundation
{
    public class InteractorTreeAdderContext : InteractorTreeUpdateContext
    {
        public InteractorTreeAdderContext(List<IInteractor> interactors, InteractorTree interactorTree, ref Rectangle boundsRect)
            : base(interactors, interactorTree, ref boundsRect)
        {
        }

        public override IEnumerable<InteractorNode> GetNodesToDelete()
        {
            // Returns an empty array, so this context supplies no deletions.
            return new InteractorNode[0];
        }
    }
}
