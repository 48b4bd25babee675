using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.JalmeTro.Framework;

namespace Tobii.JalmeTro.Foundation
{
    /// <summary>
    /// Context for adding <see cref="Tobii.JalmeTro.Framework.IInteractor"/>s to an <see cref="InteractorTree"/>.
    /// </summary>

    public class InteractorTreeAdderContext : InteractorTreeUpdateContext
    {
        /// <summary>
        /// Inicializes a new instance of the <see cref="InteractorTreeAdderContext"/> class
        /// </summary>
        /// <param name="interactors">Interactors to add to the tree.</param>
        /// <param name="interactorTree">Target interactor tree.</param>
        /// <param name="boundsRect">Bounds of the interactor tree.</param>
        /// <param name="isAuthoritative">Is the update authoritative regarding the bounds rectangle. An authoritative context 
        /// may trigger disabling of nodes.</param>
        public InteractorTreeAdderContext(List<IInteractor> interactors,
                                          InteractorTree interactorTree,
                                          ref Rectangle boundsRect,
                                          bool isAuthoritative = true)
            : base(interactors, interactorTree, ref boundsRect, isAuthoritative)
        {
        }

        /// <summary>
        /// Overrides the base deletion query so that adding interactors never removes existing
        /// nodes. Nodes outside an authoritative bounds rectangle may still be disabled by the
        /// update, but they stay in the tree.
        /// </summary>
        public override IEnumerable<InteractorNode> GetNodesToDelete()
        {
            // Returns a fresh empty sequence on every call rather than null, so callers can
            // enumerate the result without checking it first.
            return Enumerable.Empty<InteractorNode>();
        }
    }
}
