/*
 * Declares the abstract base for interactors, leaving identity, parent, window, Z order, enabled
 * and deleted flags, behaviors and bounds to subclasses.
 */
using Tobii.EyeX.Framework;
using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;

namespace Tobii.EyeX.Foundation
{
    public abstract class InteractorBase : InteractionObjectBaseOld, IInteractorWithReflectionMetadata
    {
        public abstract bool IsEnabled { get; }
        public abstract bool IsDeleted { get; }
        public abstract string Id { get; }
        public abstract string ParentId { get; }
        public abstract string WindowId { get; }
        public abstract double Z { get; }
        public abstract IEnumerable<IBehavior> Behaviors { get; }
        public abstract IBounds Bounds { get; }

        /// <summary>
        /// Mask and MaskBounds default to null, so an interactor has no mask unless a subclass
        /// overrides them.
        /// </summary>
        public virtual IMask Mask { get { return null; } }

        public virtual Tobii.Tech.NETCommon.Mathematics.Rectangle? MaskBounds { get { return null; } }


        /// <summary>
        /// This constructor takes no reflection model and uses the base's parameterless
        /// constructor.
        /// </summary>
        protected InteractorBase()
        {
        }

        protected InteractorBase(IReflectionModel reflectionModel)
            : base(reflectionModel)
        {

        }
    }
}
