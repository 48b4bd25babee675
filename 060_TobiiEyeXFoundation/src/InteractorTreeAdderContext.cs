/*
 * Update context for an interactor tree that only adds nodes: it passes everything, including the
 * bounds by reference, to the base context.
 */
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Framework;

#pragma warning disable 1591

namespace Tobii.EyeX.Foundation
{
    public class InteractorTreeAdderContext : InteractorTreeUpdateContext
    {
        public InteractorTreeAdderContext(List<IInteractor> interactors, InteractorTree interactorTree, ref Rectangle boundsRect, bool isAuthoritative = true)
            : base(interactors, interactorTree, ref boundsRect, isAuthoritative)
        {
        }

        public override IEnumerable<InteractorNode> GetNodesToDelete()
        {
            // A fresh empty array, so no existing node is ever reported for deletion.
            return new InteractorNode[0];
        }
    }
}
