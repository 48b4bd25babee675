/*
 * Update context that hands its interactors, tree and bounds unchanged to the base constructor and
 * reports no tree nodes to delete.
 */
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Foundation
{
    public class InteractorTreeAdderContext : InteractorTreeUpdateContext
    {
        public InteractorTreeAdderContext(List<IInteractor> interactors, InteractorTree interactorTree, ref Rectangle boundsRect) : base(interactors, interactorTree, ref boundsRect)
        {
        }

        public override IEnumerable<InteractorNode> GetNodesToDelete()
        {
            // Ends the iterator at once, so callers get an empty sequence rather than null.
            yield break;
        }
    }
}
