using System;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.Interaction.Client;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;
using BehaviorType = Tobii.Interaction.Framework.BehaviorType;
using IBehavior = Tobii.EyeX.Framework.IBehavior;
using BoundsType = Tobii.Interaction.Framework.BoundsType;
using Utils = Tobii.EyeX.Common.Utils;

namespace Tobii.EyeX.Client
{
    /// <summary>
    /// An Interactor defines how Tobii EyeX Platform provides input events to a client.
    /// </summary>
    /// <remarks>
    /// <para>Each interaction event is delivered to Interactors that match the event criteria.
    /// The criteria are defined by behaviors attached to each interactor.
    /// For example, an interactor may react to mouse move events or mouse clicks. </para>
    /// <para>Interactors report event location by using Bounds.
    /// Geometric shape of the interactor is defined by masks or by bounding boxes. </para>
    /// <para>Interactors can be connected to other interactors by specifying the parent
    /// interactor's ID when the interactor is being created. </para>
    /// </remarks>
    public class Interactor : InteractionObject<Interactor>, IInteractor
    {
        internal Interactor(Context context, IntPtr hInteractor) : base(context, hInteractor)
        {
        }

        internal static Interactor Create(Context context, Snapshot snapshot, string interactorId, string parentId, string windowId)
        {
            IntPtr hInteractor;
            // Parent and window ids are passed straight through; when no window id is given the
            // window comes from the parent chain.
            InteropHelper.Validate(Interop.EyeX.CreateInteractor(snapshot, out hInteractor, interactorId, parentId, windowId));
            return new Interactor(context, hInteractor);
        }

        /// <summary>
        /// Get interactor id. Interactor Id is unique
        /// </summary>
        public string Id
        {
            get { return this.GetString(Interop.EyeX.GetInteractorId); }
        }

        /// <summary>
        /// Get Id of the parent interactor
        /// </summary>
        public string ParentId
        {
            get { return this.GetString(Interop.EyeX.GetInteractorParentId); }
        }

        /// <summary>
        /// Gets the string identifier of the window to which the interactor belongs. <para/>
        /// If not set, the window is inferred from the parent interactor (and its parent chain).
        /// </summary>
        public string WindowId
        {
            get { return this.GetString(Interop.EyeX.GetInteractorWindowId); }
        }

        /// <summary>
        /// Get/Set enabled interactor.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                var result = default(EyeXBoolean);
                // The native side writes an integer flag, which EyeXBoolean turns into a bool.
                InteropHelper.Validate(Interop.EyeX.GetInteractorEnabled(this, out result.integerValue));
                return (bool)result;
            }

