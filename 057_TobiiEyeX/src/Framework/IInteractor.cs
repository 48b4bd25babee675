using System.Collections.Generic;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Represents an interactor.
    /// </summary>
    public interface IInteractor : IInteractionObject, IMutablePropertyBag
    {
        /// <summary>
        /// Indicates whether this interactor is enabled.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Indicates whether this interactor has been deleted.
        /// </summary>
        bool IsDeleted { get; }

        /// <summary>
        /// Gets the interactor ID.
        /// </summary>
        /// <value>Interactor ID</value>
        string Id { get; }

        /// <summary>
        /// Gets the parent interactor ID.
        /// </summary>
        /// <value>Parent interactor ID</value>
        string ParentId { get; }

        /// <summary>
        /// Gets the window ID.
        /// </summary>
        /// <value>Window ID</value>
        string WindowId { get; }

        /// <summary>
        /// Gets the Z-order.
        /// </summary>
        /// <value>Z-order</value>
        double Z { get; }

        /// <summary>
        /// Gets a list of attached behaviors.
        /// </summary>
        /// <value>Enumerable of behaviors</value>
        IEnumerable<IBehavior> Behaviors { get; }

        /// <summary>
        /// Gets the bounds.
        /// </summary>
        /// <value>Bounds</value>
        IBounds Bounds { get; }

        /// <summary>
        /// Gets the mask.
        /// </summary>
        /// <value>Mask</value>
        IMask Mask { get; }

        /// <summary>
        /// Gets the mask bounds.
        /// </summary>
        /// <value>Mask bounds</value>
        Rectangle? MaskBounds { get; }
    }
}
