/*
 * Update context for adding interactors to a tree: the constructor passes all of its arguments to
 * the base update context, and GetNodesToDelete always reports an empty set.
 */
namespace Tobii.EyeX.Foundation
{
    using System.Collections.Generic;
    using Tobii.Tech.NETCommon.Mathematics;
    using Tobii.EyeX.Framework;

    public class InteractorTreeAdderContext : InteractorTreeUpdateContext
    {
        public InteractorTreeAdderContext(List<IInteractor> interactors, InteractorTree interactorTree, ref Rectangle boundsRect, bool isAuthoritative = true) : base(interactors, interactorTree, ref boundsRect, isAuthoritative)
        {
        }
        public override IEnumerable<InteractorNode> GetNodesToDelete()
        {
            // A new empty array is returned on each call.
            return new InteractorNode[0];
        }
    }
}
