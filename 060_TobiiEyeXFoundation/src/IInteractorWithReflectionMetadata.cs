/*
 * Describes an interactor whose members carry attributes that tie each one to a reflected property
 * name and mark how it is cloned. Every name given to ReflectingPropertyName equals the member's
 * own name.
 */
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Foundation
{
    public interface IInteractorWithReflectionMetadata : IInteractor
    {
        #region Manually cloned

        /// <summary>
        /// IsEnabled and IsDeleted set IsClonedManually to true, as do all four members of the
        /// later region.
        /// </summary>
        [Property(IsClonedManually = true)]
        [ReflectingPropertyName("IsEnabled")]
        bool IsEnabled { get; }

        [Property(IsClonedManually = true)]
        [ReflectingPropertyName("IsDeleted")]
        bool IsDeleted { get; }

        #endregion

        #region Automatically cloned

        /// <summary>
        /// Id, ParentId, WindowId and Z use the Property attribute with no arguments, unlike every
        /// other member here.
        /// </summary>
        [Property]
        [ReflectingPropertyName("Id")]
        string Id { get; }

        [Property]
        [ReflectingPropertyName("ParentId")]
        string ParentId { get; }

        [Property]
        [ReflectingPropertyName("WindowId")]
        string WindowId { get; }

        [Property]
        [ReflectingPropertyName("Z")]
        double Z { get; }

        #endregion

        #region Explicitly cloned

        [Property(IsClonedManually = true)]
        [ReflectingPropertyName("Behaviors")]
        IEnumerable<IBehavior> Behaviors { get; }

        [Property(IsClonedManually = true)]
        [ReflectingPropertyName("Bounds")]
        IBounds Bounds { get; }

        [Property(IsClonedManually = true)]
        [ReflectingPropertyName("Mask")]
        IMask Mask { get; }

        [Property(IsClonedManually = true)]
        [ReflectingPropertyName("MaskBounds")]
        Rectangle? MaskBounds { get; }

        #endregion

    }
}