            set
            {
                InteropHelper.Validate(Interop.EyeX.SetInteractorEnabled(this, new EyeXBoolean(value).integerValue));
            }
        }

        /// <summary>
        /// Get/(In internal release) Set whether the interactor is marked as deleted.
        /// An Interactor is deleted if it or any of its ancestors is deleted.
        /// Deleted interactors are filtered out from events.
        /// </summary>
        public bool IsDeleted
        {
            get
            {
                var result = default(EyeXBoolean);
                InteropHelper.Validate(Interop.EyeX.GetInteractorDeleted(this, out result.integerValue));
                return (bool)result;
            }

            set
            {
                InteropHelper.Validate(Interop.EyeX.SetInteractorDeleted(this, new EyeXBoolean(value).integerValue));
            }
        }

        /// <summary>
        /// Gets/sets the stacking order of the interactor among the other interactors.
        /// The z-order affects which interactors receive interaction events.
        /// </summary>
        public double Z
        {
            get
            {
                InteropHelper.Validate(Interop.EyeX.GetInteractorZ(this, out var result));
                return result;
            }

            set
            {
                InteropHelper.Validate(Interop.EyeX.SetInteractorZ(this, value));
            }
        }

        /// <summary>
        /// Get interactor bounds
        /// </summary>
        public Bounds Bounds
        {
            get
            {
                // Interactors without bounds return null instead of throwing.
                if (!InteropHelper.Validate(Interop.EyeX.GetInteractorBounds(this, out var hBounds), ResultCode.NotFound))
                {
                    return null;
                }

                return new Bounds(Context, hBounds);
            }
        }

        /// <summary>
        /// Gets the behaviors defined for this interactor. 
        /// </summary>
        public System.Collections.Generic.IEnumerable<Behavior> Behaviors
        {
            get
            {
                return this.GetObjects<Behavior>(Interop.EyeX.GetInteractorBehaviors, hBehavior => new Behavior(Context, hBehavior));
            }
        }

        /// <summary>
        /// Gets the mask used by this interactor, if any.
        /// </summary>
        public Mask Mask
        {
            get
            {
                IntPtr hMask;
                if (!InteropHelper.Validate(Interop.EyeX.GetMask(this, out hMask), ResultCode.NotFound))
                {
                    return null;
                }

                return new Mask(Context, hMask);
            }
        }

        /// <summary>
        /// Gets/sets the enclosing bounds of the interactor that defines the valid area used for hit-testing.
        /// Each mask pixel maps to a rectangular subarea within the mask bounds.
        /// Only valid if a mask is used with the interactor.
        /// </summary>
        public Rect? MaskBounds
        {
            get
            {
                Rect result;
                // A NotFound result, meaning no mask bounds, maps to null.
                if (InteropHelper.Validate(Interop.EyeX.GetMaskBounds(this, out result), ResultCode.NotFound))
                {
                    return result;
                }

                return null;
            }
            set
            {
                // Assigning null clears the mask bounds natively rather than storing an empty
                // rectangle.
                if (!value.HasValue)
                {
                    InteropHelper.Validate(Interop.EyeX.ClearMaskBounds(this));
                    return;
                }

                var rect = value.Value;
                InteropHelper.Validate(Interop.EyeX.SetMaskBounds(this, ref rect));
            }
        }

        /// <summary>
        /// If interactor bounds object doesn't exist then it's created and returned.
        /// If bounds already exists and with the same bounds type then it's returned.
        /// If bounds exists but with other bounds type, then exception is thrown
        /// </summary>
        /// <param name="boundsType">Type of bounds: <see cref="Tobii.Interaction.Framework.BoundsType"/></param>
        /// <returns>Interactor bounds</returns>
        public Bounds CreateBounds(BoundsType boundsType)
        {
            IntPtr hBounds;
            // When bounds of a different type already exist the native call fails and Validate
            // throws.
            InteropHelper.Validate(Interop.EyeX.CreateInteractorBounds(this, out hBounds, boundsType));
            return new Bounds(Context, hBounds);
        }

        /// <summary>
        /// Deletes interactor mask and bounds. This method only takes effect after the snapshot is committed.
        /// </summary>
        public void DeleteBounds()
        {
            InteropHelper.Validate(Interop.EyeX.DeleteInteractorBounds(this));
        }

        /// <summary>
        /// Create new, or modify behavior actions. Only the actions explicitly presented in the given parameter are modified. Other actions remain unchanged.
        /// </summary>
        /// <param name="behaviorType">Type of behavior: <see cref="Tobii.Interaction.Framework.BehaviorType"/></param>
        /// <returns>Interactor behavior</returns>
        public Behavior CreateBehavior(BehaviorType behaviorType)
        {
            IntPtr hBehavior;
            InteropHelper.Validate(Interop.EyeX.CreateInteractorBehavior(this, out hBehavior, behaviorType));
            return new Behavior(Context, hBehavior);
        }

        /// <summary>
        /// This method has effect only after the snapshot is committed.
        /// </summary>
        /// <param name="behaviorType">Type of behavior: <see cref="Tobii.Interaction.Framework.BehaviorType"/></param>
        public void RemoveBehavior(BehaviorType behaviorType)
        {
            InteropHelper.Validate(Interop.EyeX.RemoveInteractorBehavior(this, behaviorType));
        }

        /// <summary>
        /// Get behavior of specified type.
        /// </summary>
        /// <param name="behaviorType">Type of behavior: <see cref="Tobii.Interaction.Framework.BehaviorType"/></param>
        /// <param name="behavior">Behavior contained in Interactor</param>
        /// <returns>True if such behavior exist, false otherwise</returns>
        public bool TryGetBehavior(BehaviorType behaviorType, out Behavior behavior)
        {
            behavior = null;
            IntPtr hBehavior;
            if (!InteropHelper.Validate(Interop.EyeX.GetInteractorBehavior(this, out hBehavior, behaviorType), ResultCode.NotFound))
            {
                return false;
            }

            behavior = new Behavior(Context, hBehavior);
            return true;
        }

        /// <summary>
        /// If interactor mask doesn't exist then it's created and returned.
        /// If mask already exists and with the same mask type then it's returned.
        /// If mask exists but with other mask type, then exception is thrown
        /// </summary>
        /// <param name="maskType">Type of mask: <see cref="MaskType"/></param>
        /// <param name="columnCount">Number of columns in the mask.</param>
        /// <param name="rowCount">Number of rows in the mask.</param>
        /// <param name="maskData">Mask data as a linear array of bytes cast from left to right, top to bottom.
        /// The length of the array must be at least (<see cref="columnCount"/> *
        /// <see cref="rowCount"/> + 7) / 8.
        /// The array order must follow:
        /// byte[(rowIndex * columnCount + columnIndex) / 8] &lt; (1 &lt;&lt; (7 - (0==columnIndex%8?8:columnIndex%8)-1)).
        /// </param>
        /// <returns>Interactor mask</returns>
        public Mask CreateMask(MaskType maskType, int columnCount, int rowCount, byte[] maskData)
        {
            IntPtr hMask;
            // The array is pinned only for the native call, so the native side has to copy the
            // data before returning. For 4 columns and 5 rows it needs (20 + 7) / 8 = 3 bytes.
            using (var pinMaskData = Utils.Pin.Create(maskData))
            {
                InteropHelper.Validate(Interop.EyeX.CreateMask(this, out hMask, maskType, columnCount, rowCount, pinMaskData));
            }

            return new Mask(Context, hMask);
        }

        /// <summary>
        /// This method has effect only after the snapshot is committed.
        /// </summary>
        public void RemoveMask()
        {
            InteropHelper.Validate(Interop.EyeX.RemoveMask(this));
        }

        /// <summary>
        /// Creates activatable behavior with default action and supplied window actions. Behavior settings are defined by supplied parameters
        /// </summary>
        /// <param name="parameters">Behavior settings</param>
        public void CreateActivatableBehavior(ref ActivatableParams parameters)
        {
            InteropHelper.Validate(Interop.EyeX.CreateActivatableBehavior(this, ref parameters));
        }

        /// <summary>
        /// Create pannable behavior. Behavior settings are defined by supplied parameters
        /// </summary>
        /// <param name="parameters">Pannable behavior settings</param>
        public void CreatePannableBehavior(ref PannableParams parameters)
        {
            InteropHelper.Validate(Interop.EyeX.CreatePannableBehavior(this, ref parameters));
        }

        /// <summary>
        /// Create GazeAware behavior with default action and supplied window actions. Behavior settings are defined by supplied parameters
        /// </summary>
        /// <param name="parameters">GazeAware behavior settings</param>
        public void CreateGazeAwareBehavior(ref GazeAwareParams parameters)
        {
            InteropHelper.Validate(Interop.EyeX.CreateGazeAwareBehavior(this, ref parameters));
        }

        /// <summary>
        /// Create or modify Virtual window actions.
        /// </summary>
        /// <param name="parameters">Virtual Window behavior settings</param>
        public void CreateVirtualWindowBehavior(ref VirtualWindowParams parameters)
        {
            InteropHelper.Validate(Interop.EyeX.CreateVirtualWindowBehavior(this, ref parameters));
        }

        /// <summary>
        /// Creates or modify gaze aware behaviro with default action and supplied window actions.
        /// </summary>
        /// <param name="parameters">GazeAware behavior settings</param>
        [Obsolete("Will be removed in future releases. Use CreateGazeAwareBehavior(ref GazeAwareParams parameters) instead.")]
        public void SetGazeAwareBehavior(ref GazeAwareParams parameters)
        {
            CreateGazeAwareBehavior(ref parameters);
        }

        /// <summary>
        /// Create or modify GazePointData behavior with default action and supplied actions.
        /// </summary>
        /// <param name="parameters">GazePointData behavior settings</param>
        public void CreateGazePointDataBehavior(ref GazePointDataParams parameters)
        {
            InteropHelper.Validate(Interop.EyeX.CreateGazePointDataBehavior(this, ref parameters));
        }

        /// <summary>
        /// Create or modify FixationData behavior with default action and supplied actions.
        /// </summary>
        /// <param name="parameters">FixationData behavior settings</param>
        public void CreateFixationDataBehavior(ref FixationDataParams parameters)
        {
            InteropHelper.Validate(Interop.EyeX.CreateFixationDataBehavior(this, ref parameters));
        }

        #region IInteractor

        System.Collections.Generic.IEnumerable<IBehavior> IInteractor.Behaviors
        {
            get
            {
                return Behaviors;
            }
        }

        IBounds IInteractor.Bounds
        {
            get
            {
                return Bounds;
            }
        }

        IMask IInteractor.Mask
        {
            get
            {
                return Mask;
            }
        }

        Rectangle? IInteractor.MaskBounds
        {
            get
            {
                var maskBounds = MaskBounds;
                if (maskBounds == null)
                {
                    return null;
                }

                var bounds2D = maskBounds.Value;
                return new Rectangle(bounds2D.X, bounds2D.Y, bounds2D.Width, bounds2D.Height);
            }
        }

        #endregion

        #region IInteractionObject overrides

        protected override void CopyContentFromManually(IInteractionObject sourceObject)
        {
            // The cast throws InvalidCastException when the source is not an IInteractor.
            var sourceInteractor = (IInteractor) sourceObject;

            // Bounds, mask and behaviors are copied here, before the base copies properties.
            CopyBounds(sourceInteractor);
            CopyMask(sourceInteractor);
            CopyBehaviors(sourceInteractor);
        }


        private void CopyBounds(IInteractor sourceObject)
        {
            var bounds = sourceObject.Bounds;

            if (bounds == null)
                return;

            // Creates bounds of the same type first; if this interactor already has bounds of
            // another type, the create throws.
            var clonedBounds = CreateBounds(bounds.BoundsType);
            clonedBounds.CopyContentFrom(bounds);
        }

        private void CopyMask(IInteractor sourceObject)
        {
            var mask = sourceObject.Mask;

            if (mask == null)
                return;

            CreateMask(MaskType.Default, mask.ColumnCount, mask.RowCount, mask.Data);
        }

        private void CopyBehaviors(IInteractor sourceObject)
        {
            foreach (var behavior in sourceObject.Behaviors)
            {
                var behaviorType = behavior.BehaviorType;
                // CreateBehavior returns an existing behavior of the same type, so the copy merges
                // into it.
                var clonedBehavior = CreateBehavior(behaviorType);
                clonedBehavior.CopyContentFrom(behavior);
            }
        }

        #endregion

        private Behavior CreateBehaviorWrapper(IntPtr hBehavior)
        {
            return new Behavior(Context, hBehavior);
        }
    }
}
