/*
 * Turns a display area read from the tracker into three state entries that describe its tracking
 * space. The area is decomposed with the mounting geometry into a geometry and the monitor's
 * physical size. Property bags are then written for the tracker-to-monitor mapping keyed by
 * tracker URI, the physical size keyed by monitor instance id, and the geometry keyed by both.
 */
using System;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.EyeX.Framework.States;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.EyeTracking
{
    internal static class TrackingSpaceUtils
    {
        public static void UpdateFromTrackerDisplayArea(IStateManager stateManager, EyetrackerMountingGeometry mounting, DisplayArea trackerDisplayArea, DisplayId displayId, Uri uri)
        {
            // Decompose returns the display area geometry and outputs the monitor's physical size;
            // its X and Y become the width and height written below.
            var geometry = trackerDisplayArea.Decompose(mounting.ToDisplayAreaGeometry(), out Vector2 monitorPhysicalSizeMm);
            // Each SetState call writes one bag under its own SelectedMonitorProvider path.
            stateManager.SetState(StateBag.CreateForValue(SelectedMonitorProvider.TrackerTrackingSpaceMappingSetPath, CreateEyeTrackerTrackingSpaceBag(displayId.MonitorInstanceId, uri)));
            stateManager.SetState(StateBag.CreateForValue(SelectedMonitorProvider.TrackingSpacesSetPath, CreateTrackingSpacesBag(displayId.MonitorInstanceId, new Size(monitorPhysicalSizeMm.X, monitorPhysicalSizeMm.Y))));
            stateManager.SetState(StateBag.CreateForValue(SelectedMonitorProvider.TrackingSpaceGeometriesSetPath, CreateEyeTrackerGeometryBag(geometry, displayId, uri)));
        }
        /// <summary>
        /// Builds { tracker uri: { primary: monitor instance id } }, which names that monitor as
        /// the primary one for this tracker.
        /// </summary>
        private static IPropertyBag CreateEyeTrackerTrackingSpaceBag(string monitorInstanceId, Uri uri)
        {
            var trackerInfoContentBuilder = new PropertyBagBuilder();
            trackerInfoContentBuilder.Add("primary", monitorInstanceId);
            var trackerInfoContent = trackerInfoContentBuilder.Build();
            var trackerInfoRootBuilder = new PropertyBagBuilder();
            trackerInfoRootBuilder.Add(uri.OriginalString ?? "", trackerInfoContent);
            return trackerInfoRootBuilder.Build();
        }

        /// <summary>
        /// Builds { monitor instance id: { PhysicalMonitorSizeMm: { Width, Height } } }.
        /// </summary>
        private static IPropertyBag CreateTrackingSpacesBag(string monitorInstanceId, Size size)
        {
            var sizePropertyBagBuilder = new PropertyBagBuilder();
            sizePropertyBagBuilder.Add("Width", size.Width);
            sizePropertyBagBuilder.Add("Height", size.Height);
            var sizePropertyBag = sizePropertyBagBuilder.Build();
            var monitorSizePropertyBagBuilder = new PropertyBagBuilder();
            monitorSizePropertyBagBuilder.Add("PhysicalMonitorSizeMm", sizePropertyBag);
            var monitorSizePropertyBag = monitorSizePropertyBagBuilder.Build();
            var rootPropertyBagBuilder = new PropertyBagBuilder();
            rootPropertyBagBuilder.Add(monitorInstanceId ?? "", monitorSizePropertyBag);
            return rootPropertyBagBuilder.Build();
        }

        /// <summary>
        /// Builds { key: { ExternalOffsetMm: { X, Y, Z }, Rotation } }, taking the rotation from
        /// the display id's orientation.
        /// </summary>
        private static IPropertyBag CreateEyeTrackerGeometryBag(DisplayAreaGeometry geometry, DisplayId displayId, Uri uri)
        {
            var offsetMmPropertyBag = new PropertyBagBuilder();
            offsetMmPropertyBag.Add("X", geometry.ExternalOffsetMillimeters.X);
            offsetMmPropertyBag.Add("Y", geometry.ExternalOffsetMillimeters.Y);
            offsetMmPropertyBag.Add("Z", geometry.ExternalOffsetMillimeters.Z);
            var offsetValue = offsetMmPropertyBag.Build();

            var innerValuePropertyBag = new PropertyBagBuilder();
            innerValuePropertyBag.Add("ExternalOffsetMm", offsetValue);
            innerValuePropertyBag.Add("Rotation", displayId.Orientation);
            var innerValue = innerValuePropertyBag.Build();

            // Joins the tracker and the monitor so each pair gets its own entry. For example, uri
            // text tracker1 and monitor id M1 give the key tracker1 && M1.
            var key = uri.OriginalString + " && " + displayId.MonitorInstanceId;
            var propertyBag = new PropertyBagBuilder();
            propertyBag.Add(key, innerValue);
            return propertyBag.Build();
        }
    }
}
