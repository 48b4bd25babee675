using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// Provides a base class to derive from when one wants to create interactors.
    /// </summary>
    public abstract class InteractorBaseOld : InteractionObjectBaseOld, IInteractorWithReflectionMetadata
    {
        /// <summary>
        /// Gets a value indicating whether this instance is set to be currently enabled.
        /// This property does possibly not reflect the actual, current value.
        /// </summary>
        /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
        public abstract bool IsEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether the instance exists in a snapshot or if it's been deleted.
        /// </summary>
        /// <remarks>
        /// This property is only used in calls to <see cref="SnapshotChanges.CreateDelta" /> and
        /// <see cref="SnapshotChanges.CreateInPlaceDelta" />, and will in these contexts indicate removed
        /// interactors. To remove an interactor from a snapshot altogether, use
        /// <see cref="Snapshot.ClearInteractors" /> and re-add all the interactors. The engine
        /// currently doesn't support removal of interactors.
        /// </remarks>
        /// <value>
        /// <c>true</c> if this instance is deleted; otherwise, <c>false</c>.
        /// </value>
        public abstract bool IsDeleted { get; }

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        public abstract string Id { get; }

        /// <summary>
        /// Gets the id of the parent interactor.
        /// </summary>
        /// <value>
        /// The parent id.
        /// </value>
        public abstract string ParentId { get; }

        /// <summary>
        /// Gets the id of the window.
        /// </summary>
        public abstract string WindowId { get; }

        /// <summary>
        /// Gets the Z position of the interactor.
        /// </summary>
        /// <value>
        /// A number which indicates the Z position of the interactor (its relative position along the
        /// axis going from the screen towards the viewer). Captured eye movements will traverse interactors
        /// in decreasing order. A negative value may also be used, which means that the interactor is behind
        /// the screen.
        /// </value>
        public abstract double Z { get; }

        /// <summary>
        /// Gets the behaviors.
        /// </summary>
        /// <value>The behaviors.</value>
        public abstract IEnumerable<IBehavior> Behaviors { get; }

        /// <summary>
        /// Gets the bounds of the interactor.
        /// </summary>
        /// <value>
        /// Bounds that are defined either in window coordinates or screen coordinates.
        /// </value>
        public abstract IBounds Bounds { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InteractorBaseOld" /> class.
        /// </summary>
        protected InteractorBaseOld()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InteractorBaseOld" /> class.
        /// </summary>
        protected InteractorBaseOld(IReflectionModel reflectionModel)
            : base(reflectionModel)
        {
        }

        /// <summary>
        /// Gets an 2-dimensional alpha mask that defines which parts of this interactor's visual
        /// bounds will respond to interaction events, such as being visually impaired,
        /// user attention tracking or similar events.
        /// </summary>
        /// <remarks>
        /// Currently only used in Windows with dwm enabled and in OpenGL applications, see <see cref="IMask" /> docs for details
        /// </remarks>
        /// <value>The mask.</value>
        public virtual IMask Mask 
        {
            // Null means the interactor uses no mask; derived classes override this to supply one.
            get { return null; }
        }

        /// <summary>
        /// Returns the exact bounds of the mask, whenever it is partial, in optimized applications like OpenGL, where mask might be unreliable due to performance issues.
        /// Optional to implement.
        /// </summary>
        /// <value>
        /// The mask bounds.
        /// </value>
        public virtual Tobii.Tech.NETCommon.Mathematics.Rectangle? MaskBounds 
        {
            // Null means no separate mask bounds are given.
            get { return null; }
        }
    }
}
