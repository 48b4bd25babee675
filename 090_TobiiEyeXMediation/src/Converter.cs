/*
 * Converts interaction data in place between pixel space and millimetre space by looking up a
 * converter registered for each behavior type or bounds type. Snapshots travel toward millimetres:
 * first the snapshot bounds, then for each interactor its mask bounds, its bounds and its
 * behaviors. Events travel toward pixels, one behavior at a time. A type with no registered
 * converter is left untouched, and the Try methods report that by returning false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Server.Common;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Mediation
{
    public class Converter : IConverter
    {
        private readonly Dictionary<BehaviorType, IBehaviorConverter> _behaviorConverters;
        private readonly Dictionary<BoundsType, IBoundsConverter> _boundsConverters;
        private readonly ISpaceChanger _spaceChanger;

        public Converter(IEnumerable<IBehaviorConverter> behaviorConverters, IEnumerable<IBoundsConverter> boundsConverters, ISpaceChanger spaceChanger)
        {
            // ToDictionary throws if two converters report the same ConverterFor, so each behavior
            // type and each bounds type can have at most one converter.
            _behaviorConverters = behaviorConverters
                .ToDictionary(converter => converter.ConverterFor);

            _boundsConverters = boundsConverters
                .ToDictionary(converter => converter.ConverterFor);

            _spaceChanger = spaceChanger;
        }

        public bool TryConvertBehaviorToServer(IBehavior behavior)
        {
            if (!_behaviorConverters.TryGetValue(behavior.BehaviorType, out var converter))
            {
                return false;
            }

            // Behaviors always pass false for the cache flag. Only the snapshot bounds in
            // ConvertSnapshotToMmSpace ask for the cached-rectangle check.
            converter.ToMmSpace(behavior, false);
            return true;
        }

        public bool TryConvertBehaviorToClient(IBehavior behavior)
        {
            if (!_behaviorConverters.TryGetValue(behavior.BehaviorType, out var converter))
            {
                return false;
            }

            converter.ToPixelSpace(behavior);
            return true;
        }

        public bool TryConvertBoundsToMm(IBounds bounds, bool checkForCachedRectangle)
        {
            var boundsType = bounds.BoundsType;

            if (!_boundsConverters.TryGetValue(boundsType, out var converter))
            {
                return false;
            }

            converter.ToMmSpace(bounds, checkForCachedRectangle);
            return true;
        }

        public bool TryConvertBoundsToPixels(IBounds bounds)
        {
            var boundsType = bounds.BoundsType;

            if (!_boundsConverters.TryGetValue(boundsType, out var converter))
            {
                return false;
            }

            converter.ToPixelSpace(bounds);
            return true;
        }

        public void ConvertEventToPixelSpace(IInteractionEvent @event)
        {
            foreach (var behavior in @event.Behaviors)
            {
                // The result is ignored, so behaviors whose type has no converter reach the client
                // unconverted.
                TryConvertBehaviorToClient(behavior);
            }
        }

        public void ConvertSnapshotToMmSpace(ISnapshot snapshot)
        {
            var snapshotBounds = snapshot.Bounds;
            // Only the top-level snapshot bounds pass true for the cached-rectangle check.
            // Interactor bounds pass false.
            TryConvertBoundsToMm(snapshotBounds, true);

            foreach (var interactor in snapshot.Interactors)
            {
                ConvertInteractorToMmSpace(interactor);
            }
        }

        /// <summary>
        /// Returns false and leaves the interactor unchanged unless it has MaskBounds, its bounds
        /// are a rectangle and a "MaskBounds" property exists to write into.
        /// </summary>
        private bool TryConvertMaskBounds(IInteractor interactor)
        {
            if (!interactor.MaskBounds.HasValue)
            {
                return false;
            }

            if (interactor.Bounds.BoundsType != BoundsType.Rectangle)
            {
                return false;
            }

            var boundingBoxHeight = interactor.Bounds.ToRectangleNoTypeCheck().Height;

            if (!interactor.TryGetProperty("MaskBounds", out var maskBoundsProperty))
            {
                return false;
            }

            var maskBounds = interactor.MaskBounds.Value;
            var topLeft = maskBounds.TopLeft;
            var maskBoundingBoxHeight = maskBounds.Height;
            // Measures the mask's top edge from the opposite side of the bounding box. For
            // example, with box height 100, mask Y 10 and mask height 20, the new Y is 100 - 10 -
            // 20 = 70.
            topLeft.Y = boundingBoxHeight - topLeft.Y - maskBoundingBoxHeight;

            var size = maskBounds.Size;
            // The flipped corner goes through ToMmUnit and the size through ToMm. The resulting
            // rectangle replaces the existing property's value rather than creating a new
            // property.
            var topLeftMm = _spaceChanger.ToMmUnit(topLeft);
            var sizeMm = _spaceChanger.ToMm(size);

            maskBoundsProperty.Value = new Rectangle(topLeftMm, sizeMm);

            return true;
        }

        public void ConvertInteractorToMmSpace(IInteractor interactor)
        {
            // This must run before the bounds conversion on the next line. The mask flip reads
            // interactor.Bounds height, which has to still be in its unconverted units.
            TryConvertMaskBounds(interactor);
            TryConvertBoundsToMm(interactor.Bounds, false);

            foreach (var behavior in interactor.Behaviors)
            {
                TryConvertBehaviorToServer(behavior);
            }
        }
    }
}
